using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI label: its value is the text that the Text component on the same object shows.
/// </summary>
public class VXRUIText : MonoBehaviour
{
    public string value
    {
        get => GetComponent<Text>().text;
        set => GetComponent<Text>().text = value;
    }
}
