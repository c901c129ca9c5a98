/*
 * Sends prefix, then the input, then postfix to Converted; the input is first passed through the
 * format string when one is set.
 */
using UnityEngine;
using UnityEngine.Events;

public class StringManipulation : MonoBehaviour
{
    public string formatter = "";
    public string prefix = "";
    public string postfix = "";
    public UnityEvent<string> Converted;

    public void ManipulateString(string str)
    {
        string newStr = prefix;

        if (formatter.Length > 0)
        {
            // Example: formatter "{0}%" with input "5" and prefix "x" gives "x5%".
            newStr += string.Format(formatter, str);
        }

        else
        {
            newStr += str;
        }

        newStr += postfix;

        Converted?.Invoke(newStr);
    }
}
