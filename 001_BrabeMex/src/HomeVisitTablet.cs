/*
 * Home-visit tablet built on BaseTablet. It wires button sounds, titles pages through translation
 * keys, and routes case-switch, notification and submit-report events to the pages that handle
 * them. RegisterWithEventBus subscribes all three event types to HandleEventNetworked, which
 * queues each event on the creator's tablet and then dispatches it here by type. LazyRegister also
 * binds three Telegram messages to the same handlers, and each handler builds a fresh event for
 * the matching page types only. When the tablet spawns for another player, OnSpawnIn destroys the
 * derived pages and shows a placeholder naming the owner.
 */
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VXRL.Subtitles.Runtime;
using BrabeMex.Misc;

public class HomeVisitTablet : BaseTablet
{
    [SerializeField] private TMP_Text headerPageTitle;
    [SerializeField] private GameObject nonCreatorPagePrefab;
    [SerializeField] private Transform maskTransform;
    [Header("Audio")]
    [SerializeField] private AudioSource tabletTouchAudioSource;

    private const string TRANSLATION_KEY_PREFIX = "home_visit_pageheader_";
    private VXRLTranslation pageIDTranslation;
    private VXRLTranslation thisTabletBelongsToTranslation;

    private void Awake()
    {
        // includeInactive also catches buttons on pages hidden at startup, so every button under
        // the tablet plays the touch sound.
        Button[] childButtons = GetComponentsInChildren<Button>(includeInactive: true);

        foreach (Button button in childButtons)
        {
            button.onClick.AddListener(PlayTouchSound);
        }
    }

    public override void OpenPage(string pageID)
    {
        base.OpenPage(pageID);

        // The header key is the prefix plus the lower-cased page ID; for an ID of Reporting_Page
        // the key is home_visit_pageheader_reporting_page.
        pageIDTranslation = new VXRLTranslation(TRANSLATION_KEY_PREFIX + pageID.ToLower());
        VXRLTranslationHandler.TranslateImmediate(headerPageTitle, pageIDTranslation);
    }

    private void PlayTouchSound()
    {
        tabletTouchAudioSource.Play();
    }

    /// <summary>
    /// The report page's Submit button: the submit goes out on the tablet's bus, as case switches do.
    /// </summary>
    public void SubmitReport()
    {
        eventBus.Publish(ScriptableObject.CreateInstance<TabletSubmitReportEvent>());
    }

    public override void OnSpawnIn(Player playerWhoSpawned)
    {
        base.OnSpawnIn(playerWhoSpawned);

        // Only clients that did not spawn this tablet run this branch; the owner keeps its full
        // set of pages.
        if (PhotonNetwork.LocalPlayer != playerWhoSpawned)
        {
            for (int i = pages.Count - 1; i >= 0; i--)
            {
                var page = pages[i];

                // Destroys only pages whose runtime type is a subclass; objects whose exact type
                // is BaseTabletPage stay.
                if (page.GetType() != typeof(BaseTabletPage))
                {
                    // Networked pages too are destroyed only locally, so the creator's pages on
                    // other clients stay intact.
                    GameObject.Destroy(page.gameObject);
                }
            }

            // The placeholder is parented under the mask, and GetComponentsInChildren also returns
            // its own root transform, so the root is checked for the label tag as well.
            GameObject nonCreatorPage = GameObject.Instantiate(nonCreatorPagePrefab, maskTransform);
            var allChildren = nonCreatorPage.transform.GetComponentsInChildren<Transform>();

            for (int i = 0; i < allChildren.Length; i++)
            {
                if (allChildren[i].gameObject.IsTaggedAs("BelongsToLabel"))
                {
                    // The spawner's nickname is passed as the translation parameter, so the label
                    // names the owner, not the local player.
                    thisTabletBelongsToTranslation = new VXRLTranslation("home_visit_this_tablet_belongs_to").WithParameters(playerWhoSpawned.NickName);
                    VXRLTranslationHandler.TranslateImmediate(allChildren[i].GetComponent<TMP_Text>(), thisTabletBelongsToTranslation);
                }
            }
        }
    }

    protected override void HandleEventNetworked(BaseTabletEvent tabletEvent)
    {
        // Only the creator's tablet queues the event; the dispatch below runs on every tablet
        // regardless.
        if(AmCreator)
        {
            queuedEvents.Enqueue(tabletEvent);
        }

        // Dispatch is by runtime type, and an event matching none of the three types is only
        // queued.
        if(tabletEvent is HVCaseSwitchEvent evt)
        {
            HandleCaseSwitchEvent(evt.newCaseType);
        }
        else if(tabletEvent is HVNotificationEvent notificationEvt)
        {
            HandleNotificationEvent(notificationEvt.message, notificationEvt.notificationType);
        }
        else if(tabletEvent is TabletSubmitReportEvent)
        {
            HandleSubmitReportEvent();
        }
    }

    protected override void HandleEventLocal(BaseTabletEvent tabletEvent) 
    {
        // The local path handles case switches only; notifications and submit events arriving here
        // are ignored.
        if(tabletEvent is HVCaseSwitchEvent evt)
        {
            HandleCaseSwitchEvent(evt.newCaseType);
        }
    }

    private void HandleCaseSwitchEvent(HVCaseType caseType)
    {
        Debug.LogError($"Tablet Received switch case Event: {caseType}");

        // A fresh event is built that carries only the case type, and both the reporting page and
        // the case info page receive it.
        HVCaseSwitchEvent evt = new HVCaseSwitchEvent();
        evt.newCaseType = caseType;

        foreach (BaseTabletPage page in pages)
        {
            if (page is HVReportingPage || page is HVCaseInfoPage)
            {
                Debug.LogError("Sending reportingPage an event");
                page.HandlePageEvent(evt);
            }
        }
    }

    private void HandleNotificationEvent(string message, HVNotificationType notificationType)
    {
        Debug.LogError($"Tablet Received notification Event: {notificationType.ToString()}");

        // Only the message and type are copied into the new event, which goes to notification
        // pages alone.
        HVNotificationEvent evt = ScriptableObject.CreateInstance<HVNotificationEvent>();
        evt.message = message;
        evt.notificationType = notificationType;

        foreach (BaseTabletPage page in pages)
        {
            if (page is HVNotificationsPage)
            {
                Debug.LogError($"Sending notification page an event");
                page.HandlePageEvent(evt);
            }
        }
    }

    private void HandleSubmitReportEvent()
    {
        Debug.LogError($"Tablet Received submit report Event");

        // Only reporting pages receive the submit event.
        TabletSubmitReportEvent evt = new TabletSubmitReportEvent();

        foreach (BaseTabletPage page in pages)
        {
            if (page is HVReportingPage)
            {
                Debug.LogError($"Sending notification page an event");
                page.HandlePageEvent(evt);
            }
        }
    }

    protected override void RegisterWithEventBus()
    {
        if (eventBus)
        {
            // Subscribes only when an eventBus is assigned, and the inherited
            // isSubscribedToEventBus flag records whether that happened.
            eventBus.Subscribe<HVCaseSwitchEvent>(HandleEventNetworked);
            eventBus.Subscribe<HVNotificationEvent>(HandleEventNetworked);
            eventBus.Subscribe<TabletSubmitReportEvent>(HandleEventNetworked);

            isSubscribedToEventBus = true;
        }
    }

    protected override void UnregisterFromEventBus()
    {
        if (eventBus)
        {
            eventBus.Unsubscribe<HVCaseSwitchEvent>(HandleEventNetworked);
            eventBus.Unsubscribe<HVNotificationEvent>(HandleEventNetworked);
            eventBus.Unsubscribe<TabletSubmitReportEvent>(HandleEventNetworked);

            isSubscribedToEventBus = false;
        }
    }

    public override void LazyRegister()
    {
        base.LazyRegister();

        // The message names are bound to this tablet's photonView and must match the names senders
        // use; the generic type lists match the handler parameters.
        Telegram.Register<HVCaseType>("ReceiveCaseSwitchEvent", photonView, HandleCaseSwitchEvent);
        Telegram.Register<string, HVNotificationType>("ReceiveNotificationEvent", photonView, HandleNotificationEvent);
        Telegram.Register("ReceiveSubmitReportEvent", photonView, HandleSubmitReportEvent);
    }
}
