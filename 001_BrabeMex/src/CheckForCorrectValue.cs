/*
 * Compares an input field's text with a stored answer and raises one of two events; the answer can
 * be replaced while running through ChangeCorrectValue.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CheckForCorrectValue : MonoBehaviour
{
    public UnityEvent onCorrectValue, onIncorrectValue;
    [SerializeField]
    private string correctValue;

    public void CheckCorrectValue(InputField text)
    {
        Debug.Log(text.text);
        Debug.Log("Checking" + text.text + " " + correctValue);
        // Exact, case-sensitive string match.
        if (text.text == correctValue)
        {
            onCorrectValue.Invoke();
        }
        else
        {
            onIncorrectValue.Invoke();
        }
    }

    public void ChangeCorrectValue(string newCorrectValue)
    {
        correctValue = newCorrectValue;
    }
}
