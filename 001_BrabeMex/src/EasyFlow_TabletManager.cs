using System.Collections.Generic;
using System.Collections.Concurrent; 
using UnityEngine;
using Photon.Pun;
using TelegramSystem;
using System.Collections;

/// <summary>
/// Tablet that turns environment events into networked telegrams and routes each one it receives to
/// the matching page type.
/// </summary>
public class EasyFlow_TabletManager : BaseTablet, ILazyTelegram
{
    // OVERRIDES ================================================

    protected override void HandleEventNetworked(BaseTabletEvent tabletEvent)
    {
        // Temporarily Queue this player's event so it can be sent to new players.
        if (AmCreator)
        {
            // Only the creator keeps a queue of events, so players who join later can be sent past
            // events from that single source.
            queuedEvents.Enqueue(tabletEvent);
        }


        // Depending on the incoming type, we do different things

        // Text messages
        if (tabletEvent is EasyFlow_TextMessage textMessage)
        {
            // Sending to RpcTarget.All includes the sender, so the local page is updated through
            // the same telegram path as remote ones and is not handled twice.
            photonView.SendTelegram("ReceiveEasyFlowEvent_Text", Photon.Pun.RpcTarget.All, textMessage.sender, textMessage.body, textMessage.imageID);
        }


        // Checklist task activations
        if (tabletEvent is EasyFlow_ToDoTask toDo)
        {
            photonView.SendTelegram("ReceiveEasyFlowEvent_Task", Photon.Pun.RpcTarget.All, toDo.taskIndex, toDo.checkState);
        }


        // AI video call messages
        if (tabletEvent is EasyFlow_VideoChatMessage call)
        {
            // The arguments must keep the order and types that the registered lambda for this name
            // expects.
            photonView.SendTelegram("ReceiveEasyFlowEvent_Video", Photon.Pun.RpcTarget.All, call.voice, call.body, call.startOnPageOpen);
        }


        // Fire a Unity Event on the Page
        if (tabletEvent is EasyFlow_FireUnityEvent unityEvent)
        {
            // The delay travels with the event, so each client waits locally before firing and the
            // timing is not synchronised across clients.
            photonView.SendTelegram("ReceiveEasyFlowEvent_UnityEvent", Photon.Pun.RpcTarget.All, unityEvent.eventIndex, unityEvent.Delay);
        }
    }


    /// <summary>
    /// Applies an event on this client only, with no telegram sent, using the same handlers the
    /// telegrams call.
    /// </summary>
    protected override void HandleEventLocal(BaseTabletEvent tabletEvent)
    {
        // Text messages
        if (tabletEvent is EasyFlow_TextMessage textMessage)
        {
            // Pass the message to the corresponding manager
            HandleTextMessageEvent(textMessage.sender, textMessage.body, textMessage.imageID);
        }

 
        // Checklist task activations
        if (tabletEvent is EasyFlow_ToDoTask toDo)
        {
            HandleToDoTaskEvent(toDo.taskIndex, toDo.checkState);
        }


        // AI video call messages
        if (tabletEvent is EasyFlow_VideoChatMessage call)
        {
            HandleVideoChatEvent(call.voice, call.body, call.startOnPageOpen);
        }


        // Fire a Unity Event on the Page
        if (tabletEvent is EasyFlow_FireUnityEvent unityEvent)
        {
            HandleUnityEvent(unityEvent.eventIndex, unityEvent.Delay);
        } 
    }


    // Text Messages.
    private void HandleTextMessageEvent(string sender, string body, int imageID)
    {
        // The handlers below rebuild a fresh event from the plain values, because telegrams carry
        // only primitives and not the asset itself.
        Debug.LogError("Tablet Received Text Message Event: " + sender + ", " + body);

            // Create the Text message to send
            EasyFlow_TextMessage textMessage = (EasyFlow_TextMessage)ScriptableObject.CreateInstance("EasyFlow_TextMessage");
            {
                textMessage.sender = sender;
                textMessage.body = body;
                textMessage.imageID = imageID;
            }; 


        // If there is a text message page, send it to the page.
        foreach (BaseTabletPage page in pages)
        {
            // Every text message page on the tablet gets the message. With no such page, the event
            // is dropped without error.
            if (page is EasyFlow_TextMessagePage)
            {
                Debug.LogError("Sending page an Text Message event");
                page.HandlePageEvent(textMessage);
            }
        }
    }


    // To-Do Lists.
    private void HandleToDoTaskEvent(int index, bool state)
    {
        Debug.LogError($"Tablet Received To-Do-List Event: {index}, {state}");

            // Create the Checklist Task broadcast
            EasyFlow_ToDoTask toDo = (EasyFlow_ToDoTask)ScriptableObject.CreateInstance("EasyFlow_ToDoTask");
            {
                toDo.taskIndex = index;
                toDo.checkState = state;
            }; 


        // If there is a Easy Flow Checklist, send it to the page.
        foreach (BaseTabletPage page in pages)
        {
            if (page is EasyFlow_ChecklistPage)
            {
                Debug.LogError("Sending page a Checklist event");
                page.HandlePageEvent(toDo);
            }
        }
    }


    // Video Calls.
    private void HandleVideoChatEvent(int voiceIndex, string body, bool startOnPageOpen)
    {
        Debug.LogError("Tablet Received a video chat Event");

            // Create the VideoChat message to send
            EasyFlow_VideoChatMessage videoChat = (EasyFlow_VideoChatMessage)ScriptableObject.CreateInstance("EasyFlow_VideoChatMessage");
            {
                videoChat.voice = voiceIndex;
                videoChat.body = body;
                videoChat.startOnPageOpen = startOnPageOpen;
            }; 


        // Send the incoming event to the page if it exists (or every page if there is more than one, but there shouldn't be
        foreach (BaseTabletPage page in pages)
        {
            if (page is EasyFlow_VideoChatPage)
            {
                Debug.LogError("Sending page a Video Chat event");
                page.HandlePageEvent(videoChat);
            }
        }
    }


    // Unity Events.
    private void HandleUnityEvent(int eventIndex, float delay)
    {
        Debug.LogError("Tablet Received a generic Unity Event: " + eventIndex);

            // Create the Fire Unity Event
            EasyFlow_FireUnityEvent unityEvent = (EasyFlow_FireUnityEvent)ScriptableObject.CreateInstance("EasyFlow_FireUnityEvent");
            {
                unityEvent.eventIndex = eventIndex;
                unityEvent.Delay = delay;
            };
                
        
        // Send the incoming event to the page if it exists (or every page if there is more than one, but there shouldn't be)
        foreach (BaseTabletPage page in pages)
        {
            // Matching is by page type, so several events pages would each fire the same index.
            if (page is EasyFlow_UnityEventsManager)
            {
                Debug.LogError("Sending page a generic Unity event");
                page.HandlePageEvent(unityEvent);
            }
        }
    }


    // Network Registrations.
    protected override void RegisterWithEventBus()
    {
        if (eventBus)
        {
            // All four event types share one networked handler, which decides on the runtime type.
            eventBus.Subscribe<EasyFlow_TextMessage>(HandleEventNetworked);
            eventBus.Subscribe<EasyFlow_ToDoTask>(HandleEventNetworked);
            eventBus.Subscribe<EasyFlow_VideoChatMessage>(HandleEventNetworked);
            eventBus.Subscribe<EasyFlow_FireUnityEvent>(HandleEventNetworked); 

            Debug.LogError("SUBSCRIBED");
            // This flag should match what was actually subscribed. It stays false when there is no
            // eventBus.
            isSubscribedToEventBus = true;
        }
    }


    protected override void UnregisterFromEventBus()
    {
        if (eventBus)
        {
            eventBus.Unsubscribe<EasyFlow_TextMessage>(HandleEventNetworked);
            eventBus.Unsubscribe<EasyFlow_ToDoTask>(HandleEventNetworked);
            eventBus.Unsubscribe<EasyFlow_VideoChatMessage>(HandleEventNetworked);
            eventBus.Unsubscribe<EasyFlow_FireUnityEvent>(HandleEventNetworked);

            Debug.LogError("UNSUBBED");
            isSubscribedToEventBus = false;
        }
    }


    /// <summary>
    /// Names registered here must match the strings passed to SendTelegram exactly, or incoming
    /// telegrams find no handler.
    /// </summary>
    public override void LazyRegister()
    {
        // The base registration has to run before these handlers are added.
        base.LazyRegister(); // Always call this first

        // Telegram RPCs
        Telegram.Register("ReceiveEasyFlowEvent_Text", this.photonView, (System.Action<string, string, int>)((string sender, string body, int imageID) => { HandleTextMessageEvent(sender, body, imageID); }));
        Telegram.Register("ReceiveEasyFlowEvent_Task", this.photonView, (int index, bool state) => { HandleToDoTaskEvent(index, state); });
        Telegram.Register("ReceiveEasyFlowEvent_Video", this.photonView, (System.Action<int, string, bool>)((int voiceIndex, string body, bool startOnPageOpen) => { HandleVideoChatEvent(voiceIndex, body, startOnPageOpen); }));
        Telegram.Register("ReceiveEasyFlowEvent_UnityEvent", this.photonView, (System.Action<int, float>)((int eventIndex, float delay) => { HandleUnityEvent(eventIndex, delay); }));
    }
  
}
