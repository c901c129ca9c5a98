/*
 * Tablet page that fires one of an Inspector-set array of UnityEvents when the tablet forwards an
 * EasyFlow_FireUnityEvent. HandlePageEvent hands the index and Delay to StartEvent, which starts a
 * coroutine. The coroutine waits, checks the index, invokes that event, and then fires the
 * closed-page or open-page event according to IsPageOpen at that moment.
 */
using System.Collections;
using System.Collections.Generic; 
using UnityEngine;
using UnityEngine.Events;


public class EasyFlow_UnityEventsManager : BaseTabletPage
{
    public UnityEvent[] EventsToFire;

    [Header("Fires when an event comes in, but only if the page is currently open. Good for sound effects n' stuff.")]
    public UnityEvent EventRecieved_PageOpen;

    [Header("Fires when an event comes in, but only if the page is closed. Good for Notifications!")]
    public UnityEvent EventRecieved_PageClosed;


    public override void HandlePageEvent(BaseTabletEvent incomingEvent)
    {
        // Listen for the environment sending the page a Unity Event
        if (incomingEvent is EasyFlow_FireUnityEvent unityEvent)
        {
            Debug.LogError(name + string.Format(" Recieved an event request! It's of index: {0}", unityEvent.eventIndex));

            StartEvent(unityEvent.eventIndex, unityEvent.Delay);
        }
    }


    public void StartEvent(int index, float delay)
    {
        // Each request gets its own coroutine, so several delayed events can be pending at once;
        // Unity stops them if this object is deactivated.
        StartCoroutine(EventFireRoutine(index, delay));
    }


    IEnumerator EventFireRoutine(int index, float delay)
    {
        // Wait for the event to occur, if we need to
        yield return new WaitForSeconds(delay);

        // The index is checked after the wait; with two events, index 2 only logs a warning and no
        // page-open or page-closed event fires.
        if (EventsToFire == null || index < 0 || index >= EventsToFire.Length)
        {
            Debug.LogWarning(name + string.Format(" has no event at index: {0}", index));
            yield break;
        }

        // Fire the event.
        EventsToFire[index].Invoke();
                
        if (!IsPageOpen)
        {
            EventRecieved_PageClosed.Invoke();
        }

        if (IsPageOpen)
        {
            EventRecieved_PageOpen.Invoke();
        }
    }
}
