/*
 * Converts an int to its string form and passes it to Converted.
 */
using UnityEngine;
using UnityEngine.Events;

public class IntToString : MonoBehaviour
{
    public UnityEvent<string> Converted;

    public void ConvertIntToString(int value)
    {
        Converted?.Invoke(value.ToString());
    }
}
