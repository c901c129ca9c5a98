/*
 * Tablet base that connects a local event bus, Photon telegrams and a list of switchable pages.
 * The creator client subscribes to the bus. For scene tablets the creator is the master client;
 * for spawnable ones it is whoever spawned them. Subclasses turn each bus event into networked
 * telegrams and record it in queuedEvents. When another player joins, the creator sends that queue
 * as one BufferQueuedEvents telegram. The receiver rebuilds each entry and replays it through
 * HandleEventLocal so its pages catch up. OpenPage closes the page held in currentPage before
 * opening another.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Dynamic;
using System.Linq;
using NaughtyAttributes;
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public abstract class BaseTablet : VXRLCallbacksPun, ILazyTelegram
{
    // Core Settings
    [BoxGroup("Core Settings")] [SerializeField]
    protected bool isSpawnable;

    // Event Handling
    [BoxGroup("Lifecycle Events")] [SerializeField]
    public UnityEvent OnTabletSpawned;

    [BoxGroup("Lifecycle Events")] [SerializeField]
    public UnityEvent OnTabletDespawned;

    // Page Management

    [Foldout("Page Management")] [SerializeField] [ReorderableList]
    protected List<BaseTabletPage> pages = new List<BaseTabletPage>();

    // Debugging or Testing Fields
    [Foldout("Debug Info")] [SerializeField] [ReadOnly] [Tooltip("Am I subscribed to the thing that will notify me of relevent events?")]
    protected bool isSubscribedToEventBus;

    [Foldout("Debug Info")] [SerializeField] [ReadOnly]
    protected BaseTabletPage currentPage;

    /// <summary>
    /// Events the creator has forwarded, in arrival order, so a late joiner can replay them; only
    /// subclasses add to it.
    /// </summary>
    protected Queue<BaseTabletEvent> queuedEvents = new Queue<BaseTabletEvent>();

    [Foldout("Debug Info")] [SerializeField] [ReadOnly]
    protected EventAggregatorQueued eventBus;

    protected int queuedEventCount => queuedEvents?.Count ?? 0;
    /// <summary>
    /// Set by OnSpawnIn when the spawning player is the local one, or directly by a spawner; gates
    /// bus subscription and sending the queue to newcomers.
    /// </summary>
    public bool AmCreator { get; set; } = false;


    // Handling New Players
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        // Only the creator's queue is sent, so other clients stay silent; an empty queue sends
        // nothing.
        if (AmCreator)
        {
            if (queuedEvents.Count > 0)
            {
                SendQueuedEvents(newPlayer);
            }
        }
    }

    /// <summary>
    /// Flattens the queue into two parallel arrays, type name and payload at the same index,
    /// because the telegram carries arrays rather than event objects; e.g. three queued events give
    /// two arrays of length 3.
    /// </summary>
    protected void SendQueuedEvents(Player targetPlayer)
    {
        var typeNames = new List<string>();
        var serializedData = new List<object[]>();

        foreach (var tabletEvent in queuedEvents)
        {
            typeNames.Add(tabletEvent.GetTypeName());
            serializedData.Add(tabletEvent.SerializeData());
        }

        photonView.SendTelegram(
            "BufferQueuedEvents",
            targetPlayer,
            typeNames.ToArray(),
            serializedData.ToArray()
        );
    }

    /// <summary>
    /// Receiver side of BufferQueuedEvents: rebuilds each event from its type name and payload and
    /// applies it with HandleEventLocal rather than HandleEventNetworked, so nothing is sent on
    /// again.
    /// </summary>
    protected void ProcessQueuedEvents(string[] typeNames, object[][] serializedData)
    {
        // The arrays are paired by index, so when their lengths differ no pair can be trusted and
        // the whole batch is dropped.
        if (typeNames.Length != serializedData.Length)
        {
            Debug.LogError("Mismatched event type/data arrays.");
            return;
        }

        // Deserialize events and populate the queue
        var tempQueue = new Queue<BaseTabletEvent>();
        for (int i = 0; i < typeNames.Length; i++)
        {
            // Throws if a name doesn't resolve to a BaseTabletEvent subclass, which stops the rest
            // of the batch.
            BaseTabletEvent tabletEvent = BaseTabletEvent.Deserialize(typeNames[i], serializedData[i]);
            tempQueue.Enqueue(tabletEvent);
        }

        queuedEvents = tempQueue;
        foreach (var item in queuedEvents)
        {
            HandleEventLocal(item);
        }

        tempQueue.Clear();
    }


    // Initialization
    public virtual void Start()
    {
        if (!isSpawnable)
        {
            StartCoroutine(InitTabletNonSpawnable());
        }
    }

    private IEnumerator InitTabletNonSpawnable()
    {
        // MasterClient and LocalPlayer only mean something once a room is joined.
        yield return new WaitUntil(() => PhotonNetwork.InRoom);

        // Scene tablets treat the master client as their spawner, so only the master's copy
        // becomes creator.
        OnSpawnIn(PhotonNetwork.MasterClient);
    }

    public virtual void OnSpawnIn(Player playerWhoSpawned)
    {
        if (playerWhoSpawned == PhotonNetwork.LocalPlayer)
        {
            AmCreator = true;
        }

        if (eventBus == null)
        {
            // Falls back to the first EventAggregatorQueued in the scene when none was assigned.
            eventBus = FindAnyObjectByType<EventAggregatorQueued>();
        }

        // Only the creator listens to the bus, so each bus event is forwarded once instead of by
        // every client; the flag prevents a second subscription if OnSpawnIn runs again.
        if (AmCreator && !isSubscribedToEventBus)
        {
            RegisterWithEventBus();
        }

        OnTabletSpawned?.Invoke();
    }

    /// <summary>
    /// Takes in an Event from the Event Aggregator, and handles it how you want it handled!
    /// </summary>
    /// <param name="tabletEvent"></param>
    protected virtual void HandleEventNetworked(BaseTabletEvent tabletEvent)
    {
    }

    protected virtual void HandleEventLocal(BaseTabletEvent tabletEvent)
    {
    }

    protected virtual void OnDestroy()
    {
        UnregisterFromEventBus();
        OnTabletDespawned?.Invoke();
    }


    // Page Management

    /// <summary>
    /// Open a page given its assigned name
    /// </summary>
    /// <param name="pageID"></param>
    public virtual void OpenPage(string pageID)
    {
        // Matches on PageID; with duplicate IDs the first in the list wins. Reopening the current
        // page does nothing; otherwise the old page closes before the new one opens.
        BaseTabletPage nextPage = pages.Find(p => p.PageID == pageID);
        if (nextPage == null)
        {
            Debug.LogError($"Tablet: Page with ID '{pageID}' not found.");
            return;
        }

        if (currentPage == nextPage)
        {
            return;
        }

        CloseCurrentPage();
        nextPage.OpenPage();
        currentPage = nextPage;
    }

    public virtual void CloseCurrentPage()
    {
        if (currentPage == null)
        {
            return;
        }

        currentPage.ClosePage();
        currentPage = null;
    }


    // Event Bus Registration
    protected virtual void RegisterWithEventBus()
    {
        // Subclasses may override this to subscribe per event type instead, as SampleTablet does.
        eventBus.Subscribe<BaseTabletEvent>(HandleEventNetworked);

        isSubscribedToEventBus = true;
    }

    protected virtual void UnregisterFromEventBus()
    {
        eventBus.Unsubscribe<BaseTabletEvent>(HandleEventNetworked);

        isSubscribedToEventBus = false;
    }

    /// <summary>
    /// Grab a page reference given its page ID.
    /// </summary>
    /// <param name="pageID"></param>
    /// <returns></returns>
    public BaseTabletPage GetPagebyID(string pageID)
    {
        BaseTabletPage nextPage = pages.Find(p => p.PageID == pageID);
        if (nextPage == null)
        {
            Debug.LogError($"Tablet: Page with ID '{pageID}' not found.");
            return null;
        }

        return nextPage;
    }

    public virtual void LazyRegister()
    {
        // Binds BufferQueuedEvents to ProcessQueuedEvents; the cast picks the delegate signature
        // matching the two arrays SendQueuedEvents sends.
        Telegram.Register("BufferQueuedEvents", photonView, (System.Action<string[], object[][]>)ProcessQueuedEvents);
    }
}
