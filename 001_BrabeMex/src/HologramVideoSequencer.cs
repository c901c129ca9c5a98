/*
 * Plays a hologram video by polling the player each frame in Update. Once the media reports open
 * and has stopped buffering (or a timeout has passed), PlaySequence waits BeginDelay, shows the
 * screen, plays the start sound and the video, and toggles the start objects. Update then checks
 * the current time against a single stop point or a list of stop points to pause, resumes when
 * StartAgainWhenThisConditionIsTrue is set from outside, toggles objects at timestamps, and runs
 * the end actions when playback finishes. The VideoStarted and VideoComplete flags keep the start
 * and the end from running more than once.
 */
using System.Collections;
using System.Collections.Generic;
using RenderHeads.Media.AVProVideo;
using UnityEngine;

public class HologramVideoSequencer : MonoBehaviour
{

    [SerializeField]
    private bool VideoStarted;
    [SerializeField]
    private MediaPlayer HologramVideoPlayer;
    [SerializeField]
    private Animator HologramScreenAnim;
    [SerializeField]
    private float BeginDelay;
    [SerializeField]
    private bool ShouldStopAtSomePointInVideo;
    [SerializeField]
    private float StopAtThisPoint;

    [SerializeField]
    private bool ShouldStopAtMultiplePointsInVideo;
    [SerializeField]
    private List<float> StopAtThesePoints;
    public bool StartAgainWhenThisConditionIsTrue;
   
    [SerializeField]
    private List<GameObject> ObjectsToActivateAtStart;
    [SerializeField]
    private List<GameObject> ObjectsToDeactivateAtStart;

    [SerializeField]
    private List<GameObject> ObjectsToActivateAtMidway;
    [SerializeField]
    private List<GameObject> ObjectsToDeactivateAtMidway;

    [SerializeField]
    private List<GameObject> ObjectsToActivateAtEnd;
    [SerializeField]
    private List<GameObject> ObjectsToDeactivateAtEnd;

    
    [SerializeField]
    private List<GameObject> ObjectsToActivateAtTheFollowingTimes;
    [SerializeField]
    private List<GameObject> ObjectsToDectivateAtTheFollowingTimes;
    [SerializeField]
    private List<float> TimeStamps;

    [SerializeField]
    private AudioSource SoundToPlayAtStart;

    [SerializeField]
    private AudioSource SoundToPlayAtEnd;

    [SerializeField]
    public bool VideoComplete;

    // Start the sequence as soon as the media is open and no longer buffering, or once
    // this timeout has passed while it still buffers.
    [SerializeField, Min(0f)]
    private float BufferingStartTimeout = 3f;

    /// <summary>
    /// A value of -1 means the open time is not yet recorded. It is set on the first Update that
    /// sees the media open, in unscaled time, so a Time.timeScale of 0 does not stall the timeout.
    /// </summary>
    private float mediaOpenedSince = -1f;

    /// <summary>
    /// True only while PlaySequence waits out BeginDelay, before the video has been told to play.
    /// </summary>
    private bool sequencePending;

    void OnEnable()
    {
        VideoComplete = false;
        mediaOpenedSince = -1f;
        TryResolveAndOpenOfflineVideo();
    }

    void OnDisable()
    {
        StopAllCoroutines();
        // Disabling during the delay kills PlaySequence before Play is called. Clearing
        // VideoStarted lets Update start the sequence again after the component is re-enabled.
        if (sequencePending)
        {
            sequencePending = false;
            VideoStarted = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (HologramVideoPlayer.MediaOpened && !VideoStarted)
        {
            // Example: the media opens at 5 s with BufferingStartTimeout 3, so the sequence starts
            // on the first non-buffering frame, or at 8 s at the latest.
            if (mediaOpenedSince < 0f)
            {
                mediaOpenedSince = Time.unscaledTime;
            }

            bool buffering = HologramVideoPlayer.Control.IsBuffering();
            if (!buffering || Time.unscaledTime - mediaOpenedSince >= BufferingStartTimeout)
            {
                StartCoroutine(PlaySequence());
                // Set in the same frame, so the next Update cannot start a second PlaySequence.
                VideoStarted = true;
            }
        }

        // VideoComplete makes the end actions run once. OnEnable and PlaySequence clear it for a
        // replay.
        if (HologramVideoPlayer.Control.IsFinished() && !VideoComplete)
        {
            VideoComplete = true;

            HologramScreenAnim.SetTrigger("Disappear");
            SoundToPlayAtEnd.PlayOneShot(SoundToPlayAtEnd.clip);

            for (int i = 0; i < ObjectsToActivateAtEnd.Count; i++)
            {
                ObjectsToActivateAtEnd[i].SetActive(true);
            }

            for (int i = 0; i < ObjectsToDeactivateAtEnd.Count; i++)
            {
                ObjectsToDeactivateAtEnd[i].SetActive(false);
            }
        }

        if (HologramVideoPlayer.Control.GetCurrentTime() >= StopAtThisPoint && !HologramVideoPlayer.Control.IsPaused() && ShouldStopAtSomePointInVideo && !ShouldStopAtMultiplePointsInVideo)
        {
            Debug.Log ("Shouldpause");
            HologramVideoPlayer.Pause ();

            for (int j = 0; j < ObjectsToActivateAtMidway.Count; j++)
            {
                ObjectsToActivateAtMidway [j].SetActive (true);
            }

            for (int j = 0; j < ObjectsToDeactivateAtMidway.Count; j++)
            {
                ObjectsToDeactivateAtMidway [j].SetActive (false);
            }
        }

        // Each crossed point is removed once it has paused the video, so it cannot pause again
        // after playback resumes.
        for (int i = 0; i < StopAtThesePoints.Count; i++)
        {
            if (HologramVideoPlayer.Control.GetCurrentTime() >= StopAtThesePoints[i] && !HologramVideoPlayer.Control.IsPaused() && ShouldStopAtMultiplePointsInVideo)
            {
                // Clears a leftover true value, so the resume check below does not restart the
                // video in the same frame.
                StartAgainWhenThisConditionIsTrue = false;

                HologramVideoPlayer.Pause();

                Debug.Log("Pause Video at " + StopAtThesePoints[i]);

                StopAtThesePoints.RemoveAt(i);
            }
        }

        // Other code sets this flag to resume. Clearing ShouldStopAtSomePointInVideo keeps the
        // single stop point, which is already passed, from pausing again at once.
        if (StartAgainWhenThisConditionIsTrue && HologramVideoPlayer.Control.IsPaused())
        {
            HologramVideoPlayer.Control.Play();
            Debug.Log("ShouldPlayAgain");
            StartAgainWhenThisConditionIsTrue = false;
            ShouldStopAtSomePointInVideo = false;
        }

        // TimeStamps[i] pairs with element i of each object list. Once a time is passed, SetActive
        // is applied again every frame, and seeking back does not undo it.
        for (int i = 0; i < TimeStamps.Count; i++)
        {
            if (HologramVideoPlayer.Control.GetCurrentTime() >= TimeStamps[i] && (ObjectsToActivateAtTheFollowingTimes.Count > 0 && ObjectsToActivateAtTheFollowingTimes[i] != null))                                                                                                                                                                                                          
            {
                ObjectsToActivateAtTheFollowingTimes[i].SetActive(true);
            }
        }

        for (int i = 0; i < TimeStamps.Count; i++)
        {
            if (HologramVideoPlayer.Control.GetCurrentTime() >= TimeStamps[i] && (ObjectsToDectivateAtTheFollowingTimes.Count > 0))
            {
                ObjectsToDectivateAtTheFollowingTimes[i].SetActive(false);
            }
        }
    }

    public void Start()
    {
        
        
    }

    /// <summary>
    /// Reopens the player from the offline cache when the configured path resolves to another source.
    /// </summary>
    private void TryResolveAndOpenOfflineVideo()
    {
        // Only reopens when the resolver returns a different string (ordinal compare). Otherwise
        // the player keeps the media it already loaded.
        if (!HologramVideoPlayer) return;
        if (HologramVideoPlayer.MediaPath == null) return;
        if (string.IsNullOrEmpty(HologramVideoPlayer.MediaPath.Path)) return;

        string configuredSource = HologramVideoPlayer.MediaPath.Path;
        string resolvedSource = OfflineModuleMediaCache.ResolveOfflineMediaUrlForCurrentModule(configuredSource);
        if (string.Equals(configuredSource, resolvedSource, System.StringComparison.Ordinal)) return;

        // Opened without autoplay. Playback starts later, when PlaySequence calls Play.
        HologramVideoPlayer.OpenMedia(MediaPathType.AbsolutePathOrURL, resolvedSource, false);
    }

    /// <summary>
    /// Skips the open and buffering gate in Update, and does not set VideoStarted.
    /// </summary>
    public void PlaySequenceFromOther()
    {
        StartCoroutine(PlaySequence());
    }
    private IEnumerator PlaySequence()
    {
        Debug.Log("BeginSequence");
        sequencePending = true;
        yield return new WaitForSeconds(BeginDelay);
        sequencePending = false;

        // Cleared here so the end actions can fire again after the video is replayed.
        VideoComplete = false;
        HologramScreenAnim.SetTrigger("Appear");

        SoundToPlayAtStart.PlayOneShot(SoundToPlayAtStart.clip);
        HologramVideoPlayer.Play();

        for (int i = 0; i < ObjectsToActivateAtStart.Count; i++)
        {
                ObjectsToActivateAtStart[i].SetActive(true);
        }
        for (int i = 0; i < ObjectsToDeactivateAtStart.Count; i++)
        {
            ObjectsToDeactivateAtStart[i].SetActive(false);
        }
        // ApplyToMesh is looked up only on the player's own GameObject. ForceUpdate refreshes the
        // mesh after Play.
        var applyToMesh = HologramVideoPlayer.GetComponent<ApplyToMesh>();
        if (applyToMesh != null)
        {
            applyToMesh.ForceUpdate();
        }

        yield return null;
    }
}
