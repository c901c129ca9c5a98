/*
 * Inspector buttons that place a new button or text box prefab onto the first Canvas under this
 * object, at the canvas origin.
 */
using NaughtyAttributes;
using UnityEngine;

public class TerminalHelper : MonoBehaviour
{
    public GameObject button;
    public GameObject textBox;

    [Button]
    private void AddButton()
    {
        GameObject b = Instantiate(button, this.transform);
        // SetParent keeps the world position by default, so the local position, rotation and scale
        // are reset afterward to sit at the canvas origin with no offset.
        b.transform.SetParent(GetComponentInChildren<Canvas>().transform);
        b.transform.localPosition = Vector3.zero;
        b.transform.localRotation = Quaternion.identity;
        b.transform.localScale = Vector3.one;
    }

    [Button]
    private void AddTextBox()
    {
        GameObject b = Instantiate(textBox, this.transform);
        b.transform.SetParent(GetComponentInChildren<Canvas>().transform);
        b.transform.localPosition = Vector3.zero;
        b.transform.localRotation = Quaternion.identity;
        b.transform.localScale = Vector3.one;
    }
}
