/*
 * Splits a Toggle's value changes into two UnityEvents, one for turning on and one for turning
 * off.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(Toggle))]
public class ToggleEvents : MonoBehaviour
{
    private Toggle toggle;
    public UnityEvent toggleEventsOnTrue;
    public UnityEvent toggleEventsOnFalse;

    void Start()
    {
        // Falls back to the required Toggle on this GameObject when none is already assigned.
        if (toggle == null)
        {
            toggle = GetComponent<Toggle>();
        }

        // The listener is registered in Start, so value changes made before Start are not
        // forwarded.
        toggle.onValueChanged.AddListener((value) => ToggleCheck(value));
    }

    private void ToggleCheck(bool value)
    {
        if (value)
        {
            toggleEventsOnTrue?.Invoke();
        }
        else
        {
            toggleEventsOnFalse?.Invoke();
        }
    }
}
