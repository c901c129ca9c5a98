/*
 * Wraps a Unity VideoPlayer found on this object or a child and reports playback through
 * UnityEvents. A private state of Paused, Playing or Complete decides which events Play and Pause
 * raise, so repeated calls do not fire them again. The loop-point callback moves a non-looping
 * clip to Complete. Each frame it broadcasts the playback fraction, and after a seek it keeps
 * doing so for a few frames even when not playing. Subclasses extend setup and per-frame work
 * through BuildOnAwake and RunOnUpdate.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

public class VideoPlayerWrapper : MonoBehaviour
{
    [Tooltip("Sets the default video clip for the player.")]
    [SerializeField]
    private VideoClip _videoClip = default;

    [Tooltip("Whether video plays on awake.")]
    [SerializeField]
    private bool _playOnAwake = default;

    [Tooltip("Default looping behavior.")]
    [SerializeField]
    private bool _looping = default;

    [Tooltip("Whether wrapper allows external control of video player.")]
    [SerializeField]
    private bool _allowExternals = default;

    protected VideoPlayer videoPlayer = null;

    [Tooltip("Is invoked any time a clip is started, unpaused, or restarted manually, including initial load of play-on-awake clips. Is not invoked on looping clip completion.")]
    public UnityEvent OnPlay = new UnityEvent();

    [Tooltip("Is invoked when manually pausing, and when a non play-on-awake clip loads. Also invokes on non-looping clip completion.")]
    public UnityEvent OnPause = new UnityEvent();

    [Tooltip("Is invoked on manual restarts, playing again at end of clip, and on looping clip completion.")]
    public UnityEvent OnRestart = new UnityEvent();

    [Tooltip("Is invoked on manual restarts, playing again at end of clip, and on looping clip completion. Sends normalized seek time.")]
    public UnityEvent<float> OnSeekTimeChange = new UnityEvent<float>();

    [Tooltip("Is invoked when a video clip is set.")]
    public UnityEvent OnChangeClip = new UnityEvent();

    [Tooltip("Is invoked when a non-looping clip completes.")]
    public UnityEvent OnClipComplete = new UnityEvent();

    [Tooltip("Is invoked when a looping clip completes.")]
    public UnityEvent OnLoop = new UnityEvent();

    [Tooltip("Is invoked when audio is muted. Is not invoked if audio is already muted.")]
    public UnityEvent OnMute = new UnityEvent();

    [Tooltip("Is invoked when audio is unmuted. Is not invoked if audio is already unmuted.")]
    public UnityEvent OnUnMute = new UnityEvent();

    public float SeekTime
    {
        get { return GetSeekTime(); }
        set { SetSeekTime(value); }
    }
    public float SeekTimeFraction
    {
        get { return GetSeekFraction(); }
        set { SetSeekFraction(value); }
    }

    /// <summary>
    /// Complete is only entered from the loop-point callback for a non-looping clip.
    /// </summary>
    private enum VideoState { Paused, Playing, Complete }

    private VideoState _videoState;
    private float _seekFraction;

    private void Awake()
    {
        BuildOnAwake();
    }

    private void Update()
    {
        RunOnUpdate();
    }

    protected virtual void BuildOnAwake()
    {
        videoPlayer = GetComponent<VideoPlayer>();

        if (videoPlayer == null)
        {
            videoPlayer = GetComponentInChildren<VideoPlayer>();
        }

        if (videoPlayer == null)
        {
            Debug.LogError("VideoPlayerWrapper could not find VideoPlayer component in self or children. VideoPlayer component should be attached to the VideoPlayerWrapper object or a child of the VideoPlayerWrapper object.");
            return;
        }

        videoPlayer.clip = _videoClip;
        videoPlayer.loopPointReached += _videoPlayer_loopPointReached;

        // Without a default clip the state keeps its default, Paused, and no event fires.
        if (_videoClip != null)
        {
            videoPlayer.playOnAwake = _playOnAwake;
            videoPlayer.isLooping = _looping;

            if (_playOnAwake)
            {
                // The state is first set to the opposite so that Play or Pause sees a change and
                // raises OnPlay or OnPause for the initial load.
                _videoState = VideoState.Paused;
                Play();
            }
            else
            {
                _videoState = VideoState.Playing;
                Pause();
            }
        }
    }

    /// <summary>
    /// Frames still left to broadcast the seek fraction while not playing; each seek adds 2.
    /// </summary>
    private int _invokeSeekFor = 0;

    protected virtual void RunOnUpdate()
    {
        // With a clip that has frames this fires every frame in any state, so the branches below
        // add a second call rather than being the only source.
        if (videoPlayer.frameCount > 0)
        {
            OnSeekTimeChange.Invoke(GetSeekFraction());
        }

        if (_videoState == VideoState.Playing)
        {
            OnSeekTimeChange.Invoke(GetSeekFraction());
        }
        else if (_invokeSeekFor > 0)
        {
            OnSeekTimeChange.Invoke(GetSeekFraction());
            _invokeSeekFor--;
        }
    }

    public void SwitchToNewClip(VideoClip clip)
    {
        // Pausing first turns a playing state into Paused and raises OnPause before the swap.
        Pause();
        videoPlayer.clip = clip;
        OnChangeClip.Invoke();
    }

    private void SetSeekTime(float timeStamp)
    {
        if (timeStamp < 0) timeStamp = 0;
        // Clamped to [0, length], e.g. 120 on a 90 s clip seeks to 90. A Complete clip stays
        // Complete there but becomes Paused at any earlier time.
        if (timeStamp > videoPlayer.length) timeStamp = (float)videoPlayer.length;

        if (_videoState == VideoState.Complete && timeStamp < (float)videoPlayer.length)
        {
            _videoState = VideoState.Paused;
        }

        videoPlayer.time = timeStamp;
        videoPlayer.Prepare();

        _invokeSeekFor += 2;
    }



    private void SetSeekFraction(float timeFrac)
    {
        // E.g. 0.25 on an 80 s clip seeks to 20 s; values outside 0 to 1 are clamped first.
        timeFrac = Mathf.Clamp01(timeFrac);

        SetSeekTime(timeFrac * (float)videoPlayer.length);
    }

    public void Play()
    {
        videoPlayer.Play();

        // A finished clip is rewound: Restart leaves the state Paused, so the nested Play takes
        // the Paused branch and raises OnPlay, and this branch raises it again.
        if (_videoState == VideoState.Complete)
        {
            Restart();
            Play();
            OnPlay.Invoke();
        }
        else if (_videoState == VideoState.Paused)
        {
            _videoState = VideoState.Playing;
            OnPlay.Invoke();
        }
    }

    public void Pause()
    {
        // The player is paused on every call, but OnPause fires only when leaving Playing.
        videoPlayer.Pause();

        if (_videoState == VideoState.Playing)
        {
            _videoState = VideoState.Paused;
            OnPause.Invoke();
        }
    }

    public void Restart()
    {
        Pause();
        SetSeekTime(0.0f);
        OnRestart.Invoke();
        // Set after Pause and SetSeekTime so a Complete clip also ends up Paused; with
        // SetSeekTime's 2 this gives 4 extra seek broadcasts.
        _videoState = VideoState.Paused;
        _invokeSeekFor += 2;
    }

    public void SetMute(bool isMuted)
    {
        // Only audio track 0 is read and set; the events fire only when the mute state actually
        // changes.
        if (videoPlayer.GetDirectAudioMute(0) != isMuted)
        {
            if (isMuted)
            {
                OnMute.Invoke();
            }
            else
            {
                OnUnMute.Invoke();
            }
        }

        videoPlayer.SetDirectAudioMute(0, isMuted);
    }

    public void SetVolume(float volume)
    {
        videoPlayer.SetDirectAudioVolume(0, Mathf.Clamp01(volume));
    }

    public void SetLooping(bool isLooping)
    {
        videoPlayer.isLooping = isLooping;
        _looping = isLooping;
    }

    private float GetSeekFraction()
    {
        // Time over length, e.g. 30 s of 120 s gives 0.25; a length of 0 gives NaN or infinity.
        _seekFraction = (float)(videoPlayer.time / videoPlayer.length);
        return _seekFraction;
    }

    private float GetSeekTime()
    {
        return (float)videoPlayer.time;
    }

    private void _videoPlayer_loopPointReached(VideoPlayer source)
    {
        // A looping clip keeps playing, so its state stays Playing; only a non-looping clip
        // becomes Complete, which makes the next Play restart it.
        if (_looping)
        {
            OnRestart.Invoke();
            OnLoop.Invoke();
        }
        else
        {
            _videoState = VideoState.Complete;
            OnClipComplete.Invoke();
            OnPause.Invoke();
        }
    }
}
