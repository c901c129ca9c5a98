/*
 * Holds an array of UnityEvents that can be fired all together or by index.
 */
using UnityEngine;
using UnityEngine.Events;

public class MultiEvent : MonoBehaviour
{
    public UnityEvent[] events;

    public void InvokeAll()
    {
        foreach (var e in events) e?.Invoke();
    }

    public void InvokeSpecific(int i)
    {
        // Indices at or past the array length are ignored.
        if (events.Length > i) events[i]?.Invoke();
    }
}
