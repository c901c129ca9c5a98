/*
 * Keeps each client's video in step with the Photon master client through named telegrams on the
 * photon view. The master sends video changes, pause changes, room moves and closes to all. It
 * also pushes its current time to others at a video's first frame or when the time jumps by over a
 * second. A joining non-master asks the master for the current state; received states are cached,
 * and Update plays the cached video once its id is in the video database. LazyRegister binds the
 * handlers that receive these telegrams.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;
using VXR_Logger;

public class NetworkSyncVTT : MonoBehaviourPunCallbacks, ILazyTelegram
{
    /// <summary>
    /// Set by the first instance to wake; later instances leave it pointing at the first.
    /// </summary>
    public static NetworkSyncVTT instance;

    [SerializeField] private VideoDatabaseManagerVTT videoDatabaseManagerVTT;

    [SerializeField] private VideoManagerVTT videoManagerVTT;

    /// <summary>
    /// What the master announced or this client last applied; incoming informed states equal to it
    /// are dropped.
    /// </summary>
    private string _curentState = "None";
    private int _currentBrowserCode;
    private bool _currentIs2D;

    /// <summary>
    /// Pending state from the master; ManagePlayback applies it once and then sets _stateInformed,
    /// so "None" or an applied state leaves playback alone.
    /// </summary>
    private string _cachedState = "None";
    private int _cachedBrowserCode;
    private bool _cachedIs2D;
    private bool _stateInformed = false;

    public UnityEvent OnSetPlayback = new UnityEvent();
    public UnityEvent OnRemotePause = new UnityEvent();
    public UnityEvent OnRemotePlay = new UnityEvent();
    public UnityEvent OnGotoRoom = new UnityEvent();

    private void Awake()
    {
        instance = instance != null ? instance : this;
#pragma warning disable CS0618
        StartCoroutine(RequestWhenReady());
#pragma warning restore CS0618
    }

    /// <summary>
    /// Set when a join-time state arrives so that, at the next first frame, a non-master pulls the
    /// master's time; cleared by RequestScrubPosition.
    /// </summary>
    private bool needsUpdateWhenLoaded = false;

    /// <summary>
    /// Playback time seen on the master in the last playing frame, used to detect seeks.
    /// </summary>
    private double prevTime;

    private void Update()
    {
        ManagePlayback();

        if (!PhotonNetwork.IsMasterClient) return;

        if (!videoManagerVTT.videoPlayer.Control.IsPlaying()) return;

        var currentTime = videoManagerVTT.videoPlayer.Control.GetCurrentTime();

        // Normal playback advances by one frame's time, far under a second, so a larger gap means
        // a seek, e.g. 10 s to 40 s gives 30 > 1. Because prevTime only updates while playing, a
        // seek made while paused is sent on the first playing frame.
        if (Mathf.Abs((float)(currentTime - prevTime)) > 1f)
        {
            UpdateNetworkScrubPosition();
        }

        prevTime = currentTime;
    }

    IEnumerator RequestWhenReady()
    {
        DebugLogAdditionalInfo.AddAdditionalInfo("RequestWhenReady started. Waiting for InRoom", "GlobalTraveler");

        // Waits for room membership because telegrams need a room and a known master.
        yield return new WaitUntil(() => PhotonNetwork.InRoom);

        if (!PhotonNetwork.IsMasterClient && photonView != null)
        {
            DebugLogAdditionalInfo.AddAdditionalInfo("InRoom! Requesting playback state from Master",
                "GlobalTraveler");
            // The master answers in PlaybackStateRequestRPC with an inform_playback_state telegram
            // to just this player.
            photonView.SendTelegram("request_playback_state", RpcTarget.MasterClient, PhotonNetwork.LocalPlayer);
        }
        else
        {
            DebugLogAdditionalInfo.AddAdditionalInfo("InRoom! NOT requesting playback state", "GlobalTraveler");
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();

        videoManagerVTT.videoPlayer.Events.AddListener((player, type, error) =>
        {
            // Time sync waits for the first frame: the master pushes its time to all others, while
            // a non-master pulls it only if HandlePlaybackStateRPC flagged it.
            if (type == RenderHeads.Media.AVProVideo.MediaPlayerEvent.EventType.FirstFrameReady)
            {
                DebugLogAdditionalInfo.AddAdditionalInfo("Video FirstFrameReady triggered", "GlobalTraveler");
                // Actions to perform when the video is ready to play
                if (PhotonNetwork.IsMasterClient)
                {
                    UpdateNetworkScrubPosition();
                }
                else if (needsUpdateWhenLoaded)
                {
                    RequestScrubPosition();
                }
            }
        });

        // Local play/pause buttons and video start/close events are forwarded to the network; each
        // sender returns unless this client is master, so only the master's actions spread.
        VideoControllerVTT.playButtonPressed += SendSetPausedRPCFalse;
        VideoControllerVTT.pauseButtonPressed += SendSetPausedRPCTrue;

        VideoManagerVTT.playVideoEvent += UpdateNetworkPlaybackState;
        VideoManagerVTT.closeVideoEvent += SendCloseVideoRPC;

    }

    public override void OnDisable()
    {
        base.OnDisable();

        // Mirrors the subscriptions in OnEnable; these are static events, so without this a
        // disabled instance would keep receiving them.
        VideoControllerVTT.playButtonPressed -= SendSetPausedRPCFalse;
        VideoControllerVTT.pauseButtonPressed -= SendSetPausedRPCTrue;

        VideoManagerVTT.playVideoEvent -= UpdateNetworkPlaybackState;
        VideoManagerVTT.closeVideoEvent -= SendCloseVideoRPC;
    }

    #region Playback

    void ManagePlayback()
    {
        // The master drives its own player, so only non-masters apply cached states.
        if (PhotonNetwork.IsMasterClient) return;

        if (_cachedState == "None" || _stateInformed) return;

        // Until the announced id is in the loaded database, the state stays pending and this check
        // repeats every frame.
        if (!videoDatabaseManagerVTT.fullVideoDatabase.videos.Any(v => v.id == _cachedState))
            return;

        videoManagerVTT.PlayVideo(_cachedState, _cachedIs2D, _cachedBrowserCode, false);
        _curentState = _cachedState;
        _currentBrowserCode = _cachedBrowserCode;
        _currentIs2D = _cachedIs2D;
        // Marks the cached state applied so the video starts only once.
        _stateInformed = true;
    }

    #endregion
    
    #region Telegram Protocol

    /// <summary>
    /// Binds each telegram name to its handler on this photon view; the names must match those
    /// passed to SendTelegram. Handlers with parameters are given explicit delegate types so the
    /// registration receives a concrete delegate.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register("request_playback_state", photonView, PlaybackStateRequestRPC);
        Telegram.Register("inform_playback_state", photonView, new System.Action<string, int, bool>(HandlePlaybackStateRPC));
        Telegram.Register("set_playback_state", photonView, new System.Action<string, int, bool>(SetPlaybackStateRPC));

        Telegram.Register("request_scrub_position", photonView, ScrubPositionRequestRPC);
        Telegram.Register("set_scrub_position", photonView, (System.Action<double>)SetScrubPositionRPC);

        Telegram.Register("set_paused", photonView, SetPausedRPC);
        Telegram.Register("go_to_room", photonView, GoToRoomRPC);

        Telegram.Register("close_video", photonView, CloseVideoRPC);
    }

    #endregion

    #region Playback Sync

    public void UpdateNetworkPlaybackState(string id, int browserCode, bool is2D)
    {
        if (!PhotonNetwork.IsMasterClient) return;

        _curentState = id;
        _currentBrowserCode = browserCode;
        _currentIs2D = is2D;
        // Sent to All, including the master; SetPlaybackStateRPC raises OnSetPlayback everywhere,
        // but only non-masters cache the state.
        photonView.SendTelegram("set_playback_state", RpcTarget.All, _curentState, _currentBrowserCode, _currentIs2D);

        DebugLogAdditionalInfo.AddAdditionalInfo("Master set playback state to All", "GlobalTraveler");
    }

    private void PlaybackStateRequestRPC(Photon.Realtime.Player requester)
    {
        if (!PhotonNetwork.IsMasterClient) return;

        // Answers only the requester with the master's current state, which stays "None" until the
        // master plays a video.
        photonView.SendTelegram("inform_playback_state", requester, _curentState, _currentBrowserCode, _currentIs2D);

        DebugLogAdditionalInfo.AddAdditionalInfo(
            $"Master informed playback state to player:{requester.ActorNumber}", "GlobalTraveler");
    }

    private void HandlePlaybackStateRPC(string state, int browserCode, bool is2D)
    {
        // Repeats of the current state are dropped, including "None" from a master that has played
        // nothing.
        if (_curentState == state)
            return;

        DebugLogAdditionalInfo.AddAdditionalInfo("Received new state: " + state, "GlobalTraveler");
        _cachedState = state;
        _cachedBrowserCode = browserCode;
        _cachedIs2D = is2D;
        _stateInformed = false;
        // Only this join-time path sets the flag; states from set_playback_state do not request
        // the time.
        needsUpdateWhenLoaded = true;
    }

    /// <summary>
    /// Runs on every client for set_playback_state. Unlike HandlePlaybackStateRPC it does not
    /// compare with the current state, so re-announcing the same id plays it again.
    /// </summary>
    private void SetPlaybackStateRPC(string state, int browserCode, bool is2D)
    {
        OnSetPlayback.Invoke();

        if (PhotonNetwork.IsMasterClient) return;

        DebugLogAdditionalInfo.AddAdditionalInfo("Set playback with new state: " + state, "GlobalTraveler");
        _cachedState = state;
        _cachedBrowserCode = browserCode;
        _cachedIs2D = is2D;
        _stateInformed = false;
    }

    public void RequestScrubPosition()
    {
        if (PhotonNetwork.IsMasterClient) return;

        photonView.SendTelegram("request_scrub_position", RpcTarget.MasterClient, PhotonNetwork.LocalPlayer);
        // Cleared so the request is sent once per informed state.
        needsUpdateWhenLoaded = false;
    }

    public void UpdateNetworkScrubPosition()
    {
        if (!PhotonNetwork.IsMasterClient) return;

        // Sent to Others because the master's own player is already at this time.
        photonView.SendTelegram("set_scrub_position", RpcTarget.Others, videoManagerVTT.videoPlayer.Control.GetCurrentTime());
    }

    private void ScrubPositionRequestRPC(Photon.Realtime.Player requester)
    {
        if (!PhotonNetwork.IsMasterClient) return;

        photonView.SendTelegram("set_scrub_position", requester, videoManagerVTT.videoPlayer.Control.GetCurrentTime());
    }

    private void SetScrubPositionRPC(double scrub)
    {
        // Every receiver seeks with no master check, since the master is never targeted: only
        // Others or a single requester.
        videoManagerVTT.videoPlayer.Control.SeekFast(scrub);
    }

    public void SendSetPausedRPCTrue()
    {
        SendSetPausedRPC(true);
    }

    public void SendSetPausedRPCFalse()
    {
        SendSetPausedRPC(false);
    }

    public void SendSetPausedRPC(bool isPaused)
    {
        if (!PhotonNetwork.IsMasterClient) return;

        // Sent to All; the master drops its own copy in SetPausedRPC.
        photonView.SendTelegram("set_paused", RpcTarget.All, isPaused);

        DebugLogAdditionalInfo.AddAdditionalInfo($"Master set pause to {isPaused}", "GlobalTraveler");
    }

    private void SetPausedRPC(bool paused)
    {
        // Clients react only through OnRemotePause and OnRemotePlay listeners; nothing here
        // touches the player directly.
        if (PhotonNetwork.IsMasterClient) return;

        DebugLogAdditionalInfo.AddAdditionalInfo($"Set pause to {paused}", "GlobalTraveler");

        if (paused)
        {
            OnRemotePause.Invoke();
        }
        else
        {
            OnRemotePlay.Invoke();
        }
    }

    public void SendToRoom()
    {
        if (!PhotonNetwork.IsMasterClient) return;

        photonView.SendTelegram("go_to_room", RpcTarget.All);
    }

    /// <summary>
    /// Same pattern as close_video: the master sends to All and skips its own copy, so only clients
    /// raise OnGotoRoom.
    /// </summary>
    private void GoToRoomRPC()
    {
        if (PhotonNetwork.IsMasterClient) return;

        OnGotoRoom.Invoke();
    }

    public void SendCloseVideoRPC()
    {
        if (!PhotonNetwork.IsMasterClient) return;

        photonView.SendTelegram("close_video", RpcTarget.All);
    }
    
    private void CloseVideoRPC()
    {
        if (PhotonNetwork.IsMasterClient) return;

        videoManagerVTT.CloseVideo();
    }

    #endregion
}
