// Stands in for UnityEngine.Video.VideoPlayer: a plain player whose time advances by the frame step times playbackSpeed while playing; no pictures, no sound.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    public sealed partial class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event EventHandler seekCompleted;
        public event ErrorEventHandler errorReceived;

        [SerializeField] VideoClip m_Clip;
        [SerializeField] string m_Url = string.Empty;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] bool m_Looping;
        [SerializeField] float m_PlaybackSpeed = 1f;
        [SerializeField] VideoAudioOutputMode m_AudioOutputMode = VideoAudioOutputMode.Direct;
        readonly Dictionary<ushort, float> volumes = new Dictionary<ushort, float>();
        readonly Dictionary<ushort, bool> mutes = new Dictionary<ushort, bool>();

        double playTime;
        bool preparing, playRequested, seekPending;

        public VideoClip clip { get { return m_Clip; } set { if (m_Clip == value) return; m_Clip = value; Unload(); } }
        public string url { get { return m_Url; } set { if (m_Url == value) return; m_Url = value; Unload(); } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public bool isLooping { get { return m_Looping; } set { m_Looping = value; } }
        public float playbackSpeed { get { return m_PlaybackSpeed; } set { m_PlaybackSpeed = value; } }
        public VideoAudioOutputMode audioOutputMode { get { return m_AudioOutputMode; } set { m_AudioOutputMode = value; } }

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        /// <summary>
        /// Always true here; in Unity it depends on whether the source supports seeking.
        /// </summary>
        public bool canSetTime { get { return true; } }

        // Only a clip tells its length and frame rate; a URL's media is never opened here.
        public double length { get { return m_Clip != null ? m_Clip.length : 0d; } }
        public float frameRate { get { return m_Clip != null ? (float)m_Clip.frameRate : 0f; } }
        public ulong frameCount { get { return (ulong)(length * frameRate); } }

        // Setting the time is a seek: seekCompleted follows on the next frame once prepared.
        public double time
        {
            get { return playTime; }
            set { playTime = length > 0d ? System.Math.Min(System.Math.Max(0d, value), length) : System.Math.Max(0d, value); if (isPrepared) seekPending = true; }
        }
        public long frame
        {
            get { return isPrepared ? (long)(playTime * frameRate) : -1L; }
            set { if (frameRate > 0f) time = value / (double)frameRate; }
        }

        bool HasSource { get { return m_Clip != null || !string.IsNullOrEmpty(m_Url); } }

        public void Prepare()
        {
            if (isPrepared || preparing) return;
            if (!HasSource) { errorReceived?.Invoke(this, "VideoPlayer has no clip or URL to play."); return; }
            preparing = true;
        }

        public void Play()
        {
            if (!HasSource) { errorReceived?.Invoke(this, "VideoPlayer has no clip or URL to play."); return; }
            isPlaying = true; isPaused = false;
            if (!isPrepared) { playRequested = true; Prepare(); return; }
            if (length > 0d && playTime >= length) playTime = 0d;
            started?.Invoke(this);
        }

        public void Pause()
        {
            if (!HasSource) return;
            isPlaying = false; isPaused = true; playRequested = false;
            if (!isPrepared) Prepare();
        }

        public void Stop()
        {
            isPlaying = isPaused = false;
            Unload();
        }

        public void StepForward()
        {
            if (isPrepared && frameRate > 0f) time = playTime + 1d / frameRate;
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume) { volumes[trackIndex] = volume; }
        public void SetDirectAudioMute(ushort trackIndex, bool mute) { mutes[trackIndex] = mute; }
        public bool GetDirectAudioMute(ushort trackIndex) { return mutes.TryGetValue(trackIndex, out bool m) && m; }

        void Unload()
        {
            isPrepared = preparing = playRequested = seekPending = false;
            if (!HasSource) isPlaying = isPaused = false;
            playTime = 0d;
        }

        // ---- the frame loop: players advance after LateUpdate, before the frame ends ----
        static readonly List<VideoPlayer> live = new List<VideoPlayer>();
        static bool hooked;

        static VideoPlayer() { EngineLoop.EngineReset += () => { live.Clear(); hooked = false; }; }

        void OnEnable()
        {
            if (!live.Contains(this)) live.Add(this);
            if (!hooked) { Application.onBeforeRender += Advance; hooked = true; }
            if (m_PlayOnAwake && HasSource && !isPlaying && !isPaused) Play();
        }
        void OnDisable() { live.Remove(this); }

        static void Advance()
        {
            foreach (var p in live.ToArray()) if (p != null) p.Step();
        }

        void Step()
        {
            // Preparation always finishes on the first frame step after it is asked for; in Unity
            // it finishes asynchronously once the media has loaded, which can take many frames.
            if (preparing)
            {
                preparing = false; isPrepared = true;
                prepareCompleted?.Invoke(this);
                if (playRequested && isPlaying) { playRequested = false; started?.Invoke(this); }
                return;
            }
            if (!isPrepared) return;
            if (seekPending) { seekPending = false; seekCompleted?.Invoke(this); }
            if (!isPlaying) return;
            playTime += Time.deltaTime * m_PlaybackSpeed;
            if (length > 0d && playTime >= length)
            {
                if (m_Looping) playTime %= length;
                else { playTime = length; isPlaying = false; }
                loopPointReached?.Invoke(this);
            }
        }
    }
}
