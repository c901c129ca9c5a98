/*
 * Holds a string that SetText replaces and Text reads back.
 */
using UnityEngine;
using UnityEngine.Events;

public class MonoTextComponent: MonoBehaviour
{
    private string text;
    public string Text => text;

    public void SetText(string text)
    {
        this.text = text;
    }
}
