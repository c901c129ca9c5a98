/*
 * Concrete tablet that relays bus events to every client and routes them to its pages. On the
 * creator, HandleEventNetworked records each event for late joiners. For each recognized type it
 * also sends all clients a telegram holding the event's fields. Each client's telegram handler
 * builds a fresh event and passes it to the matching pages. HandleEventLocal takes the same route
 * without networking, for events replayed from a batch.
 */
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;
using ExitGames.Client.Photon;
using System.Linq;

public class SampleTablet:BaseTablet, ILazyTelegram
{

    protected override void HandleEventNetworked(BaseTabletEvent tabletEvent)
    {
        if (AmCreator)
        {
            // Queued before sending, so a player joining later gets this event in the replay batch
            // along with earlier ones.
            queuedEvents.Enqueue(tabletEvent);
        }

        // The three checks are separate casts rather than an else chain; since the types derive
        // independently from BaseTabletEvent, at most one matches.
        SampleTabletEvent sampleEvent = tabletEvent as SampleTabletEvent;

        if (sampleEvent != null)
        {
            // RpcTarget.All includes the sender, so the creator's own pages update through the
            // same handler as everyone else's.
            photonView.SendTelegram("ReceiveSampleEvent", RpcTarget.All,
                                    sampleEvent.eventName, sampleEvent.eventID, sampleEvent.message);
        }

        TabletSlideDemoEvent transcriptEvent = tabletEvent as TabletSlideDemoEvent;
        if (transcriptEvent != null)
        {
            photonView.SendTelegram("ReceiveTranscriptEvent", RpcTarget.All,
                                    transcriptEvent.slideDescription);
        }

        GrabCubeEvent grabcubeEvent = tabletEvent as GrabCubeEvent;
        if(grabcubeEvent != null)
        {
            photonView.SendTelegram("ReceiveGrabCubeEvent", RpcTarget.All,
                                        grabcubeEvent.cubeGrabMessage);
        }

    }

    /// <summary>
    /// Used for replayed events: calls the handlers directly instead of sending telegrams.
    /// </summary>
    protected override void HandleEventLocal(BaseTabletEvent tabletEvent)
    {
        SampleTabletEvent sampleEvent = tabletEvent as SampleTabletEvent;
        if (sampleEvent != null)
        {
            HandleSampleEvent(sampleEvent.eventName, sampleEvent.eventID, sampleEvent.message);
        }

        TabletSlideDemoEvent transcriptEvent = tabletEvent as TabletSlideDemoEvent;
        if (transcriptEvent != null)
        {
            HandleTranscriptEvent(transcriptEvent.slideDescription);
        }

        GrabCubeEvent grabcubeEvent = tabletEvent as GrabCubeEvent;
        if(grabcubeEvent != null)
        {
            HandleCubeGrabEvent(grabcubeEvent.cubeGrabMessage);
        }

    }

    /// <summary>
    /// Telegram handler: the event arrives as loose fields, so a new SampleTabletEvent is built to
    /// hand to pages, and only SampleTabletPage instances receive it.
    /// </summary>
    private void HandleSampleEvent(string eventName, byte eventID, string message)
    {
        Debug.LogError($"Tablet Received Grab Event: {eventName}, {eventID}, {message}");

        // Builds a fresh instance by type name rather than reusing the creator's asset.
        SampleTabletEvent newEvent = (SampleTabletEvent)ScriptableObject.CreateInstance("SampleTabletEvent");
        newEvent.eventName = eventName;
        newEvent.eventID = eventID;
        newEvent.message = message;

        foreach (BaseTabletPage page in pages)
        {
            if (page is SampleTabletPage)
            {
                Debug.LogError("Sending page an event");
                page.HandlePageEvent(newEvent);      
            }
        }
    }

    private void HandleTranscriptEvent(string slideDescription)
    {
        Debug.LogError("Tablet Received Transcript Event: "+slideDescription);

        TabletSlideDemoEvent newEvent = (TabletSlideDemoEvent)ScriptableObject.CreateInstance("TabletSlideDemoEvent");
        newEvent.slideDescription = slideDescription;

        // Transcript events reach every TabletTranscriptPage and every SampleTabletPage in pages.
        foreach (BaseTabletPage page in pages)
        {
            if (page is TabletTranscriptPage)
            {
                page.HandlePageEvent(newEvent);
            }
            if(page is SampleTabletPage)
            {
                page.HandlePageEvent(newEvent);
            }
        }
    }

    private void HandleCubeGrabEvent(string message)
    {
        Debug.Log("Tablet Received Cube Grab Event: "+ message);
    }

    protected override void RegisterWithEventBus()
    {
        // Unity's bool conversion treats a missing or destroyed bus as false, so nothing is
        // subscribed and isSubscribedToEventBus stays false.
        if(eventBus)
        {
            eventBus.Subscribe<SampleTabletEvent>(HandleEventNetworked);
            eventBus.Subscribe<TabletSlideDemoEvent>(HandleEventNetworked);
            isSubscribedToEventBus = true;
        }
    }

    protected override void UnregisterFromEventBus()
    {
        if (eventBus)
        {
            eventBus.Unsubscribe<SampleTabletEvent>(HandleEventNetworked);
            eventBus.Unsubscribe<TabletSlideDemoEvent>(HandleEventNetworked);
            isSubscribedToEventBus = false;
        }
    }

    public override void LazyRegister()
    {
        // Keeps the base BufferQueuedEvents registration and adds one telegram per event type;
        // each cast fixes the parameter types the matching SendTelegram call passes.
        base.LazyRegister();
        Telegram.Register("ReceiveSampleEvent", photonView, (System.Action<string, byte, string>)HandleSampleEvent);
        Telegram.Register("ReceiveTranscriptEvent", photonView, (System.Action<string>)HandleTranscriptEvent);
        Telegram.Register("ReceiveGrabCubeEvent", photonView, (System.Action<string>)HandleCubeGrabEvent);
    }
}
