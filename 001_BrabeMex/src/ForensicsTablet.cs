/*
 * Runs a networked tablet with home, photos, voice memos, witnesses, case info, notifications and
 * messages pages, and keeps it in step across Photon clients. Button clicks and notification
 * events call the *Networked methods, which send named telegrams. LazyRegister binds those names
 * to private handlers that do the local UI work on each receiving client. The witness and case
 * info pages are crime-scene prefabs that the master client instantiates in OnSpawnIn, and
 * SetSpawnedContentProperties then parents them on every client. Notifications that arrive before
 * their page exists wait in queuedNotifications, and currentOpenPage lets the master client send
 * the shown page to players who join.
 */
using System;
using System.Collections.Generic;
using TelegramSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;

/// <summary>
/// Implements ILazyTelegram through LazyRegister; the photonView inherited from
/// MonoBehaviourPunCallbacks carries every telegram sent and registered here.
/// </summary>
public class ForensicsTablet : MonoBehaviourPunCallbacks, ILazyTelegram
{
    //Commons
    [Header("Header")]
    [SerializeField] private TabletPageButton backButton;
    [SerializeField] private GameObject logoLeftSectorObj;
    [SerializeField] private TextMeshProUGUI headerText;
    public TextMeshProUGUI playerUsernameTextObj;
    /// <summary>
    /// Set by each Open*Page method; OnPlayerEnteredRoom reads it to send the same page to a
    /// joining player.
    /// </summary>
    private TabletPageType currentOpenPage;

    //Home Page UI
    [Header("Home Page")]
    [SerializeField] private GameObject homePageParent;
    [SerializeField] private TabletPageButton myPhotosAppButton;
    [SerializeField] private TabletPageButton voiceMemosAppButton;
    [SerializeField] private TabletPageButton witnessesAppButton;
    [SerializeField] private TabletPageButton caseInfoAppButton;
    [SerializeField] private TabletPageButton notificationsAppButton;
    [SerializeField] private TabletPageButton messagesAppButton;

    //Photos
    [Header("Photos Page")]
    [SerializeField] private GameObject photosPageParent;
    /// <summary>
    /// Found in Start. Its photoSprites and dateTimes lists are read with the same index, so entry
    /// i of dateTimes is the time text for photo i.
    /// </summary>
    private ForensicsPhotosManager photoManager;

    [Header("Photos UI")]
    [SerializeField] private Image photoDisplayImage;
    [SerializeField] private TextMeshProUGUI photoDisplayTimeText;
    [SerializeField] private Button photoNextButton;
    [SerializeField] private Button photoPreviousButton;
    [SerializeField] private Button photoFullscreenButton;
    [SerializeField] private TextMeshProUGUI photoFullscreenText;
    [SerializeField] private Image photoFullscreenIcon;
    [SerializeField] private Sprite fullscreenSprite;
    [SerializeField] private Sprite minimizeSprite;
    [SerializeField] private LeanTweenType photoLeanTweenType;
    [SerializeField] private Image photoNextButtonImage;
    [SerializeField] private Image photoPreviousButtonImage;

    /// <summary>
    /// Scale and local Y the photo tweens to in fullscreen; only X and Y grow, and Z stays at the
    /// minimized 1.27075.
    /// </summary>
    private Vector3 photoFullscreenScale = new Vector3(2.3731139f, 1.981108f, 1.27075f);
    private float photoFullscreenYPos = 0.0904f;
    /// <summary>
    /// Uniform scale and local Y the photo returns to when minimized.
    /// </summary>
    private Vector3 photoMinimizedScale = new Vector3(1.27075f, 1.27075f, 1.27075f);
    private float photoMinimizedYPos = 0.061f;
    /// <summary>
    /// Assigned in Start and used to tint the photo controls while fullscreen.
    /// </summary>
    private Color redColor;
    private GameObject photoDisplayImageObj;
    /// <summary>
    /// Index into photoManager.photoSprites; set to the newest photo whenever the photos page opens.
    /// </summary>
    private int photoIndex = 0;

    //Voice Memos
    [Header("Tips Page")]
    [SerializeField] private GameObject voiceMemosPageParent;
    [SerializeField] private GameObject voiceMemosErrorObject;
    [SerializeField] private GameObject voiceMemosContentObject;

    //Witnesses
    [Header("Witnesses Page")]
    [SerializeField] private GameObject witnessesPageParent;
    [SerializeField] private GameObject witnessesErrorObject;
    /// <summary>
    /// The prefab comes from the crime scene in OnSpawnIn; the page logic field stays null until
    /// SetSpawnedContentProperties finds it on the spawned copy.
    /// </summary>
    private GameObject witnessesContentPrefab;
    private WitnessesPage witnessPageLogic;

    [Header("Case Info Page")]
    [SerializeField] private GameObject caseInfoPageParent;
    [SerializeField] private GameObject caseInfoErrorObject;
    /// <summary>
    /// Same split as the witnesses fields: prefab set in OnSpawnIn, logic found on the spawned
    /// copy.
    /// </summary>
    private GameObject caseInfoContentPrefab;
    private CaseInfoPage caseInfoPageLogic;

    [Header("Notifications Page")]
    [SerializeField] private GameObject notificationsPageParent;
    [SerializeField] private NotificationsPage notificationsPageLogic;

    [Header("Messages Page")]
    [SerializeField] private GameObject messagesPageParent;
    [SerializeField] private MessagesPage messagesPageLogic;

    [Header("Audio")]
    [SerializeField] private AudioSource tabletTouchAudioSource;

    //Logic
    private EventAggregatorQueued eventAggregator;

    //Lazy Spawn content
    private List<ForensicsNotificationEvent> queuedNotifications;

    //Local Player Username
    public string playerUsernameString { get { return playerUsernameTextObj.text; } set { SetLocalPlayerUsername(value); } }

    //Spawner Reference
    public bool AmCreator { get; set; }

    /// <summary>
    /// Applied as local position, rotation and scale after a spawned page is parented, so they are
    /// relative to that page's parent; the position is also passed to PhotonNetwork.Instantiate.
    /// </summary>
    private Vector3 contentSpawnPosition = new Vector3(-0.026f, -0.0045f, 0);
    private Vector3 contentSpawnRotation = new Vector3(0, 0, -90);
    private Vector3 contentSpawnScale = new Vector3(0.001037288f, 0.001037288f, 0.001037288f);

    /// <summary>
    /// Wires every TabletPageButton under the tablet, inactive ones included, to the touch sound.
    /// It then routes the back and home buttons to OpenPageNetworked, whose (TabletPageType,
    /// Player) signature matches their onClick event.
    /// </summary>
    private void Start()
    {
        //Register Individual Page Buttons OnClick Methods
        //Touch Audio Buttons
        foreach (TabletPageButton tabletPageButtonIter in GetComponentsInChildren<TabletPageButton>(true))
            tabletPageButtonIter.onClick += PlayTouchSound;

        //Back Button
        backButton.onClick += OpenPageNetworked;

        //Home Page
        caseInfoAppButton.onClick += OpenPageNetworked;
        myPhotosAppButton.onClick += OpenPageNetworked;
        voiceMemosAppButton.onClick += OpenPageNetworked;
        witnessesAppButton.onClick += OpenPageNetworked;
        notificationsAppButton.onClick += OpenPageNetworked;
        messagesAppButton.onClick += OpenPageNetworked;

        //Photos Page
        photoNextButton.onClick.AddListener(IncreasePhotoIndex);
        photoPreviousButton.onClick.AddListener(DecreasePhotoIndex);
        photoFullscreenButton.onClick.AddListener(MakePhotoFullscreen);
        // Cached because the LeanTween calls take the GameObject rather than the Image.
        photoDisplayImageObj = photoDisplayImage.gameObject;
        redColor = new Color(0.8352942f, 0.08235294f, 0.08627451f);

        //Photo Manager Reference
        photoManager = FindFirstObjectByType<ForensicsPhotosManager>();
        // The tablet starts on the home page, so late joiners are sent HomePage until another page
        // is opened.
        currentOpenPage = TabletPageType.HomePage;
    }

    //When Player enters room, open page on their side to be in sync
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);

        // Only the master client replies, so a joining player gets one OpenPage telegram addressed
        // to them alone; a value outside the listed cases sends nothing.
        if (PhotonNetwork.IsMasterClient)
        {
            switch (currentOpenPage)
            {
                case TabletPageType.HomePage:
                    OpenPageNetworked(TabletPageType.HomePage, newPlayer);
                    break;
                case TabletPageType.CaseInfoPage:
                    OpenPageNetworked(TabletPageType.CaseInfoPage, newPlayer);
                    break;
                case TabletPageType.PhotosPage:
                    OpenPageNetworked(TabletPageType.PhotosPage, newPlayer);
                    break;
                case TabletPageType.VoiceMemosPage:
                    OpenPageNetworked(TabletPageType.VoiceMemosPage, newPlayer);
                    break;
                case TabletPageType.WitnessesPage:
                    OpenPageNetworked(TabletPageType.WitnessesPage, newPlayer);
                    break;
                case TabletPageType.NotificationsPage:
                    OpenPageNetworked(TabletPageType.NotificationsPage, newPlayer);
                    break;
                case TabletPageType.MessagesPage:
                    OpenPageNetworked(TabletPageType.MessagesPage, newPlayer);
                    break;
            }
        }
    }

    /// <summary>
    /// Only the creator subscribes to notification events, so a single client turns each event into
    /// networked telegrams. Both page prefabs are registered by name on every client, so the names
    /// passed to PhotonNetwork.Instantiate resolve wherever the object is created, but only the
    /// master client instantiates them.
    /// </summary>
    public void OnSpawnIn(EventAggregatorQueued eventAggregator, CrimeSceneSO crimeScene)
    {
        if (AmCreator)
            voiceMemosContentObject.GetComponent<VoiceMemoPage>().amCreator = true;

        //Subscribe to Notification Events
        this.eventAggregator = eventAggregator;

        if (AmCreator) this.eventAggregator.Subscribe<ForensicsNotificationEvent>(HandleNotificationEvent);

        //Spawn Content
        witnessesContentPrefab = crimeScene.witnessesPagePrefab;
        caseInfoContentPrefab = crimeScene.caseInfoPagePrefab;

        //Register Spawnable Pages!
        Debug.LogError(crimeScene.witnessesPagePrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("WitnessesContent", witnessesContentPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("CaseInfoContent", caseInfoContentPrefab);
        if (PhotonNetwork.IsMasterClient)
        {
            SpawnPageContent("WitnessesContent");
            SpawnPageContent("CaseInfoContent");
        }
    }

    /// <summary>
    /// This overload matches the TabletPageButton onClick signature and ignores its arguments; the
    /// parameterless one below serves Unity Button listeners.
    /// </summary>
    private void PlayTouchSound(TabletPageType tabletPage, Player player)
    {
        tabletTouchAudioSource.Play();
    }
    private void PlayTouchSound()
    {
        tabletTouchAudioSource.Play();
    }

    /// <summary>
    /// Creator-side handler. A witness or case info event activates its entry on all clients if
    /// that page is already spawned; otherwise the event waits in queuedNotifications for
    /// SetSpawnedContentProperties. Every event, whatever its type, then goes to the notifications
    /// page, and also to the messages page when containsMessage is set.
    /// </summary>
    private void HandleNotificationEvent(ForensicsNotificationEvent notificationEvent)
    {
        // Created on first use, here or in SetSpawnedContentProperties, whichever runs first.
        if (queuedNotifications == null)
        {
            queuedNotifications = new List<ForensicsNotificationEvent>();
        }
        Debug.LogError("HANDLE NOTIF EVENT: " + notificationEvent.nameOfNotificationSender);

        //Activate Entries by Notification Type if pages are available
        //Select appropriate Index from Entry
        if (notificationEvent.notificationType == NotificationType.WitnessTestimony)
        {
            if (witnessPageLogic)
            {
                ActivateTabletEntryNetworked(NotificationType.WitnessTestimony, notificationEvent.caseNotificationStruct.caseInfoNotificationType);
            }
            else
            {
                Debug.LogError("Set queued: " + notificationEvent.nameOfNotificationSender);
                queuedNotifications.Add(notificationEvent);
            }
        }
        else if (notificationEvent.notificationType == NotificationType.CaseInfo)
        {
            if (caseInfoPageLogic)
            {
                ActivateTabletEntryNetworked(NotificationType.CaseInfo, notificationEvent.caseNotificationStruct.caseInfoNotificationType);
            }
            else
            {
                Debug.LogError("Set queued: " + notificationEvent.nameOfNotificationSender);
                queuedNotifications.Add(notificationEvent);
            }
        }

        // Runs for queued events too, so the notification shows at once even when its entry is
        // activated later.
        ReceiveNotificationNetworked(notificationEvent.notificationType, notificationEvent.index, notificationEvent.fullText);
        //Send Message as well if Message is Filled
        if (notificationEvent.containsMessage)
            ReceiveMessageNotificationNetworked(notificationEvent.index, notificationEvent.tabletMessage.message, notificationEvent.tabletMessage.nameOfSender);
    }

    //Activate Tablet Entry
    private void ActivateTabletEntryNetworked(NotificationType notificationType, CaseInfoNotificationType caseInfoNotificationType)
    {
        // Sent with AllBuffered, which in Photon terms also reaches players who join afterwards.
        photonView.SendTelegram("ActivateTabletEntry", RpcTarget.AllBuffered, notificationType, caseInfoNotificationType);
    }
    /// <summary>
    /// Local handler for the ActivateTabletEntry telegram. Witness activation takes no argument, so
    /// the case info type is only used for CaseInfo; if the page isn't spawned on this client, the
    /// call does nothing.
    /// </summary>
    private void ActivateTabletEntry(NotificationType notificationType, CaseInfoNotificationType caseInfoNotificationType)
    {
        Debug.LogError("ACTIVATE ENTRY!");

        if (notificationType == NotificationType.WitnessTestimony)
        {
            if (witnessPageLogic)
            {
                witnessPageLogic.ActivateIndexedTestimony();
            }
        }
        else if (notificationType == NotificationType.CaseInfo)
        {
            if (caseInfoPageLogic)
            {
                caseInfoPageLogic.ActivateCaseInfoEntry(caseInfoNotificationType);
            }
        }
    }
    private void SetLocalPlayerUsername(string playerUsername)
    {
        playerUsernameTextObj.text = playerUsername;
    }

    //Lazy Spawning
    private void SpawnPageContent(string contentName)
    {
        // The tablet's own transform is the fallback rotation source for names other than the two
        // page prefabs.
        Transform defaultRotation = transform; //Self

        if (contentName == "WitnessesContent")
            defaultRotation = witnessesContentPrefab.transform;
        else if (contentName == "CaseInfoContent")
            defaultRotation = caseInfoContentPrefab.transform;

        // Spawned with the prefab's own rotation at contentSpawnPosition; the final local
        // transform is set later, after parenting.
        PhotonView spawnedContentPhotonView = PhotonNetwork.Instantiate(contentName, contentSpawnPosition, defaultRotation.rotation).GetPhotonView();
        //Set Transform & Parent
        SetSpawnedContentPropertiesNetworked(contentName, spawnedContentPhotonView.ViewID);
    }
    /// <summary>
    /// Sent with AllBuffered so that clients who join later also parent and set up the spawned
    /// page.
    /// </summary>
    private void SetSpawnedContentPropertiesNetworked(string contentName, int viewID)
    {
        photonView.SendTelegram("SetSpawnedContentProperties", RpcTarget.AllBuffered, contentName, viewID);
    }
    /// <summary>
    /// Runs on every client for a spawned page, found by its view ID. A page without
    /// ISpawnableTabletPage is logged and left unparented. Otherwise it goes under its page parent,
    /// the error placeholder is hidden, the page logic is cached and the page's buttons play the
    /// touch sound.
    /// </summary>
    private void SetSpawnedContentProperties(string contentName, int viewID)
    {
        if (queuedNotifications == null)
        {
            queuedNotifications = new List<ForensicsNotificationEvent>();
        }

        Transform spawnedContent = PhotonView.Find(viewID).gameObject.transform;

        ISpawnableTabletPage spawnableTabletPage = spawnedContent.GetComponent<ISpawnableTabletPage>();
        if (spawnableTabletPage != null)
        {
            spawnableTabletPage.InitializeOnSpawn();
        }
        else
        {
            Debug.LogError("script with typeof ISpawnableTabletPage not found on tablet page!");
            return;
        }

        if (contentName == "TipsContent")
        {
            spawnedContent.transform.parent = voiceMemosPageParent.transform;
            voiceMemosErrorObject.SetActive(false);
        }
        else if (contentName == "WitnessesContent")
        {
            spawnedContent.transform.parent = witnessesPageParent.transform;
            witnessesErrorObject.SetActive(false);

            witnessPageLogic = spawnedContent.GetComponent<WitnessesPage>();

            foreach (Button button in witnessPageLogic.GetComponentsInChildren<Button>(true))
            {
                button.onClick.AddListener(PlayTouchSound);
            }
        }
        else if (contentName == "CaseInfoContent")
        {
            spawnedContent.transform.parent = caseInfoPageParent.transform;
            caseInfoErrorObject.SetActive(false);

            caseInfoPageLogic = spawnedContent.GetComponent<CaseInfoPage>();

            foreach (Button button in caseInfoPageLogic.GetComponentsInChildren<Button>(true))
            {
                button.onClick.AddListener(PlayTouchSound);
            }
        }

        //Queued Notifications?
        if (AmCreator)
        {
            // Matches are collected first and removed after the loop, because removing from a List
            // inside foreach throws InvalidOperationException. Only the creator's queue ever
            // fills, since only it subscribes in OnSpawnIn.
            List<ForensicsNotificationEvent> removeList = new List<ForensicsNotificationEvent>();
            foreach (ForensicsNotificationEvent notifEventToFire in queuedNotifications)
            {
                //Activate page for notification if it's available now
                if (witnessPageLogic && notifEventToFire.notificationType == NotificationType.WitnessTestimony)
                {
                    Debug.LogError("FROM SPAWNED CONTENT PROPERTIES");
                    ActivateTabletEntryNetworked(NotificationType.WitnessTestimony, notifEventToFire.caseNotificationStruct.caseInfoNotificationType);
                    removeList.Add(notifEventToFire);
                }
                else if (caseInfoPageLogic && notifEventToFire.notificationType == NotificationType.CaseInfo)
                {
                    Debug.LogError("FROM SPAWNED CONTENT PROPERTIES caseinfo");
                    ActivateTabletEntryNetworked(NotificationType.CaseInfo, notifEventToFire.caseNotificationStruct.caseInfoNotificationType);
                    removeList.Add(notifEventToFire);
                }
            }
            foreach (ForensicsNotificationEvent notifEventToRemove in removeList)
            {
                Debug.LogError("REMOVING " + notifEventToRemove);
                queuedNotifications.Remove(notifEventToRemove);
            }
        }

        // Set after parenting so the values are local to the page parent, not world-space.
        spawnedContent.localPosition = contentSpawnPosition;
        spawnedContent.localRotation = Quaternion.Euler(contentSpawnRotation);
        spawnedContent.localScale = contentSpawnScale;
    }

    //Page Contents
    private void OpenPageNetworked(TabletPageType whichPage, Player targetPlayer = null)
    {
        // With a target player, the OpenPage telegram goes only to that player, as for late
        // joiners; otherwise it goes to all clients, unbuffered.
        if (targetPlayer != null)
        {
            photonView.SendTelegram("OpenPage", targetPlayer, whichPage);
        }
        else
        {
            photonView.SendTelegram("OpenPage", RpcTarget.All, whichPage);
        }
    }
    /// <summary>
    /// Local handler for OpenPage; a page type outside the listed cases leaves the tablet as it is.
    /// </summary>
    private void OpenPage(TabletPageType whichPage)
    {
        switch (whichPage)
        {
            case TabletPageType.HomePage:
                OpenHomePage();
                break;
            case TabletPageType.CaseInfoPage:
                OpenCaseInfoPage();
                break;
            case TabletPageType.PhotosPage:
                OpenPhotosPage();
                break;
            case TabletPageType.VoiceMemosPage:
                OpenVoiceMemosPage();
                break;
            case TabletPageType.WitnessesPage:
                OpenWitnessesPage();
                break;
            case TabletPageType.NotificationsPage:
                OpenNotificationsPage();
                break;
            case TabletPageType.MessagesPage:
                OpenMessagesPage();
                break;
        }
    }

    //Home Page
    private void OpenHomePage()
    {
        // Each Open*Page method follows this pattern: close every page, record the page for late
        // joiners and translate the header. The back button is shown and the logo hidden on every
        // page but home.
        CloseAllPages();
        currentOpenPage = TabletPageType.HomePage;
        SetHeaderText("forensics_tablet_home_menu");
        backButton.gameObject.SetActive(false);
        logoLeftSectorObj.SetActive(true);
        homePageParent.SetActive(true);
    }

    //My Photos Page
    private void OpenPhotosPage()
    {
        CloseAllPages();
        currentOpenPage = TabletPageType.PhotosPage;
        SetHeaderText("forensics_tablet_my_photos");
        backButton.gameObject.SetActive(true);
        logoLeftSectorObj.SetActive(false);
        // Shows the newest photo and points photoIndex at it, so the next and previous
        // buttons step from the shown one.
        if (photoManager.photoSprites.Count > 0)
        {
            photoDisplayImage.sprite = photoManager.photoSprites[photoManager.photoSprites.Count - 1];
            photoDisplayTimeText.text = photoManager.dateTimes[photoManager.photoSprites.Count - 1];
        }
        // Math.Max keeps the index at 0 when there are no photos, where Count - 1 would be -1; the
        // display then keeps whatever sprite it had.
        photoIndex = Math.Max(0, photoManager.photoSprites.Count - 1);
        photosPageParent.SetActive(true);
    }
    //Voice Memos Page
    private void OpenVoiceMemosPage()
    {
        CloseAllPages();
        currentOpenPage = TabletPageType.VoiceMemosPage;
        SetHeaderText("forensics_tablet_voice_memos");
        backButton.gameObject.SetActive(true);
        logoLeftSectorObj.SetActive(false);
        voiceMemosPageParent.SetActive(true);
    }
    //Witnesses Page
    private void OpenWitnessesPage()
    {
        CloseAllPages();
        currentOpenPage = TabletPageType.WitnessesPage;
        SetHeaderText("forensics_tablet_witnesses");
        backButton.gameObject.SetActive(true);
        logoLeftSectorObj.SetActive(false);
        witnessesPageParent.SetActive(true);
    }
    //Case Info Page
    private void OpenCaseInfoPage()
    {
        CloseAllPages();
        currentOpenPage = TabletPageType.CaseInfoPage;
        SetHeaderText("forensics_tablet_case_info");
        backButton.gameObject.SetActive(true);
        logoLeftSectorObj.SetActive(false);
        caseInfoPageParent.SetActive(true);
    }

    //Notifications Page
    private void OpenNotificationsPage()
    {
        CloseAllPages();
        currentOpenPage = TabletPageType.NotificationsPage;
        SetHeaderText("forensics_tablet_notifications");
        backButton.gameObject.SetActive(true);
        logoLeftSectorObj.SetActive(false);
        notificationsPageParent.gameObject.SetActive(true);
        // Called after the parent is activated, so the page logic runs its open handling while
        // visible.
        notificationsPageLogic.OnOpenPage();
    }
    //Messages Page
    private void OpenMessagesPage()
    {
        CloseAllPages();
        currentOpenPage = TabletPageType.MessagesPage;
        SetHeaderText("forensics_tablet_messages");
        backButton.gameObject.SetActive(true);
        logoLeftSectorObj.SetActive(false);
        messagesPageParent.gameObject.SetActive(true);
        // Opening this page resets the unread counter to zero and hides its header badge in
        // MessagesPage.
        messagesPageLogic.OnOpenPage();
    }
    /// <summary>
    /// Hides every page parent, then lets the case info logic react to closing; this runs on every
    /// page change, even when the same page is reopened.
    /// </summary>
    private void CloseAllPages()
    {
        homePageParent.SetActive(false);
        voiceMemosPageParent.SetActive(false);
        photosPageParent.SetActive(false);
        witnessesPageParent.SetActive(false);
        caseInfoPageParent.SetActive(false);
        notificationsPageParent.gameObject.SetActive(false);
        messagesPageParent.gameObject.SetActive(false);

        caseInfoPageLogic.OnPageClose();
    }

    /// <summary>
    /// Steps toward the newest photo and stops at the last one without wrapping; with 3 photos and
    /// photoIndex 2, nothing changes.
    /// </summary>
    public void IncreasePhotoIndex()
    {
        if(photoManager.photoSprites.Count > 1 && photoIndex < photoManager.photoSprites.Count - 1)
        {
            photoIndex++;
            photoDisplayImage.sprite = photoManager.photoSprites[photoIndex];
            photoDisplayTimeText.text = photoManager.dateTimes[photoIndex];
        }
    }
    /// <summary>
    /// Steps toward the oldest photo and stops at index 0 without wrapping.
    /// </summary>
    public void DecreasePhotoIndex()
    {
        if (photoManager.photoSprites.Count > 1 && photoIndex > 0)
        {
            photoIndex--;
            photoDisplayImage.sprite = photoManager.photoSprites[photoIndex];
            photoDisplayTimeText.text = photoManager.dateTimes[photoIndex];
        }
    }

    /// <summary>
    /// The fullscreen button toggles by swapping its runtime listener: this method installs
    /// MinimizePhoto, and MinimizePhoto installs this one. The photo first moves to the fullscreen
    /// Y in 0.25 s, then scales up over 0.5 s, while the controls turn red.
    /// </summary>
    private void MakePhotoFullscreen()
    {
        photoFullscreenIcon.sprite = minimizeSprite;
        VXRLTranslationHandler.Translate(photoFullscreenText, "forensics_tablet_minimize");
        photoNextButtonImage.color = redColor;
        photoPreviousButtonImage.color = redColor;
        photoDisplayTimeText.color = redColor;
        //Move to Center
        photoFullscreenButton.onClick.RemoveAllListeners();
        photoFullscreenButton.onClick.AddListener(MinimizePhoto);
        LeanTween.moveLocalY(photoDisplayImageObj, photoFullscreenYPos, 0.25f).setEase(photoLeanTweenType).setOnComplete(() => { ExpandPhotoWidth(); });
    }
    private void ExpandPhotoWidth()
    {
        LeanTween.scale(photoDisplayImageObj, photoFullscreenScale, 0.5f).setEase(photoLeanTweenType);
    }
    /// <summary>
    /// Reverse of MakePhotoFullscreen: restores the black tint and the fullscreen icon, moves back
    /// to the minimized Y, then shrinks to the minimized scale.
    /// </summary>
    private void MinimizePhoto()
    {
        photoFullscreenIcon.sprite = fullscreenSprite;
        VXRLTranslationHandler.Translate(photoFullscreenText, "forensics_tablet_fullscreen");
        photoNextButtonImage.color = Color.black;
        photoPreviousButtonImage.color = Color.black;
        photoDisplayTimeText.color = Color.black;
        //Move to Original
        photoFullscreenButton.onClick.RemoveAllListeners();
        photoFullscreenButton.onClick.AddListener(MakePhotoFullscreen);
        LeanTween.moveLocalY(photoDisplayImageObj, photoMinimizedYPos, 0.25f).setEase(photoLeanTweenType).setOnComplete(() => { MinimizePhotoWidth(); });
    }
    private void MinimizePhotoWidth()
    {
        LeanTween.scale(photoDisplayImageObj, photoMinimizedScale, 0.5f).setEase(photoLeanTweenType);
    }
    /// <summary>
    /// The header is set from a translation key, not from literal text.
    /// </summary>
    private void SetHeaderText(string translationKey)
    {
        VXRLTranslationHandler.Translate(headerText, translationKey);
    }

    //Manage Notification Sends
    private void ReceiveNotificationNetworked(NotificationType notificationType, int index, string message)
    {
        // Sent with All rather than AllBuffered, unlike entry activation, so only clients in the
        // room at that moment get it.
        photonView.SendTelegram("ReceiveNotification", RpcTarget.All, notificationType, index, message);
    }
    private void ReceiveNotification(NotificationType notificationType, int index, string message)
    {
        notificationsPageLogic.RecieveNotification(notificationType, index, message);
    }

    /// <summary>
    /// Carries the event's index, so the messages page writes into the slot with that index.
    /// </summary>
    private void ReceiveMessageNotificationNetworked(int index, string message, string nameOfsender)
    {
        photonView.SendTelegram("ReceiveMessageNotification", RpcTarget.All, index, message, nameOfsender);
    }
    private void ReceiveMessageNotification(int index, string message, string nameOfsender)
    {
        messagesPageLogic.RecieveNotification(index, message, nameOfsender);
    }

    /// <summary>
    /// Binds each telegram name sent by the *Networked methods to its local handler on this
    /// photonView. Names and parameter types here must match the SendTelegram calls; for example,
    /// OpenPage carries one TabletPageType.
    /// </summary>
    public void LazyRegister()
    {
        //Setting Lazy Spawned Pages
        Telegram.Register("SetSpawnedContentProperties", photonView, new Action<string, int>(SetSpawnedContentProperties));
        //Activate Entries By Notification Type
        Telegram.Register("ActivateTabletEntry", photonView, new Action<NotificationType, CaseInfoNotificationType>(ActivateTabletEntry));

        //Notification Pages
        //Notifications
        Telegram.Register("OpenPage", photonView, new Action<TabletPageType>(OpenPage));
        Telegram.Register("ReceiveNotification", photonView, new Action<NotificationType, int, string>(ReceiveNotification));
        Telegram.Register("ReceiveMessageNotification", photonView, new Action<int, string, string>(ReceiveMessageNotification));
    }
}
