/*
 * Stores a string that the inspector edits as a multi-line text area.
 */
using UnityEngine;

public class TextFieldInspector : MonoBehaviour
{
    [TextArea]
    public string text;
}
