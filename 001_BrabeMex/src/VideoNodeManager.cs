/*
 * Plays a video node whose playback is controlled by the master client and mirrored to the other
 * players through Photon. Button presses send telegrams to all clients, each carrying the sender's
 * current time, so every client applies the same play, pause, skip or seek. OnPhotonSerializeView
 * streams time, play state and mute state continuously. Joining players also get a single
 * late_join message with the same values. A pending seek is held in `_newTime` until the player
 * reaches it, and LateUpdate clears it then. Each frame, Update sets the play button icon, marks
 * playback as stalled, and grows or shrinks a subtitle drawer below the video.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UMA.Controls;
using UnityEngine;
using UnityEngine.UI;
using VXRL.Subtitles;
using VXRLSubtitleManager = SELSABEX.Subtitles.SELSABEXSubtitleManager;
using SubtitleTranslationMap = SELSABEX.Subtitles.SubtitleTranslationMap;
using Photon.Pun;
using Paroxe.PdfRenderer;
using UnityEngine.Networking;
using UnityEngine.Video;
using Random = UnityEngine.Random;
using SimpleJSON;
using TelegramSystem;
using Object = UnityEngine.Object;
using NaughtyAttributes;
using BrabeMex.Startup;

public class VideoNodeManager : VXRLCallbacksPun, IPunObservable, ILazyTelegram
{
    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private RawImage      videoScreen;
    [SerializeField] private AudioSource   audioSource;

    [SerializeField] private TextMeshProUGUI timeTextLeft, timeTextRight, title;
    [SerializeField] private GameObject      bufferAnim;
    [SerializeField] private Button          playButton, leftButton, rightButton;

    [SerializeField] private Image  playButtonImage, muteButtonImage;
    [SerializeField] private Sprite playSprite,      pauseSprite, replaySprite, unmuteSprite, muteSprite;

    [SerializeField] private Slider timeSlider, volumeSlider;
    [SerializeField] private RectTransform videoMaskRect, canvasRect;
    [SerializeField] private VXRLSubtitleManager subtitleManager;
    
    /// <summary>
    /// Target of a seek that is still in progress. A negative sign means playback was running and
    /// must resume once the player reaches the absolute value. While it is set, the drawer size and
    /// the time slider stop updating.
    /// </summary>
    private double? _newTime = null;
    /// <summary>
    /// Time seen at the last stall check. Playback counts as stalled when this has not changed
    /// between checks.
    /// </summary>
    private double _lastTimePlayed = 0f;

    /// <summary>
    /// True while a missing subtitle map has already been logged, so the message appears once for
    /// each stretch without a map.
    /// </summary>
    private bool _loggedMissingSubtitleMap;
    /// <summary>
    /// Drawer openness from 0 to 1 before easing is applied.
    /// </summary>
    private float _subtitleExpansion;

    private void Start()
    {
        UpdateSubtitleDrawer();
        SetBufferAnim(true);
        StartDownload();
    }

    public override void OnModuleJoinedAndEntered(VXRLModuleInfo module)
    {
        playButton.interactable  = PhotonNetwork.IsMasterClient;
        leftButton.interactable  = PhotonNetwork.IsMasterClient;
        rightButton.interactable = PhotonNetwork.IsMasterClient;
        timeSlider.interactable  = PhotonNetwork.IsMasterClient;
    }

    private void Update()
    {
        UpdateSubtitleDrawer();

        // A frame index below zero means no frame has been shown yet. The last frame shows the
        // replay icon.
        if(videoPlayer.frame < 0)
            playButtonImage.sprite = playSprite;
        else if(videoPlayer.frame >= (long) (videoPlayer.frameCount - 1))
            playButtonImage.sprite = replaySprite;
        else if(videoPlayer.isPaused)
            playButtonImage.sprite = playSprite;
        else
            playButtonImage.sprite = pauseSprite;

        // Stall checks run only while playing, about once per video second. At 30 fps the check
        // runs every 31st rendered frame.
        if(!videoPlayer.isPlaying
           || Time.frameCount % (int) (videoPlayer.frameRate + 1) != 0)
        {
            return;
        }
        bool isStalled = Math.Abs(_lastTimePlayed - videoPlayer.time) < double.Epsilon;
        SetBufferAnim(isStalled);
        _lastTimePlayed = videoPlayer.time;
    }

    private void UpdateSubtitleDrawer()
    {
        if(subtitleManager == null)
            return;

        // The first binding that has a map decides whether subtitles exist at all.
        VXRLSubtitleManager.PlaybackBinding activeBinding = subtitleManager.playbackSources.Find(
            binding => binding != null && binding.map != null);
        bool hasMap = activeBinding != null;

        if(!hasMap && !_loggedMissingSubtitleMap)
        {
            Debug.Log("[Video Node] No subtitle translation map assigned. Subtitles are disabled for this video node.", this);
        }
        // Resetting the flag whenever a map is present lets the message log again if the map later
        // disappears.
        _loggedMissingSubtitleMap = !hasMap;

        bool subtitlesActive = hasMap && subtitleManager.enabled;
        if(subtitleManager.gameObject.activeSelf != subtitlesActive)
            subtitleManager.gameObject.SetActive(subtitlesActive);

        // Cue lookups only happen once the video is prepared and playing or paused, so
        // `videoPlayer.time` is meaningful.
        bool playbackReady = subtitlesActive
                             && videoPlayer.isPrepared
                             && (videoPlayer.isPlaying || videoPlayer.isPaused);
        bool shouldShow = playbackReady && ShouldExpandSubtitleDrawer(
            activeBinding.map, videoPlayer.time);
        bool hasCueNow = playbackReady
                         && activeBinding.map.TryGetCueAtTime(
                             videoPlayer.time, out _);

        // Outside play mode, or with subtitles off, the drawer jumps straight to its target.
        if(!subtitlesActive || !Application.isPlaying)
        {
            _subtitleExpansion = shouldShow ? 1f : 0f;
        }
        else if(!_newTime.HasValue)
        {
            // A cue on screen opens the drawer at once. Otherwise it moves toward its target at a
            // rate that takes 0.25 s for a full open or close.
            _subtitleExpansion = hasCueNow
                ? 1f
                : Mathf.MoveTowards(
                    _subtitleExpansion,
                    shouldShow ? 1f : 0f,
                    Time.unscaledDeltaTime / 0.25f);
        }
        // SmoothStep eases the linear value, so the drawer starts and stops gently.
        ApplySubtitleDrawer(Mathf.SmoothStep(0f, 1f, _subtitleExpansion));
    }

    /// <summary>
    /// Returns true when a cue is showing, or when the gap around the current time is short enough
    /// to keep the drawer open.
    /// </summary>
    private static bool ShouldExpandSubtitleDrawer(
        SubtitleTranslationMap map, double seconds)
    {
        if(map == null || !map.Timeline.IsValid || map.Timeline.Count == 0
           || double.IsNaN(seconds) || double.IsInfinity(seconds)
           || seconds < 0d)
        {
            return false;
        }

        if(map.TryGetCueAtTime(seconds, out _))
            return true;

        // These start at infinity so that "no earlier cue" and "no later cue" can be detected.
        // Retired and null cues are ignored.
        double previousEnd = double.NegativeInfinity;
        double nextStart = double.PositiveInfinity;
        foreach(SubtitleTranslationMap.Cue cue in map.cues)
        {
            if(cue == null || cue.retired)
                continue;

            if(cue.endSeconds <= seconds)
                previousEnd = Math.Max(previousEnd, cue.endSeconds);
            if(cue.startSeconds > seconds)
                nextStart = Math.Min(nextStart, cue.startSeconds);
        }

        // Keep the drawer open through short gaps between cues.
        if(double.IsNegativeInfinity(previousEnd))
            return nextStart - seconds <= 0.3;

        // With a cue ending at 10 s and the next starting at 12 s, the 2 s gap is at most 3, so
        // the drawer stays open. At 10.5 s after a cue ends, 0.5 < 0.8 keeps it open. It also
        // stays open when a cue is within 0.3 s ahead.
        return nextStart - previousEnd <= 3d
               || seconds - previousEnd < 0.8
               || nextStart - seconds <= 0.3;
    }

    private void ApplySubtitleDrawer(float expansion)
    {
        // The video height is the mask width divided by the ratio. A 1600-wide
        // mask at 16:9 gives 900, so the root is 1495 tall when closed and 1810 when fully open.
        float videoHeight = videoMaskRect.rect.width
            / videoMaskRect.GetComponent<AspectRatioFitter>().aspectRatio;
        float rootHeight = videoHeight + 595f + 315f * expansion;

        // The parent of the video mask is resized as the layout root, so the layout grows as the
        // drawer opens.
        RectTransform rootRect = (RectTransform) videoMaskRect.parent;
        if(!Mathf.Approximately(rootRect.rect.height, rootHeight))
        {
            rootRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rootHeight);
        }

        RectTransform drawerRect = (RectTransform) subtitleManager.transform;
        // The drawer is pinned 135 units below the video. Its height and alpha scale with
        // expansion, so it is invisible when closed.
        drawerRect.anchoredPosition = new Vector2(0f, -videoHeight - 135f);
        drawerRect.SetSizeWithCurrentAnchors(
            RectTransform.Axis.Vertical, 260f * expansion);

        subtitleManager.GetComponent<CanvasGroup>().alpha = expansion;
    }

    private void LateUpdate()
    {
        if(!timeSlider)
            return;

        // Elapsed time is read from the slider, so dragging it shows the target time. A slider at
        // 0.5 of a 200 s video shows "00:01:40".
        TimeSpan progress = TimeSpan.FromSeconds(
            Mathf.FloorToInt((float) (timeSlider.value * videoPlayer.length)));
        TimeSpan total = TimeSpan.FromSeconds(Mathf.FloorToInt((float) videoPlayer.length));
        
        // During a seek the slider is left where the user put it rather than snapped back to the
        // player's time.
        if(videoPlayer.length > 0 && !_newTime.HasValue)
            FixTimeSlider();

        if(_newTime.HasValue)
        {
            // A seek counts as finished once the player is within 1 s of the target. A negative
            // target then resumes playback.
            if(Math.Abs(Math.Abs(_newTime.Value) - videoPlayer.time) < 1)
            {
                SetBufferAnim(false);
                if(_newTime.Value < 0d)
                    videoPlayer.Play();
                _newTime = null;
            }
            else
            {
                SetBufferAnim(true);
            }
        }
        
        timeTextLeft.text  = progress.ToString(@"hh\:mm\:ss");
        timeTextRight.text = total.ToString(@"hh\:mm\:ss");
    }

    private void OnDestroy()
    {
        if(videoPlayer && videoPlayer.targetTexture)
        {
            videoPlayer.targetTexture.Release();
            videoPlayer.targetTexture = null;
        }
        videoScreen.texture       = null;
    }

    private async void StartDownload()
    {
        // A new 1920x1080 render texture is created for every download and is released in
        // OnDestroy.
        videoPlayer.targetTexture = new RenderTexture(1920, 1080, 24);
        videoScreen.texture       = videoPlayer.targetTexture;

        string originalVideURL = videoPlayer.url;
        string resolvedVideoUrl = OfflineModuleMediaCache.ResolveOfflineMediaUrlForCurrentModule(originalVideURL);

        videoPlayer.url = resolvedVideoUrl;

        bool exists = await VXRLMenuAssetRetriever.FileExistsAsync(videoPlayer.url);
        if(!exists)
        {
            // If the file is missing, the whole parent node is hidden and no playback starts.
            transform.parent.gameObject.SetActive(false);
            return;
        }

        videoPlayer.Prepare();

        while(!videoPlayer.isPrepared)
            await Awaitable.NextFrameAsync();

        videoPlayer.Play();

        // Plays until the first frame has been decoded, waits one more frame, and then pauses.
        // This leaves a still image on screen instead of a blank texture.
        while(videoPlayer.frame < 1)
            await Awaitable.NextFrameAsync();

        await Awaitable.NextFrameAsync();
        videoPlayer.Pause();
        audioSource.mute = false;
        SetBufferAnim(false);
    }

    public void LazyRegister()
    {
        // Each telegram name is bound to a handler with a fixed parameter list. Senders must pass
        // exactly these types, such as a float for time_change and a double for the others.
        Telegram.Register("play",        photonView, (Action<double>) PlayMessage);
        Telegram.Register("pause",       photonView, (Action<double>) PauseMessage);
        Telegram.Register("fast_forward",photonView, (Action<double>) FastForwardMessage);
        Telegram.Register("rewind",      photonView, (Action<double>) RewindMessage);
        Telegram.Register("late_join",   photonView, (Action<double, bool, bool>) LateJoinMessage);
        Telegram.Register("time_change", photonView, (Action<float>) TimeChangeMessage);
    }

    public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
    {
        if(!PhotonNetwork.IsMasterClient)
            return;
        // The master sends its own time, play state and mute state straight to the joining player.
        photonView.SendTelegram("late_join", newPlayer, videoPlayer.time, videoPlayer.isPlaying, audioSource.mute);
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Writes time, play state and mute state. The reading branch below must read them back in
        // the same order.
        if(stream.IsWriting)
        {
            stream.SendNext(videoPlayer.time);
            stream.SendNext(videoPlayer.isPlaying);
            stream.SendNext(audioSource.mute);
        }
        else
        {
            bool playVideo  = false;
            bool pauseVideo = false;
            bool changeTime = false;
            
            double newTimeVal = 0;
            object x = stream.ReceiveNext();
            
            if(x is double receivedTime)
            {
                // A received time is applied only if the player can seek and the time is more than
                // 1 s from local playback. A pending seek more than 1 s away from it blocks the
                // change. For example, local 10 s and received 12.5 s with no pending seek makes
                // the player jump.
                if(videoPlayer.canSetTime
                   && Mathf.Abs((float) (receivedTime - videoPlayer.time)) > 1
                   && (_newTime == null
                       || !(Math.Abs(Math.Abs(_newTime.Value) - receivedTime) > 1)))
                {
                    changeTime = true;
                    newTimeVal = receivedTime;
                }
            }

            x = stream.ReceiveNext();
            
            if(x is bool isPlaying)
            {
                if(videoPlayer.isPrepared)
                {
                    if(isPlaying)
                        playVideo = true;
                    else
                        pauseVideo = true;
                }
            }
            // The remote mute state replaces the local one straight away.
            x = stream.ReceiveNext();
            if(x is bool isMuted)
            {
                audioSource.mute = isMuted;
            }

            // Changes are applied after all three values have been read, so a time jump lands
            // before play or pause is applied.
            if(changeTime)
            {
                videoPlayer.time = newTimeVal;
                FixTimeSlider();
            }
            if(playVideo)
                videoPlayer.Play();
            if(pauseVideo)
                videoPlayer.Pause();
        }
    }

    private void LateJoinMessage(double time, bool isPlaying, bool isMuted)
    {
        videoPlayer.time = time;
        if(isPlaying)
            videoPlayer.Play();
        else
            videoPlayer.Pause();
        audioSource.mute = isMuted;
        FixTimeSlider();
        FixVolumeSlider();
    }

    public void OnPlayButtonPressed()
    {
        // The sender's time travels with the message, so every client resumes or pauses at the
        // same position.
        photonView.SendTelegram(videoPlayer.isPlaying ? "pause" : "play", RpcTarget.All, videoPlayer.time);
    }

    private void PlayMessage(double time)
    {
        videoPlayer.time = time;
        videoPlayer.Play();
        string nodeTitle = title ? title.text : "";
        if(LabReport.Instance)
        {
            LabReport.Instance.AddWithTimeStamp("Played Video Node" + (!string.IsNullOrEmpty(nodeTitle) ? $": {nodeTitle}" : ""));
        }
        // The metrics payload always includes the node title. It adds the module id only when a
        // current module is known.
        SerializableDictionary<string, object> data = new SerializableDictionary<string, object>()
        {
            { "nodeTitle", nodeTitle }
        };
        if(VXRLDownloadState.Instance && VXRLDownloadState.Instance.CurrentModule != null)
        {
            data.Add("moduleID", VXRLDownloadState.Instance.CurrentModule.ModuleID);
        }
        VXRLInternalMetricsTracker.Send("play_video_node", data);

        FixTimeSlider();
    }

    private void PauseMessage(double time)
    {
        videoPlayer.Pause();
        videoPlayer.time = time;
        
        FixTimeSlider();
    }

    public void OnFastForwardButtonPressed()
    {
        photonView.SendTelegram("fast_forward", RpcTarget.All, videoPlayer.time);
    }

    private void FastForwardMessage(double time)
    {
        // Every client first aligns to the sender's time and then jumps 5 s ahead, so all clients
        // end at the same point. RewindMessage below does the same going back.
        videoPlayer.time = time;
        videoPlayer.time += 5;
        FixTimeSlider();
    }

    public void OnRewindButtonPressed()
    {
        photonView.SendTelegram("rewind", RpcTarget.All, videoPlayer.time);
    }

    private void RewindMessage(double time)
    {
        videoPlayer.time = time;
        videoPlayer.time -= 5;
        FixTimeSlider();
    }

    public void OnTimeChanged(float value)
    {
        photonView.SendTelegram("time_change", RpcTarget.All, value);
    }

    private void TimeChangeMessage(float value)
    {
        ChangeTime(value);
    }

    private void ChangeTime(float value)
    {
        bool wasPlaying = videoPlayer.isPlaying;
        videoPlayer.StepForward();
        // The sign records whether the video is playing after StepForward. For example, a value of
        // 0.25 on a 120 s video seeks to 30 s, stored as -30 when playing so LateUpdate resumes
        // playback.
        _newTime         = value * videoPlayer.length * (videoPlayer.isPlaying ? -1 : 1);
        videoPlayer.time = Math.Abs(_newTime.Value);
        if(wasPlaying)
            videoPlayer.Play();
        // The buffer animation stays on until LateUpdate sees the player reach the target.
        SetBufferAnim(true);
        if(timeSlider)
            timeSlider.SetValueWithoutNotify(value);
    }

    public void OnMuteButtonPressed()
    {
        // This changes only this client's audio. Other clients receive it only through the mute
        // value in OnPhotonSerializeView, when this client writes the stream.
        audioSource.mute     = !audioSource.mute;
        muteButtonImage.sprite = audioSource.mute ? muteSprite : unmuteSprite;
    }

    public void OnVolumeChanged(float value)
    {
        audioSource.volume = value;
        FixVolumeSlider();
    }

    private void SetBufferAnim(bool on)
    {
        if(bufferAnim.activeSelf != on)
            bufferAnim.SetActive(on);
    }
    
    private void FixTimeSlider()
    {
        if(!timeSlider)
            return;
        // Before the length is known, 0/0 gives NaN, and the slider is set to 0 instead.
        float value = (float) (videoPlayer.time / videoPlayer.length);
        if(float.IsNaN(value))
            value = 0;
        timeSlider.SetValueWithoutNotify(value);
    }
    
    private void FixVolumeSlider()
    {
        if(volumeSlider)
            volumeSlider.SetValueWithoutNotify(audioSource.volume);
    }
}
