/*
 * Turns a float into text as prefix, then the value, then postfix, and sends the result through
 * the Converted event.
 */
using UnityEngine;
using UnityEngine.Events;

public class FloatToString : MonoBehaviour
{
    public string formatter = "";
    public string prefix = "";
    public string postfix = "";

    public UnityEvent<string> Converted;

    public void ConvertFloatToString(float value)
    {
        string converted = prefix;
        if (formatter.Length > 0)
        {
            // formatter is a composite format string such as "{0:F1}", which turns 3.14159 into
            // "3.1".
            converted += string.Format(formatter, value);
        }
        else
        {
            converted += value.ToString();
        }

        converted += postfix;


        Converted?.Invoke(converted);
    }
}
