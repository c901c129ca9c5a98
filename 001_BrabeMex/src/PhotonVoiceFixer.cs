/*
 * Keeps a Photon Voice client following the PUN room: after PUN joins a room it joins a hidden
 * voice room named after it, and if voice drops while PUN is still in the room it reconnects with
 * exponential backoff. On each scene load it detects whether a PunVoiceClient exists, routes voice
 * logs, and removes Recorder objects outside this object's parent unless they carry a
 * PhotonVoiceView. On device models listed in sharedMicDeviceModelSubstrings, recorders under the
 * same parent are switched to read from the shared Unity microphone capture. The StateChanged
 * subscription is attempted from Awake, Start, scene load and master connection because
 * PunVoiceClient.Instance may not exist yet, and a flag keeps it to a single subscription.
 */
using UnityEngine;
using Photon.Voice;
using Photon.Voice.Unity;
using Photon.Voice.PUN;
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System;
using UnityEngine.SceneManagement;

public class PhotonVoiceFixer : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// The first instance to wake wins; any later one destroys its whole GameObject in Awake.
    /// </summary>
    static PhotonVoiceFixer instance;

    /// <summary>
    /// Set once the first PunVoiceClient is found in a loaded scene and never cleared; it backs
    /// InUse and ensures VoiceLog is subscribed only once.
    /// </summary>
    bool hasPVoice = false;

    [Header("RenvaZo shared Unity mic")]
    [Tooltip("SystemInfo.deviceModel substrings that enable the shared Unity mic bridge.")]
    [SerializeField] string[] sharedMicDeviceModelSubstrings = { "Obnevo CVR" };
    /// <summary>
    /// Used only if EnsureExists creates the capture; an existing capture instance keeps its own
    /// rate and buffer length.
    /// </summary>
    [SerializeField] int sharedMicSampleRate = 24000;
    [SerializeField] int sharedMicBufferSeconds = 30;

    bool useSharedUnityMic;
    SharedUnityMicrophoneCapture sharedCapture;

    /// <summary>
    /// Backoff delay is min(2 * 2^attempt, 15) seconds, so attempts 0, 1, 2, 3 wait 2, 4, 8 and 15
    /// seconds (16 capped).
    /// </summary>
    const float VoiceRetryDelayMin = 2f;
    const float VoiceRetryDelayMax = 15f;
    /// <summary>
    /// Unscaled seconds allowed for the voice client to reach Joined after a successful
    /// ConnectUsingSettings.
    /// </summary>
    const float VoiceJoinTimeout = 12f;

    bool voiceStateHooked;
    /// <summary>
    /// Set on leaving the PUN room and cleared on joining, so a pending retry stops once the player
    /// has left.
    /// </summary>
    bool suppressVoiceRetry;
    int voiceRetryAttempt;
    /// <summary>
    /// Non-null while a retry coroutine runs; ScheduleVoiceRetry refuses to start a second, so
    /// every exit path of RetryVoiceRoutine clears it first.
    /// </summary>
    Coroutine voiceRetryRoutine;

    public static bool InUse => instance != null && instance.hasPVoice;
    public static bool UsesSharedUnityMic => instance != null && instance.useSharedUnityMic;

    void Awake()
    {
        if (!instance)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // A null device model is treated as empty, which never matches a substring.
        var deviceModel = SystemInfo.deviceModel ?? string.Empty;
        useSharedUnityMic = MatchesSharedMicDeviceModel(deviceModel);

        if (useSharedUnityMic)
        {
            Debug.LogWarning($"[PhotonVoiceFixer] Shared Unity mic bridge enabled for device model: {deviceModel}");
            sharedCapture = SharedUnityMicrophoneCapture.EnsureExists(
                gameObject,
                sharedMicSampleRate,
                sharedMicBufferSeconds);
            // May fail before mic permission is granted; it is tried again on permission, in
            // ConfigureRecorderForSharedMic and in OnJoinedRoom.
            sharedCapture.EnsureStarted();
        }

        SceneManager.sceneLoaded += OnSceneLoaded;
        // Runs the scene handler once for the already active scene so its recorders are handled
        // right away.
        OnSceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
        EnsureVoiceStateHook();
    }

    void Start()
    {
        EnsureVoiceStateHook();
    }

    void OnDestroy()
    {
        if (instance != this)
            return;

        SceneManager.sceneLoaded -= OnSceneLoaded;
        UnhookVoiceState();
        instance = null;
    }

    /// <summary>
    /// Called for every loaded scene, so recorders brought in by later scenes are configured or
    /// removed too.
    /// </summary>
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (!hasPVoice)
        {
            var tempInstance = FindObjectsByType<PunVoiceClient>(FindObjectsSortMode.None);
            if (tempInstance != null && tempInstance.Length >= 1)
            {
                hasPVoice = true;
                VoiceComponentImpl.LogAction += VoiceLog;
                EnsureVoiceStateHook();
            }
        }

        var rec = FindObjectsByType<Recorder>(FindObjectsSortMode.None);
        if (rec == null || rec.Length < 1)
            return;

        foreach (var r in rec)
        {
            // A recorder sharing this object's parent counts as primary; if transform.parent is
            // null, any root-level Recorder matches.
            if (useSharedUnityMic && r.transform.parent == transform.parent)
            {
                ConfigureRecorderForSharedMic(r);
            }

            if (r.transform.parent != transform.parent && !r.GetComponent<PhotonVoiceView>())
            {
                // Removes the recorder's whole GameObject, not just the component.
                Destroy(r.gameObject);
            }
        }
    }

    void ConfigureRecorderForSharedMic(Recorder rec)
    {
        if (sharedCapture == null)
        {
            sharedCapture = SharedUnityMicrophoneCapture.Instance;
        }

        if (sharedCapture == null)
        {
            Debug.LogError("[PhotonVoiceFixer] SharedUnityMicrophoneCapture missing; cannot configure recorder.");
            return;
        }

        // The recorder is set up even if the mic has not started; the reader built later checks
        // IsActive and reports an error if it still isn't running.
        if (!sharedCapture.EnsureStarted())
        {
            Debug.LogWarning("[PhotonVoiceFixer] Shared mic not started yet (mic permission?). Recorder will retry on join.");
        }

        // The factory reads the sharedCapture field each time Photon creates an input, so a
        // capture assigned later is picked up.
        rec.InputFactory = () => new SharedMicAudioReader(sharedCapture, rec.Logger);
        rec.SourceType = Recorder.InputSourceType.Factory;
        Debug.LogWarning("[PhotonVoiceFixer] Primary recorder set to shared Unity mic (Factory input).");
    }

    bool MatchesSharedMicDeviceModel(string deviceModel)
    {
        if (string.IsNullOrEmpty(deviceModel) || sharedMicDeviceModelSubstrings == null)
            return false;

        foreach (var substring in sharedMicDeviceModelSubstrings)
        {
            if (string.IsNullOrEmpty(substring))
                continue;

            // Case-insensitive substring match, so "obnevo cvr pro" matches "Obnevo CVR".
            if (deviceModel.IndexOf(substring, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
        }

        return false;
    }

    void VoiceLog(string msg)
    {
        DebugLogAdditionalInfo.AddAdditionalInfo(msg, "PhotonVoice", false);
    }

    /// <summary>
    /// When PUN reaches the master server, an idle voice client is connected too; a connection
    /// already in progress is left alone.
    /// </summary>
    public override void OnConnectedToMaster()
    {
        base.OnConnectedToMaster();
        EnsureVoiceStateHook();

        var voice = PunVoiceClient.Instance;
        if (voice == null || voice.Client == null)
            return;

        if (voice.Client.State == ClientState.PeerCreated || voice.Client.State == ClientState.Disconnected)
        {
            voice.Client.ConnectUsingSettings(voice.Settings);
        }
    }

    /// <summary>
    /// Tries to join the voice room immediately, which only acts if voice is already on the master
    /// server or in a lobby; if voice is idle, a retry starts with attempt reset to 0, so the first
    /// wait is 2 s.
    /// </summary>
    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        suppressVoiceRetry = false;

        if (!PunVoiceClient.Instance)
        {
            Debug.LogError("no voice instance");
            return;
        }

        if (useSharedUnityMic)
        {
            sharedCapture?.EnsureStarted();
        }

        EnsureVoiceStateHook();
        var voice = PunVoiceClient.Instance;
        JoinVoiceRoom(voice);

        var state = voice.Client.State;
        if (state == ClientState.Disconnected || state == ClientState.PeerCreated)
        {
            voiceRetryAttempt = 0;
            ScheduleVoiceRetry();
        }
    }

    /// <summary>
    /// Stops any retry first so leaving the voice room is not treated as a drop to recover from.
    /// </summary>
    public override void OnLeftRoom()
    {
        base.OnLeftRoom();
        suppressVoiceRetry = true;
        voiceRetryAttempt = 0;
        CancelVoiceRetry();

        if (!PunVoiceClient.Instance)
        {
            Debug.LogError("no voice instance");
            return;
        }

        if (PunVoiceClient.Instance.Client.InRoom)
            PunVoiceClient.Instance.Client.OpLeaveRoom(false, false);
    }

    /// <summary>
    /// Does nothing if already subscribed or if no voice client exists yet; callers invoke it
    /// repeatedly until it succeeds.
    /// </summary>
    void EnsureVoiceStateHook()
    {
        if (voiceStateHooked)
            return;

        var voice = PunVoiceClient.Instance;
        if (voice == null || voice.Client == null)
            return;

        voice.Client.StateChanged += OnVoiceClientStateChanged;
        voiceStateHooked = true;
    }

    /// <summary>
    /// The flag is cleared even when the voice client is gone and the handler cannot be removed.
    /// </summary>
    void UnhookVoiceState()
    {
        if (!voiceStateHooked)
            return;

        var voice = PunVoiceClient.Instance;
        if (voice != null && voice.Client != null)
        {
            voice.Client.StateChanged -= OnVoiceClientStateChanged;
        }

        voiceStateHooked = false;
        CancelVoiceRetry();
    }

    /// <summary>
    /// Joined resets the backoff and cancels a pending retry; Disconnected schedules one; every
    /// other state is ignored.
    /// </summary>
    void OnVoiceClientStateChanged(ClientState fromState, ClientState toState)
    {
        if (toState == ClientState.Joined)
        {
            voiceRetryAttempt = 0;
            CancelVoiceRetry();
            return;
        }

        if (toState != ClientState.Disconnected)
            return;

        ScheduleVoiceRetry();
    }

    /// <summary>
    /// Retries make sense only while PUN is online, in a room, and the player has not left it.
    /// </summary>
    bool ShouldStopVoiceRetry()
    {
        return suppressVoiceRetry || !PhotonNetwork.InRoom || PhotonNetwork.OfflineMode;
    }

    void ScheduleVoiceRetry()
    {
        if (voiceRetryRoutine != null || ShouldStopVoiceRetry())
            return;

        voiceRetryRoutine = StartCoroutine(RetryVoiceRoutine());
    }

    void CancelVoiceRetry()
    {
        if (voiceRetryRoutine == null)
            return;

        StopCoroutine(voiceRetryRoutine);
        voiceRetryRoutine = null;
    }

    /// <summary>
    /// Waits the backoff delay, reconnects the voice client, joins the voice room and waits up to
    /// VoiceJoinTimeout for Joined, rescheduling itself with a larger delay when a step fails.
    /// </summary>
    IEnumerator RetryVoiceRoutine()
    {
        var delay = Mathf.Min(VoiceRetryDelayMin * Mathf.Pow(2f, voiceRetryAttempt), VoiceRetryDelayMax);
        voiceRetryAttempt++;
        Debug.LogWarning($"[PhotonVoiceFixer] Voice disconnected while still in a room. Retrying in {delay:0.#}s (attempt {voiceRetryAttempt}).");

        // Each step counts unscaled time capped at 0.1 s, so a long frame hitch advances the wait
        // by at most 0.1 s; the stop condition is checked every frame.
        for (var waited = 0f; waited < delay; waited += Mathf.Min(Time.unscaledDeltaTime, 0.1f))
        {
            if (ShouldStopVoiceRetry())
            {
                voiceRetryRoutine = null;
                yield break;
            }

            yield return null;
        }

        if (ShouldStopVoiceRetry())
        {
            voiceRetryRoutine = null;
            yield break;
        }

        var voice = PunVoiceClient.Instance;
        if (voice == null || voice.Client == null)
        {
            voiceRetryRoutine = null;
            yield break;
        }

        var state = voice.Client.State;
        // The client recovered by itself during the wait, so the backoff is reset.
        if (state == ClientState.Joined || voice.Client.InRoom)
        {
            voiceRetryAttempt = 0;
            voiceRetryRoutine = null;
            yield break;
        }

        // A client that is connecting or in another transitional state is left to finish; a later
        // Disconnected event schedules a new retry.
        if (state != ClientState.Disconnected && state != ClientState.PeerCreated)
        {
            voiceRetryRoutine = null;
            yield break;
        }

        // If the connect call is rejected, a retry with the already increased attempt count is
        // scheduled, e.g. 4 s after a 2 s wait.
        if (!voice.Client.ConnectUsingSettings(voice.Settings))
        {
            voiceRetryRoutine = null;
            ScheduleVoiceRetry();
            yield break;
        }

        var joinRequested = false;
        var elapsed = 0f;
        while (elapsed < VoiceJoinTimeout)
        {
            if (ShouldStopVoiceRetry())
            {
                voiceRetryRoutine = null;
                yield break;
            }

            state = voice.Client.State;
            if (state == ClientState.Joined)
            {
                voiceRetryAttempt = 0;
                voiceRetryRoutine = null;
                yield break;
            }

            if (state == ClientState.Disconnected)
            {
                voiceRetryRoutine = null;
                ScheduleVoiceRetry();
                yield break;
            }

            // Waits one frame after reaching the master server and rechecks before joining;
            // joinRequested keeps the join request to one per attempt.
            if (!joinRequested && state == ClientState.ConnectedToMasterServer && !voice.Client.InRoom)
            {
                // Let the master server connection settle before joining the voice room.
                yield return null;
                elapsed += Time.unscaledDeltaTime;

                if (voice.Client.State == ClientState.ConnectedToMasterServer && !voice.Client.InRoom)
                {
                    JoinVoiceRoom(voice);
                    joinRequested = true;
                }

                continue;
            }

            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }

        // The join timed out or the loop ended; the field is cleared so that a new retry can be
        // scheduled.
        voiceRetryRoutine = null;

        if (voice.Client.InRoom || voice.Client.State == ClientState.Joined || ShouldStopVoiceRetry())
            yield break;

        // A client still connected but not joined is disconnected, and that Disconnected event
        // schedules the next retry through OnVoiceClientStateChanged; otherwise the retry is
        // scheduled directly.
        if (voice.Client.IsConnected)
        {
            voice.Client.Disconnect();
        }
        else
        {
            ScheduleVoiceRetry();
        }

        yield break;
    }

    /// <summary>
    /// Joins only from the master server or lobby state and only while PUN has a current room.
    /// </summary>
    void JoinVoiceRoom(PunVoiceClient voice)
    {
        if (voice == null || voice.Client == null || PhotonNetwork.CurrentRoom == null)
            return;

        if (voice.Client.InRoom)
            return;

        var state = voice.Client.State;
        if (state != ClientState.ConnectedToMasterServer && state != ClientState.JoinedLobby)
            return;

        // Room "Lobby" maps to voice room "Lobby_voice_"; the room is hidden and keeps a departed
        // player for 2000 ms.
        var roomName = PhotonNetwork.CurrentRoom.Name + "_voice_";
        var enterRoomParams = new EnterRoomParams
        {
            RoomOptions = new RoomOptions { IsVisible = false, PlayerTtl = 2000 },
            RoomName = roomName
        };

        voice.Client.OpJoinOrCreateRoom(enterRoomParams);
    }
}
