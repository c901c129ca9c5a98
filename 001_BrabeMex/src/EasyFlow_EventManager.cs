/*
 * Publisher for inspector wiring: each method takes an index into one of four arrays of preset
 * event assets and publishes that asset on the event bus. Buttons or UnityEvents can therefore
 * trigger tablet events by number.
 */
using System;
using UnityEngine;


public class EasyFlow_EventManager :MonoBehaviour
{
   public EventAggregatorQueued eventBus;
   [Header("Array of TabletEvents to target and send off to all of the Tablets!")]
   public EasyFlow_TextMessage[] eventArray_Texts;
   public EasyFlow_ToDoTask[] eventArray_Checklist;
   public EasyFlow_VideoChatMessage[] eventArray_videoChats;
   public EasyFlow_FireUnityEvent[] eventArray_Events;


   /// <summary>
   /// eventID is an array index, not a field of the event; an index outside the array throws.
   /// </summary>
   public void PublishEvent_TextMessage(int eventID)
   {
       Debug.Log("Send Text index "+eventID.ToString());
       eventBus.Publish(eventArray_Texts[eventID]);
   }

   public void PublishEvent_ChecklistChange(int eventID)
   {
        Debug.Log("Send Checklist index "+eventID.ToString());
        eventBus.Publish(eventArray_Checklist[eventID]);
   }

   public void PublishEvent_VideoCallRecieved(int eventID)
   {
        Debug.Log("Send Video Call index "+eventID.ToString());
        eventBus.Publish(eventArray_videoChats[eventID]);
   }

   public void PublishEvent_EventRecieved(int eventID)
   {
        Debug.Log("Send generic event index "+eventID.ToString());
        eventBus.Publish(eventArray_Events[eventID]);
   }
    

}
