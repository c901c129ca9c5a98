/*
 * Fires an inspector-configured UnityEvent, with no arguments, whenever InvokeEvents is called.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventsOnAnimationComplete : MonoBehaviour
{

    public UnityEvent eventsOnAnimComplete;

    public void InvokeEvents()
    {
        eventsOnAnimComplete.Invoke();
    }

}
