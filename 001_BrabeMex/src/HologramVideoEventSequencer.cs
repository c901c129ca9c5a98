using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using System;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Drives one AVPro MediaPlayer through a gated start, fires timestampDictionary events as playback
/// crosses them, and keeps per-timestamp snapshots of trackedObjects so Reverse can restore them.
/// </summary>
public class HologramVideoEventSequencer : MonoBehaviour
{
    [Header("Starting Operations")]

    [SerializeField]
    private bool videoStarted;
    [SerializeField]
    private bool VideoEnded;
    public string videoPath;
    public HologramEvent onStart = new HologramEvent();
    public HologramEvent HitStartAgain = new HologramEvent();

    public MediaPlayer HologramVideoPlayer;
    double hologramPlayTime;
    public TimestampDictionary timestampDictionary = new TimestampDictionary();

    [SerializeField]
    private Animator HologramScreenAnim;
    [SerializeField]
    private float beginDelay;
    public HologramEvent onEnd = new HologramEvent();
[Header("AVPro Display Recovery")]
[SerializeField, Min(1f)]
private float mediaOpenTimeout = 30f;

[SerializeField, Min(1f)]
private float firstFrameTimeout = 10f;

[SerializeField]
private bool reinitializeApplyToMeshOnStart = true;

[SerializeField]
private bool logVideoDiagnostics = true;

private readonly List<ApplyToMesh> videoDisplays = new List<ApplyToMesh>();
private readonly Dictionary<Renderer, bool> rendererOriginalStates = new Dictionary<Renderer, bool>();

    public GameObject Buttons;
    public GameObject PlayButton;
    public GameObject PauseButton;
    public GameObject SkipButton;
    public GameObject RewindButton;

    [SerializeField]
    private AudioSource HoloSoundSource;
    [SerializeField]
    private AudioClip SoundToPlayAtStart;
    [SerializeField]
    private AudioClip SoundToPlayAtEnd;

    [Header("Objects To Reset")]
    public List<GameObject> trackedObjects = new List<GameObject>();
    
    /// <summary>
    /// Keyed by the exact timestamp value a snapshot was taken at; 0 holds the state captured when
    /// the video is revealed.
    /// </summary>
    private readonly Dictionary<double, List<ObjectReset.SavePoint>> SavePointDict = new Dictionary<double, List<ObjectReset.SavePoint>>();

    double PreviousTime = 0;
    double lastCheckedTime = 0; // Last time playback was checked
    /// <summary>
    /// A backwards step smaller than this is treated as decoder jitter, so already-fired timestamps
    /// are not fired again.
    /// </summary>
    const double RewindThreshold = 0.25; // Max tolerated time skip before treating as a rewind

    /// <summary>
    /// FireCrossedTimestamps compares this before and after each event to tell whether the event
    /// called Pause().
    /// </summary>
    private int pauseCount = 0; // Counter to track the latest Pause() call for this video

    private bool firstFrameReadyEventReceived;
    private bool avProErrorReceived;
    private bool frameGatePassed;

    #region Messsages and such

    /// <summary>
    /// Every enable hides the display and restarts the full open, frame-gate and reveal sequence
    /// from scratch.
    /// </summary>
    void OnEnable()
    {
        videoStarted = false;
        VideoEnded = false;
        firstFrameReadyEventReceived = false;
        avProErrorReceived = false;
        frameGatePassed = false;
        CacheVideoDisplays();
        HideVideoRenderers();
        if (HologramScreenAnim != null)
        {
            HologramScreenAnim.SetBool("Enabled", false);
        }

        if (HologramVideoPlayer != null)
        {
            HologramVideoPlayer.Events.AddListener(HandleAVProEvent);
        }
        StartCoroutine(PlaySequence());
    }

    /// <summary>
    /// Closing the media here means the next OnEnable sees MediaOpened false and opens the source
    /// again.
    /// </summary>
    void OnDisable()
    {
        StopAllCoroutines();
        HideVideoRenderers();

        if (HologramVideoPlayer != null)
        {
            HologramVideoPlayer.Events.RemoveListener(HandleAVProEvent);
            HologramVideoPlayer.CloseMedia();
        }
    }


    void FixedUpdate()
    {
        if (HologramVideoPlayer == null || HologramVideoPlayer.Control == null) return;

        // Rounded to 0.1 s; only used as the base for the no-timestamp Skip, e.g. 12.34 becomes
        // 12.3 and skips to 22.3.
        hologramPlayTime = System.Math.Round(HologramVideoPlayer.Control.GetCurrentTime(), 1);
    }

    /// <summary>
    /// Finds every AVPro display which reads from this player. A surface must not be
    /// visible until its first frame texture is available.
    /// </summary>
    private void CacheVideoDisplays()
    {
        videoDisplays.Clear();
        if (HologramVideoPlayer == null) return;

        ApplyToMesh[] meshDisplays = UnityEngine.Object.FindObjectsOfType<ApplyToMesh>(true);
        foreach (ApplyToMesh display in meshDisplays)
        {
            if (display == null || display.Player != HologramVideoPlayer) continue;
            videoDisplays.Add(display);

            Renderer renderer = display.MeshRenderer != null
                ? display.MeshRenderer
                : display.GetComponent<Renderer>();
            if (renderer == null)
            {
                Debug.LogWarning("[Hologram] ApplyToMesh has no target Renderer: " + display.name, display);
            }
            else if (!rendererOriginalStates.ContainsKey(renderer))
            {
                rendererOriginalStates.Add(renderer, renderer.enabled);
            }
        }

        if (videoDisplays.Count == 0)
        {
            Debug.LogWarning("[Hologram] No ApplyToMesh found for " + HologramVideoPlayer.name
                + ". The first-frame gate cannot hide an untracked surface.", this);
        }
    }

    private void HideVideoRenderers()
    {
        foreach (KeyValuePair<Renderer, bool> pair in rendererOriginalStates)
        {
            if (pair.Key != null) pair.Key.enabled = false;
        }
    }

    /// <summary>
    /// Restores each renderer to the enabled state it had when first cached rather than forcing it
    /// on.
    /// </summary>
    private void ShowVideoRenderers()
    {
        foreach (KeyValuePair<Renderer, bool> pair in rendererOriginalStates)
        {
            if (pair.Key != null) pair.Key.enabled = pair.Value;
        }
    }

    private void ForceRefreshVideoDisplays()
    {
        foreach (ApplyToMesh display in videoDisplays)
        {
            if (display != null && display.isActiveAndEnabled)
            {
                display.ForceUpdate();
            }
        }
    }

    /// <summary>
    /// Used at each video start. Cycling the already-valid AVPro component forces a
    /// renderer/material reinitialization after the URL cache and decoder are ready.
    /// </summary>
    private void ReinitializeVideoDisplays()
    {
        int count = 0;
        foreach (ApplyToMesh display in videoDisplays)
        {
            if (display == null || !display.isActiveAndEnabled) continue;
            display.enabled = false;
            display.enabled = true;
            display.ForceUpdate();
            count++;
        }

        if (logVideoDiagnostics)
        {
            Debug.Log("[Hologram] Reinitialized " + count + " ApplyToMesh component(s): " + name, this);
        }
    }
    /// <summary>
    /// Events from other players sharing the listener are ignored. An error makes the open wait and
    /// the frame gate stop.
    /// </summary>
    private void HandleAVProEvent(MediaPlayer player,
        MediaPlayerEvent.EventType eventType, ErrorCode errorCode)
    {
        if (player != HologramVideoPlayer) return;

        if (eventType == MediaPlayerEvent.EventType.FirstFrameReady)
        {
            firstFrameReadyEventReceived = true;
        }
        else if (eventType == MediaPlayerEvent.EventType.Error)
        {
            avProErrorReceived = true;
            Debug.LogError("[Hologram] AVPro error: " + errorCode, this);
        }
    }

    /// <summary>
    /// The held-last-frame fallback is required for decoders which expose a texture
    /// but do not fire FirstFrameReady reliably. Visibility is still a separate gate.
    /// </summary>
    private IEnumerator WaitForDecodedFrame()
    {
        frameGatePassed = false;

        // Android MediaCodec only accepts compressed samples after Play. Pause
        // alone preloads but keeps the presentation queue empty, so the 0 Hz
        // FirstFrameReady/Texture path never starts. The surface remains hidden.
        HologramVideoPlayer.Control.Play();

        float deadline = Time.realtimeSinceStartup + firstFrameTimeout;
        string reason = "";
        while (Time.realtimeSinceStartup < deadline)
        {
            if (avProErrorReceived || HologramVideoPlayer == null
                || !HologramVideoPlayer.MediaOpened)
            {
                yield break;
            }

            ITextureProducer producer = HologramVideoPlayer.TextureProducer;
            if (producer != null && producer.GetTexture() != null)
            {
                // A texture alone is not enough; it must also have a counted frame or a
                // FirstFrameReady event.
                bool hasFrameCount = producer.SupportsTextureFrameCount()
                    && producer.GetTextureFrameCount() > 0;
                if (firstFrameReadyEventReceived || hasFrameCount)
                {
                    frameGatePassed = true;
                    reason = hasFrameCount ? "texture frame counter" : "FirstFrameReady";
                    break;
                }
            }

            yield return null;
        }

        if (!frameGatePassed)
        {
            // On timeout playback is stopped so the hidden video does not run on with audio.
            HologramVideoPlayer.Control.Pause();
            Debug.LogError("[Hologram] Timed out waiting for decoded frame: " + name
                + ". Video kept hidden. Check AVPro events and decoder.", this);
            yield break;
        }

        if (logVideoDiagnostics)
        {
            Debug.Log("[Hologram] Frame ready (" + reason + "): " + name, this);
        }
    }

    #endregion

    #region Coroutine

    private IEnumerator PlaySequence()
    {
        Debug.Log("BeginSequence", this);
        videoStarted = false;
        VideoEnded = false;
        frameGatePassed = false;
        avProErrorReceived = false;

        if (HologramVideoPlayer == null)
        {
            Debug.LogError("[Hologram] MediaPlayer is missing.", this);
            yield break;
        }

        HideVideoRenderers();
        if (HologramScreenAnim != null)
        {
            HologramScreenAnim.SetBool("Enabled", false);
        }

        // Idempotent: a component Reset can reuse its already-valid player.
        if (!HologramVideoPlayer.MediaOpened)
        {
            firstFrameReadyEventReceived = false;
            // The configured path goes through the offline cache resolver before opening.
            string resolvedSource = OfflineModuleMediaCache.ResolveOfflineMediaUrlForCurrentModule(videoPath);
            HologramVideoPlayer.OpenMedia(MediaPathType.AbsolutePathOrURL,
                resolvedSource, false);
        }

        float openDeadline = Time.realtimeSinceStartup + mediaOpenTimeout;
        while (!HologramVideoPlayer.MediaOpened)
        {
            if (avProErrorReceived) yield break;
            if (Time.realtimeSinceStartup >= openDeadline)
            {
                Debug.LogError("[Hologram] Timed out opening media: " + name, this);
                yield break;
            }
            yield return null;
        }

        // beginDelay counts only after the media has opened, not from enable.
        yield return new WaitForSeconds(beginDelay);

        yield return StartCoroutine(WaitForDecodedFrame());
        if (!frameGatePassed) yield break;

        onStart.Invoke();
        // Displays are cached again because onStart listeners may have enabled or created
        // ApplyToMesh objects.
        CacheVideoDisplays();
        HideVideoRenderers();
        yield return null; // Give the Play state one settled frame.
        if (HologramVideoPlayer == null || !HologramVideoPlayer.MediaOpened) yield break;

        if (reinitializeApplyToMeshOnStart)
        {
            ReinitializeVideoDisplays();
        }
        else
        {
            ForceRefreshVideoDisplays();
        }

        yield return null; // One AVPro/Unity display settle frame after material binding.
        ForceRefreshVideoDisplays();
        ShowVideoRenderers();

        if (HologramScreenAnim != null)
        {
            HologramScreenAnim.SetBool("Enabled", true);
        }

        if (HoloSoundSource != null && SoundToPlayAtStart != null)
        {
            HoloSoundSource.PlayOneShot(SoundToPlayAtStart);
        }

        videoStarted = true;
        // The snapshot at 0 is what Reverse restores when it goes back to the beginning.
        SetSavePointsAtTime(0);
        // Set to -1 so a timestamp at exactly 0 still satisfies "greater than lastCheckedTime" and
        // fires.
        PreviousTime = -1;
        lastCheckedTime = -1; // Next playback check will inspect the full early-timestamp range
        if (logVideoDiagnostics)
        {
            Debug.Log("[Hologram] Video display revealed: " + name, this);
        }
        while (HologramVideoPlayer != null && HologramVideoPlayer.Control != null && !HologramVideoPlayer.Control.IsFinished())
        {
            // Checked after rendering each frame; the loop ends once the control reports finished,
            // or if the player is destroyed.
            yield return new WaitForEndOfFrame();
            FireCrossedTimestamps();
        }

        if (HologramVideoPlayer == null) yield break;

        Debug.Log("FinishedPlaying", this);

        if (HologramScreenAnim != null) HologramScreenAnim.SetBool("Enabled", false);

        if (HoloSoundSource != null && SoundToPlayAtEnd != null) HoloSoundSource.PlayOneShot(SoundToPlayAtEnd);

        if (Buttons != null) Buttons.SetActive(false);

        VideoEnded = true;

        // onEnd is only reached on natural completion; every early yield break above skips it.
        onEnd.Invoke();

        yield return null;
    }

    // Fires timestamps the video has just crossed (low fps, or a skip landing early). Bails if a
    // callback pauses so the remaining timestamps stay pending for the next play.
    private void FireCrossedTimestamps()
    {
        IMediaControl control = HologramVideoPlayer.Control;
        if (control == null || !control.IsPlaying() || timestampDictionary == null
            || timestampDictionary.timestamps == null || timestampDictionary.eventList == null)
        {
            return;
        }

        double currentTime = control.GetCurrentTime();

        // Backwards time: the checkpoint moves only when the jump exceeds RewindThreshold, e.g.
        // with lastCheckedTime 40, current 39.9 is ignored but 30 resets it to 30.
        if (currentTime < lastCheckedTime)
        {
            // Only a real jump back (rewinds set lastCheckedTime first) resets the check point
            if (currentTime < lastCheckedTime - RewindThreshold) lastCheckedTime = currentTime;
            return;
        }

        List<double> stamps = timestampDictionary.timestamps;

        while (true)
        {
            // Find the EARLIEST timestamp that has not yet fired and has now been crossed, so
            // a frame that delivers several timestamps at once fires each of them in order.
            int nextIndex = -1;
            // Linear scan, so timestamps need not be sorted. Indexes match eventList positionally;
            // duplicate times each fire on successive loop passes only if strictly greater than
            // the last claimed one, so an equal duplicate is skipped.
            for (int i = 0; i < stamps.Count; i++)
            {
                if (stamps[i] > lastCheckedTime && stamps[i] <= currentTime)
                {
                    if (nextIndex < 0 || stamps[i] < stamps[nextIndex])
                    {
                        nextIndex = i;
                    }
                }
            }
            if (nextIndex < 0)
            {
                lastCheckedTime = currentTime;
                return;
            }

            // Only this event is claimed here - nothing between the old and new check point is
            // marked, so a pause below leaves the remaining timestamps pending for next start.
            lastCheckedTime = stamps[nextIndex];
            PreviousTime = stamps[nextIndex];

            int checkedPauseCount = pauseCount; // Detects a Pause() made by this event

            if (nextIndex < timestampDictionary.eventList.Count &&
                timestampDictionary.eventList[nextIndex] != null)
            {
                Debug.Log("Index " + nextIndex + " event invoked.", this);
                timestampDictionary.eventList[nextIndex].Invoke();
            }

            // A snapshot is taken after each event runs, keyed by that timestamp, so Reverse
            // restores the post-event state.
            SetSavePointsAtTime(PreviousTime);

            if (pauseCount != checkedPauseCount) break; // This event paused the video

            // The event may have started playback again from inside the callback. Drain every
            // timestamp the restarted playhead has already crossed, earliest first.
            if (!control.IsPlaying()) break; // This event ended or reset the sequence
        }

        // Reached after any event fired or none did; it also runs on every frame with no crossing,
        // hiding Skip, Play and Pause while playing.
        DisableButtonsForPause();
    }

    public void Ping(float num)
    {
        Debug.Log("Ping" + num);
    }

    public void DoublePing(float num, float num2)
    {
        Debug.Log("Ping" + num);
    }

    #endregion

    #region Buttons

    public void DisableButtonsForPause()
    {
        if (SkipButton != null) SkipButton.SetActive(false);
        if (PlayButton != null) PlayButton.SetActive(false);
        if (PauseButton != null) PauseButton.SetActive(false);
    }

    public void RenableButtonsFromReset()
    {
        if (SkipButton != null) SkipButton.SetActive(true);

        // A reset/reverse restarts the video - match the button to the real player state
        bool isPlaying = HologramVideoPlayer != null && HologramVideoPlayer.Control != null
            && HologramVideoPlayer.Control.IsPlaying();

        if (PlayButton != null) PlayButton.SetActive(!isPlaying);
        if (PauseButton != null) PauseButton.SetActive(isPlaying);
    }

    public void RenableButtonsFromPause()
    {
        if (SkipButton != null) SkipButton.SetActive(true);

        if (PlayButton != null) PlayButton.SetActive(false);
        if (PauseButton != null) PauseButton.SetActive(true);
    }

    #endregion

    #region Reset

    /// <summary>
    /// Public and named Reset, so Unity also calls it when the component is reset in the editor.
    /// </summary>
    public void Reset()
    {
        // Destroy coroutine and turn off objects
        StopAllCoroutines();

        HideVideoRenderers();

        if (HologramScreenAnim != null)
        {
            HologramScreenAnim.SetBool("Enabled", false);
        }

        if (HoloSoundSource != null && SoundToPlayAtEnd != null)
        {
            HoloSoundSource.PlayOneShot(SoundToPlayAtEnd);
        }

        if (HologramVideoPlayer != null && HologramVideoPlayer.Control != null)
        {
            HologramVideoPlayer.Control.Pause();
            HologramVideoPlayer.Control.Rewind();
        }

        videoStarted = false;
        VideoEnded = false;

        // Put tracked objects back to the state captured at the beginning
        ReturnToSavePointsAtTime(0);

        // Start coroutine after resetting everything
        StartCoroutine(PlaySequence());
    }

    #endregion

    #region Controls

    public void Pause()
    {
        // Counts calls even when no player exists, so an event calling Pause still stops the
        // timestamp drain.
        pauseCount++;

        if (HologramVideoPlayer != null && HologramVideoPlayer.Control != null)
        {
            HologramVideoPlayer.Control.Pause();
        }
    }

    public void Play()
    {
        // Ignored before the frame gate reveals the video and after it has ended.
        if (!VideoEnded && videoStarted && HologramVideoPlayer != null && HologramVideoPlayer.Control != null)
        {
            HologramVideoPlayer.Control.Play();
            RenableButtonsFromPause();
        }
    }

    public void End()
    {
        if (HologramVideoPlayer == null || HologramVideoPlayer.Control == null || HologramVideoPlayer.Info == null) return;

        // Seeking to the duration lets PlaySequence detect IsFinished and run its normal end
        // steps.
        HologramVideoPlayer.Control.SeekFast(HologramVideoPlayer.Info.GetDuration());

        DisableButtonsForPause();
    }

    public void Skip()
    {
        if (HologramVideoPlayer == null || HologramVideoPlayer.Control == null) return;

        // IndexOf returns -1 when PreviousTime is not a timestamp (for example -1 or 0 at start),
        // giving index 0, the first timestamp.
        int currentTimestampIndex = timestampDictionary.timestamps.IndexOf(PreviousTime) + 1;

        if (timestampDictionary.timestamps.Count < 1)
        {
            double timestampSkip = hologramPlayTime + 10;
            
            HologramVideoPlayer.Control.SeekFast(timestampSkip);
            Debug.Log("Skipped with no timestamp to " + timestampSkip);

            return;
        }

        if (currentTimestampIndex < timestampDictionary.timestamps.Count)
        {
            // Lands 1 s before the next timestamp so it is crossed and fired during normal
            // playback, e.g. a timestamp at 45 seeks to 44.
            double timestamp = timestampDictionary.timestamps[currentTimestampIndex] - 1;

            HologramVideoPlayer.Control.SeekFast(timestamp);
            Debug.Log("Skipped to " + timestamp);

            return;
        }
        if (currentTimestampIndex >= timestampDictionary.timestamps.Count)
        {
            End();
        }
    }

    public bool IsVideoStarted => videoStarted;
    public bool IsVideoEnded => VideoEnded;

    #endregion

    #region Reverse

    public void Reverse()
    {
        if (HologramVideoPlayer == null || HologramVideoPlayer.Control == null) return;

        Debug.Log("PreviousTime = " + PreviousTime);

        // Indexes two back from the last-fired timestamp's successor; from the first or second
        // timestamp, or when PreviousTime is not found, this goes to the beginning.
        int currentTimestampIndex = timestampDictionary.timestamps.IndexOf(PreviousTime) - 1;
        RenableButtonsFromReset();

        if (currentTimestampIndex <= 0)
        {
            PreviousTime = 0;
            hologramPlayTime = 0;

            ReturnToSavePointsAtTime(0);
            HologramVideoPlayer.Control.SeekFast(0);

            Debug.Log("Reversed to beginning");
            HitStartAgain.Invoke();
            return;
        }

        // Rewind 70s before the crossed timestamp - far enough that the unity FPS lag won't overshoot it
        double timestamp = System.Math.Max(0, timestampDictionary.timestamps[currentTimestampIndex] - 70);

        // Snap to the chain point that was captured AT OR BEFORE the rewind target. Landing
        // elsewhere (or on no point at all) would let a moved object keep its transform while
        // its control points still carried the values saved at gameplay start.
        double appliedSavePoint = LatestSavePointAtOrBefore(timestamp);
        PreviousTime = appliedSavePoint;

        ReturnToSavePointsAtTime(appliedSavePoint);
        HologramVideoPlayer.Control.SeekFast(timestamp);
    }

    private double LatestSavePointAtOrBefore(double time)
    {
        // Returns 0 when no snapshot precedes time, which matches the key stored at reveal.
        double bestPoint = 0;

        foreach (double key in SavePointDict.Keys)
        {
            if (key <= time && key > bestPoint) bestPoint = key;
        }

        return bestPoint;
    }

    private void SetSavePointsAtTime(double time)
    {
        // Re-saving at the same time replaces the old snapshot instead of appending to it.
        if (!SavePointDict.ContainsKey(time))
        {
            SavePointDict[time] = new List<ObjectReset.SavePoint>();
        }
        else
        {
            SavePointDict[time].Clear();
        }

        if (trackedObjects == null) return;

        foreach (GameObject trackedObject in trackedObjects)
        {
            if (trackedObject != null)
            {
                SavePointDict[time].Add(new ObjectReset.SavePoint(trackedObject));
            }
        }
    }

    private void ReturnToSavePointsAtTime(double time)
    {
        // Times with no snapshot leave objects unchanged.
        if (!SavePointDict.TryGetValue(time, out List<ObjectReset.SavePoint> savePoints))
        {
            return;
        }

        foreach (ObjectReset.SavePoint savePoint in savePoints)
        {
            savePoint.ResetToSavePoint();
        }
    }

    #endregion
}
