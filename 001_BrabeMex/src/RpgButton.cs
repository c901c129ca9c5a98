/*
 * Exposes a UI Button to the RPG state system under its GameObject name, and offers inspector
 * buttons to click it and to label it from that name.
 */
using System.Text;
using NaughtyAttributes;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;

public class RpgButton : MonoBehaviour, IRpgStateProvider
{
    /// <summary>
    /// Hands out the Button's onClick event through onInvoke so the caller can subscribe to it or
    /// invoke it.
    /// </summary>
    public string GetRpgName(out UnityEvent onInvoke)
    {
        onInvoke = GetComponent<Button>().onClick;
        return gameObject.name;
    }

    [Button]
    public void Press()
    {
        GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>
    /// Spaces out a PascalCase object name into the child text label, so OpenDoor becomes Open
    /// Door. Every capital after the first gets a space, so AIMode becomes A I Mode.
    /// </summary>
    [Button]
    public void SetName()
    {
        var name = gameObject.name;
        var builder = new StringBuilder();
        builder.Append(name[0]);

        for (var i = 1; i < name.Length; i++)
        {
            if (char.IsUpper(name[i]))
            {
                builder.Append(" ");
            }
            builder.Append(name[i]);
        }

        GetComponentInChildren<TextMeshProUGUI>().text = builder.ToString();
    }
}
