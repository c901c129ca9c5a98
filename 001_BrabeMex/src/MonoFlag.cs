using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A named yes/no fact of a lesson (a tool is placed, a step was done). Every Set raises
/// onCheckTrue or onCheckFalse; onSetTrue and onSetFalse are raised only when the value changes.
/// </summary>
public class MonoFlag : MonoBehaviour
{
    [SerializeField]
    private bool value;

    public UnityEvent onSetTrue;
    public UnityEvent onSetFalse;
    public UnityEvent onCheckTrue;
    public UnityEvent onCheckFalse;

    private bool startValue;

    private void Awake()
    {
        startValue = value;
    }

    public bool Get()
    {
        return value;
    }

    public void Set(bool newValue)
    {
        bool changed = value != newValue;
        value = newValue;

        if (changed)
        {
            if (value) { onSetTrue?.Invoke(); }
            else { onSetFalse?.Invoke(); }
        }

        if (value) { onCheckTrue?.Invoke(); }
        else { onCheckFalse?.Invoke(); }
    }

    /// <summary>
    /// Puts the flag back to the value it started with, without raising any event.
    /// </summary>
    public void ResetFlag()
    {
        value = startValue;
    }
}
