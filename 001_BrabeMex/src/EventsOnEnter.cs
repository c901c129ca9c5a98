/*
 * Invokes enterEvents or exitEvents when a collider whose tag is in acceptableTags enters or
 * leaves this trigger. Colliders with other tags are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class EventsOnEnter : MonoBehaviour
{
    public List<string> acceptableTags;
    public UnityEvent enterEvents;
    public UnityEvent exitEvents;
    private void OnTriggerEnter(Collider other)
    {
        if (acceptableTags.Contains(other.tag))
        {
            enterEvents.Invoke();
        }
    }
    
    private void OnTriggerExit(Collider other)
    {
        if (acceptableTags.Contains(other.tag))
        {
            exitEvents.Invoke();
        }
    }
}
