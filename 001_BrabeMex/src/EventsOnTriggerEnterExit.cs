using UnityEngine;
using UnityEngine.Events;

public class EventsOnTriggerEnterExit : MonoBehaviour
{
    public string acceptableTag;
    public UnityEvent EventsOnTriggerEnter;
    public UnityEvent EventsOnTriggerExit;

    /// <summary>
    /// Fires the enter event on every physics step while a matching collider stays inside, not once
    /// on entry.
    /// </summary>
    private void OnTriggerStay(Collider other)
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
