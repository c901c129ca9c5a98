/*
 * Fires GlobalEventController events by name from inspector-driven calls, either one name or every
 * name in EventsToTrigger, in list order.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class GlobalEventSender : MonoBehaviour
{
    [SerializeField]
    private bool sendMultipleEvents;
    [ShowIf("sendMultipleEvents")]
    public List<string> EventsToTrigger = new List<string>();

    public void TriggerEventList()
    {
        foreach (var eventName in EventsToTrigger)
        {
            // Passing null as the params argument gives listeners a null array, not an array that
            // holds one null.
            GlobalEventController.TriggerEvent(eventName, null);    
        }
    }

    public void TriggerEvent(string eventName)
    {
        GlobalEventController.TriggerEvent(eventName, null);
    }
}
