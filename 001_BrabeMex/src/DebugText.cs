/*
 * Gives static Log and Append calls that write to one on-screen Text. Either call finds the first
 * DebugText in the scene when the cached Text is unset. Start caches this object's Text and writes
 * a greeting.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugText : MonoBehaviour
{
    public static Text _debugText;

    public static void Log(string input)
    {
        if (_debugText == null)
        {
            _debugText = FindFirstObjectByType<DebugText>().GetComponent<Text>();
            Debug.Log("f", _debugText);
        }
        // Log replaces the whole text and treats null as empty, while Append adds a new line.
        _debugText.text = input ?? "";
    }

    public static void Append(string input)
    {
        if (_debugText == null)
        {
            _debugText = FindFirstObjectByType<DebugText>().GetComponent<Text>();
            Debug.Log("f", _debugText);
        }
        _debugText.text += "\n" + input;
    }

    void Start()
    {
        _debugText = GetComponent<Text>();
        Log("hi");
        Append("hi");
    }


    void Update()
    {

    }
}
