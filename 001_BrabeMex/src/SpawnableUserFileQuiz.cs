/*
 * Downloads a quiz file and shows a menu where admins pick a quiz from a dropdown, set sync and
 * billboard toggles, and press a button that adopts a separate quiz UI object configured from
 * those choices. Each menu change is broadcast to other peers as a "sync_menu" message carrying
 * the quiz, sync flag and billboard flag, and late joiners get the same message from the master.
 * Stream data carries the flags and whether a quiz was started. After downloading, the instance
 * creator waits for that stream data and recreates the quiz box if one had already been started.
 * Grab events from the selection bubble lock the menu controls while the object is held.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CreatorSpace;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using BrabeMex.Misc;
using BrabeMex.QuizSystem;
using BrabeMex.Startup;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using VALVIVELAccount = BrabeMex.Startup.VXRAccount;

public class SpawnableUserFileQuiz : SpawnableUserFile, IAdopter
{
    [SerializeField] private GameObject adminUi;
    [SerializeField] private GameObject titleText;
    [SerializeField] private GameObject nonAdminUi;
    [SerializeField] private GameObject background;

    [SerializeField] private TMP_Dropdown selectQuizFileDropdown;
    [SerializeField] private Button createQuizTakerButton;
    [SerializeField] private Toggle syncToggle;
    [SerializeField] private Toggle billboardToggle;
    [SerializeField] private Image border;

    [SerializeField] private InspectorStringBuilder strings;
    
    [SerializeField] private Color localColor;
    [SerializeField] private Color syncedColor;

    /// <summary>
    /// Selected quiz, possibly null; it is sent in every sync_menu message and in the adoption
    /// data.
    /// </summary>
    private Quiz _quizFile;
    private QuizManager _quizManager;
    private Quiz[] _availableFiles = Array.Empty<Quiz>();
    private TMP_Text _quizSelectText;
    private bool _doSync;
    private bool _doBillboard;
    private bool _hasStartedQuiz;
    /// <summary>
    /// Set only by StreamRead once index 4 holds a bool; StartDownload's wait loop depends on it.
    /// </summary>
    private bool _hasReceivedSync;

    /// <summary>
    /// The adopted quiz UI object; whether it exists is what HasAdopted reports.
    /// </summary>
    private GameObject _quizBox;
    private SelectionBubble _bubble;

    public Action<QuizManager> onGeneratedEvent;

    private enum StringIndex
    {
        CurrentQuiz
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // Listeners added here are removed in OnDisable, so re-enabling the object does not stack
        // duplicate handlers.
        createQuizTakerButton.onClick.AddListener(OnCreateButtonPressed);
        selectQuizFileDropdown.onValueChanged.AddListener(OnSelectDropdownChanged);
        syncToggle.onValueChanged.AddListener(OnSyncToggled);
        billboardToggle.onValueChanged.AddListener(OnBillboardToggled);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        createQuizTakerButton.onClick.RemoveListener(OnCreateButtonPressed);
        selectQuizFileDropdown.onValueChanged.RemoveListener(OnSelectDropdownChanged);
        syncToggle.onValueChanged.RemoveListener(OnSyncToggled);
        billboardToggle.onValueChanged.RemoveListener(OnBillboardToggled);
    }

    protected override void Start()
    {
        base.Start();

        // The bubble may not exist yet, so subscriptions and adoption registration wait for this
        // callback; they are undone in OnBubbleDestroyed or OnDestroy.
        SelectionBubble.OnBubbleReady(gameObject, (bubble) =>
        {
            _bubble = Peer.GetBubble();
            _bubble.GrabbedEvent += OnGrab;
            _bubble.UngrabbedEvent += OnRelease;
            _bubble.AutohandGrabEvent += OnGrab;
            _bubble.AutohandReleaseEvent += OnRelease;
            _bubble.OnPlayerJoined += OnLateJoin;
            SelectionBubble.OnPostBubbleDestroyed += OnBubbleDestroyed;
            ((IAdopter)this).RegisterAdoption();
        });
    }

    private void OnDestroy()
    {
        _bubble.GrabbedEvent -= OnGrab;
        _bubble.UngrabbedEvent -= OnRelease;
        _bubble.AutohandGrabEvent -= OnGrab;
        _bubble.AutohandReleaseEvent -= OnRelease;
        _bubble.OnPlayerJoined -= OnLateJoin;

        // Only the master client calls PhotonNetwork.Destroy on the networked quiz box.
        if (PhotonNetwork.IsMasterClient && _quizBox)
        {
            PhotonNetwork.Destroy(_quizBox);
        }
    }

    /// <summary>
    /// The master sends its menu state to a joining player, but only while no quiz box has been
    /// adopted.
    /// </summary>
    private void OnLateJoin(int incumbentPlayerId)
    {
        if (HasAdopted()) return;
        if (!Peer.IsMaster()) return;
        Peer.Send(incumbentPlayerId, "sync_menu", _quizFile, _doSync, _doBillboard);
    }

    private void OnBubbleDestroyed(SelectionBubble bubble)
    {
        if (bubble != _bubble) return;
        _bubble.GrabbedEvent -= OnGrab;
        _bubble.UngrabbedEvent -= OnRelease;
        _bubble.AutohandGrabEvent -= OnGrab;
        _bubble.AutohandReleaseEvent -= OnRelease;
        _bubble.OnPlayerJoined -= OnLateJoin;
        SelectionBubble.OnPostBubbleDestroyed -= OnBubbleDestroyed;
    }

    /// <summary>
    /// Spawns the quiz UI prefab at zero position and identity rotation; IAdopter.OnAdopt then
    /// receives the array from GetAdoptionData.
    /// </summary>
    private void OnCreateButtonPressed()
    {
        ((IAdopter)this).Adopt("Quiz/QuizUI Spawnable Variant", Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// Every menu change sends the full quiz, sync, billboard triple to others, so receivers
    /// overwrite their whole menu state in SyncMenuMessage.
    /// </summary>
    private void OnSyncToggled(bool newValue)
    {
        _doSync = newValue;
        border.color = _doSync ? syncedColor : localColor;
        Peer.Send(BubbleTarget.OTHERS, "sync_menu", _quizFile, _doSync, _doBillboard);
    }

    private void OnBillboardToggled(bool newValue)
    {
        _doBillboard = newValue;
        Peer.Send(BubbleTarget.OTHERS, "sync_menu", _quizFile, _doSync, _doBillboard);
    }

    private void OnSelectDropdownChanged(int newValue)
    {
        // Rejects out-of-range indices; with an empty list, for example when not logged in, every
        // index is rejected.
        if (newValue < 0 || newValue >= _availableFiles.Length) return;
        _quizFile = _availableFiles[newValue];
        _quizSelectText.text = strings[(int) StringIndex.CurrentQuiz];
        Peer.Send(BubbleTarget.OTHERS, "sync_menu", _quizFile, _doSync, _doBillboard);
    }

    /// <summary>
    /// While the object is held, the controls are locked and an open dropdown is closed; OnRelease
    /// unlocks them.
    /// </summary>
    private void OnGrab(SelectionBubble selectionBubble)
    {
        createQuizTakerButton.interactable = false;
        syncToggle.interactable = false;
        billboardToggle.interactable = false;
        selectQuizFileDropdown.interactable = false;
        selectQuizFileDropdown.Hide();
    }

    private void OnRelease(SelectionBubble selectionBubble)
    {
        createQuizTakerButton.interactable = true;
        syncToggle.interactable = true;
        billboardToggle.interactable = true;
        selectQuizFileDropdown.interactable = true;
    }

    public override void StreamRead(object[] data)
    {
        base.StreamRead(data);

        // [0]: (url)
        // [1]: (mimetype)
        // [2]: bool : sync state
        // [3]: bool : billboard state
        // [4]: bool : started quiz
        if (data == null || data.Length <= 2) return;
        if (data[2] is bool doSync) _doSync = doSync;
        if (data[3] is bool doBillboard) _doBillboard = doBillboard;
        // If index 4 is not a bool, the early return leaves _hasReceivedSync false and
        // StartDownload keeps waiting.
        if (data[4] is bool hasStartedQuiz) _hasStartedQuiz = hasStartedQuiz;
        else return;

        _hasReceivedSync = true;
    }

    public override object[] StreamWrite()
    {
        // Layout matches StreamRead: URL and MIME type passed through ApplyXor(90) at 0 and 1,
        // then sync, billboard and started flags at 2 to 4.
        return new object[] {URL.ApplyXor(90), MimeType.ApplyXor(90), _doSync, _doBillboard, _hasStartedQuiz};
    }

    public override void RegisterMessages()
    {
        base.RegisterMessages();
        // The delegate's parameter order must match the argument order of every Peer.Send for
        // "sync_menu".
        Peer.RegisterMessage("sync_menu", (Action<Quiz, bool, bool>) SyncMenuMessage);
    }

    private void SyncMenuMessage(Quiz quiz, bool sync, bool billboard)
    {
        // Sometimes this happens after the object is destroyed, probably due to lag
        if (!gameObject) return;

        // When late joining while the spawnable is grabbed, the master's quiz file object will be null until drop
        if (quiz) _quizFile = quiz;
        
        // _quizSelectText stays null until StartDownload takes the dropdown caption, so messages
        // arriving earlier skip the label.
        if (_quizSelectText)
        {
            _quizSelectText.text = strings[(int)StringIndex.CurrentQuiz];
            var currentQuizName = strings[(int)StringIndex.CurrentQuiz];
            _quizSelectText.text = currentQuizName;
        }

        // The master and the instance creator see the admin controls; everyone else sees the
        // non-admin panel.
        if (Peer.IsMaster() || Peer.IsInstanceCreator())
        {
            adminUi.SetActive(true);
            nonAdminUi.SetActive(false);
        }
        else
        {
            adminUi.SetActive(false);
            nonAdminUi.SetActive(true);
        }

        _doSync = sync;
        border.color = _doSync ? syncedColor : localColor;
        // SetIsOnWithoutNotify keeps the toggles from firing OnSyncToggled or OnBillboardToggled,
        // which would send the message straight back out.
        syncToggle.SetIsOnWithoutNotify(sync);
        _doBillboard = billboard;
        billboardToggle.SetIsOnWithoutNotify(billboard);
    }

    public bool HasAdopted()
    {
        // Uses Unity's object-to-bool conversion, so this is false both before adoption and after
        // the box is destroyed.
        return _quizBox;
    }

    public GameObject GetAdoptee()
    {
        return _quizBox;
    }

    public object[] GetAdoptionData()
    {
        // Order must match IAdopter.OnAdopt: [0] sync, [1] billboard, [2] quiz.
        return new object[] {_doSync, _doBillboard, _quizFile};
    }

    void IAdopter.OnAdopt(GameObject adoptee, object[] data)
    {
        _quizBox = adoptee;
        _doSync = (bool)data[0];
        _doBillboard = (bool)data[1];
        _quizFile = data[2] as Quiz;
        _quizManager = _quizBox.GetComponent<QuizManager>();
        _quizManager.sync = _doSync;
        _quizManager.currentQuiz = _quizFile;
        _quizBox.GetComponent<QuizUI>().defferInit = false;
        border.color = _doSync ? syncedColor : localColor;
        // Turns the quiz box 180 degrees around Y relative to its parent.
        _quizBox.transform.localRotation = Quaternion.Euler(0, 180, 0);
        adminUi.SetActive(false);
        nonAdminUi.SetActive(false);
        titleText.SetActive(false);
        background.SetActive(false);
        border.gameObject.SetActive(false);

        // With billboard off, LookAtLocalPlayer is disabled, so the box keeps its spawned
        // rotation.
        if (!_doBillboard) _quizBox.GetComponent<LookAtLocalPlayer>().enabled = false;

        onGeneratedEvent?.Invoke(_quizManager);

        // Written to stream index 4, so other peers and later StreamRead calls know a quiz was
        // started.
        _hasStartedQuiz = true;
    }

    protected override async Task StartDownload(string fileURL, string mimeType)
    {
        await base.StartDownload(fileURL, mimeType);

        // The quiz list is fetched only for a logged-in account; otherwise the dropdown is left
        // empty.
        if (VALVIVELAccount.Instance && VALVIVELAccount.Instance.IsLoggedIn)
        {
            _availableFiles = await Quiz.GetQuizzesFromNexus();
        }
        else
        {
            _availableFiles = Array.Empty<Quiz>();
        }

        // The "current_quiz" key, read through StringIndex.CurrentQuiz, resolves to the selected
        // quiz's name or "None".
        strings.AddKey("current_quiz", _ => _quizFile ? _quizFile.name : "None");
        selectQuizFileDropdown.ClearOptions();
        selectQuizFileDropdown.AddOptions(_availableFiles.ToList().ConvertAll(quizAsset => quizAsset.name));
        _quizSelectText = selectQuizFileDropdown.captionText;
        // Detaching the caption stops the dropdown from writing to the label, which is then set
        // only from the strings entry.
        selectQuizFileDropdown.captionText = null;

        // With no URL there is no file to load, so the label shows "None" and nothing is
        // downloaded.
        if (string.IsNullOrEmpty(fileURL))
        {
            _quizFile = null;
            _quizSelectText.text = strings[(int)StringIndex.CurrentQuiz];
            return;
        }

        // Only the instance creator downloads and announces the quiz; other peers get it through
        // sync_menu.
        if (Peer.IsInstanceCreator())
        {
            Debug.Log($"Downloading quiz file from {fileURL}");
            using var www = UnityWebRequest.Get(fileURL);

            var asyncOperation = www.SendWebRequest();

            while (!asyncOperation.isDone)
            {
                await Awaitable.NextFrameAsync();
            }

            if (www.result == UnityWebRequest.Result.Success)
            {
                var deserializedObject = Quiz.Deserialize(www.downloadHandler.data);
                _quizFile = deserializedObject as Quiz;
                // Subscribes once per successful download; QuizCompleteEvent unsubscribes after
                // its own manager completes.
                QuizManager.QuizCompleteEvent += QuizCompleteEvent;
                Debug.Log($"Successfully downloaded quiz from {fileURL}");
                _quizSelectText.text = strings[(int)StringIndex.CurrentQuiz];
                Peer.Send(BubbleTarget.OTHERS, "sync_menu", _quizFile, _doSync, _doBillboard);
            }
            else
            {
                Debug.LogError($"Error loading quiz: {www.error}");
                // On failure a backup prefab is spawned as a child.
                Instantiate(CreatorRoomObjectSpawner.Instance.backupPrefab, transform);
            }

            // Sent whatever the download result, so the menu state is shared even when loading
            // failed.
            Peer.Send("sync_menu", _quizFile, _doSync, _doBillboard);
            // Waits frame by frame for stream data, stopping early if play mode ends or the object
            // is destroyed.
            while (!_hasReceivedSync && Application.isPlaying && gameObject)
            {
                await Awaitable.NextFrameAsync();
            }
            // Recreates the quiz box when the stream reported an already started quiz.
            if (_hasStartedQuiz) OnCreateButtonPressed();
        }
    }

    private void QuizCompleteEvent(QuizManager manager)
    {
        // The event is static and fires for every manager, so completions of other quizzes are
        // ignored.
        if (manager != _quizManager) return;
        QuizManager.QuizCompleteEvent -= QuizCompleteEvent;
        // Unsubscribing happens before the URL check, so a completion with no URL still detaches
        // the handler.
        if (string.IsNullOrEmpty(URL)) return;
        NexusAssignmentManager.MarkUserFileComplete(URL);
    }
}
