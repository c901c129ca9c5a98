/*
 * Invokes eventsOnTriggeredForDuration once a collider tagged acceptableTag has stayed in this
 * trigger for triggerDuration seconds, then restarts counting while it stays.
 */
using UnityEngine;

public class OnTriggerEnterTimedEvent : MonoBehaviour
{
    [SerializeField]
    private float triggerDuration=3;
    private float timer;
    public string acceptableTag;
    public UnityEngine.Events.UnityEvent eventsOnTriggeredForDuration;

    private void OnTriggerStay(Collider other)
    {
        if (!other.CompareTag(acceptableTag))
            return;

        if (timer>= triggerDuration)
        {
            eventsOnTriggeredForDuration.Invoke();
            timer = 0f;
        }
        else
        {
          timer+=Time.deltaTime;
        }
    }

    /// <summary>
    /// Any collider leaving resets the timer, tagged or not, so an untagged exit also restarts the
    /// count.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        timer = 0f;
    }
}
