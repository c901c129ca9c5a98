/*
 * Raises the UnityEvent stored at the given index; an index outside the list throws.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class QuickAnimationEvent : MonoBehaviour
{
    public List<UnityEvent> events = new List<UnityEvent>();

    public void TriggerEvent(int index)
    {
        events[index]?.Invoke();
    }
}
