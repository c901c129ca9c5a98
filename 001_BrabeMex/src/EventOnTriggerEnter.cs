/*
 * Logs every collider that enters the trigger. For colliders whose tag is in acceptableTags, it
 * invokes the plain event and then the Transform event, passing the entering collider's transform.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class EventOnTriggerEnter : MonoBehaviour
{
    public System.Collections.Generic.List<string> acceptableTags;
    public UnityEvent events;

    public UnityEvent<Transform> eventsTransform;

    private void OnTriggerEnter(Collider other)
    {
        Debug.Log("EventOnTriggerEnter.cs: OnTriggerEnter    " + other.gameObject.name);

        // The tag must match one listed string exactly; an empty list means no events ever fire.
        if (acceptableTags.Contains(other.tag))
        {
            events.Invoke();
            eventsTransform?.Invoke(other.transform);
        }
    }
}
