using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A class used for calling the event function on an interact 
/// Make sure to the tag of the acceptable tag of the interactee 
/// </summary>
public class EventsOnTriggerEnter : MonoBehaviour
{
    public string AcceptedTag;

    public UnityEvent EventsOnEnter;

    private void OnTriggerEnter(Collider other)
    {
        // Only the first contact fires, and there is no exit event.
        if (other.CompareTag(AcceptedTag)) { EventsOnEnter.Invoke(); }
    }
}
