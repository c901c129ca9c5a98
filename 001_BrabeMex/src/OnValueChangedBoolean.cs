/*
 * Routes a bool to OnValueTrue when true and to OnValueFalse when false.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnValueChangedBoolean : MonoBehaviour
{
    public UnityEvent OnValueTrue;
    public UnityEvent OnValueFalse;

    public void OnValueChanged(bool value)
    {
        UnityEvent toCall = value ? OnValueTrue : OnValueFalse;
        toCall?.Invoke();
    }
}
