using UnityEngine;
using UnityEngine.Events;

public class EventsOnTriggerEnterExit : MonoBehaviour
{
    public string acceptableTag;
    public UnityEvent EventsOnTriggerEnter;
    public UnityEvent EventsOnTriggerExit;

    /// <summary>
    /// Fires the enter event once when a matching collider enters the trigger.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == acceptableTag)
        {
            EventsOnTriggerEnter.Invoke();
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.tag == acceptableTag)
        {
            EventsOnTriggerExit.Invoke();
        }
    }
}
