// Stands in for AVPro Video's MediaPlayer and its control interfaces (RenderHeads.Media.AVProVideo): no video is
// decoded here; an opened media plays on a clock that runs with the frames. Its length is not known (0), so it plays
// until paused, stopped or closed.
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum MediaPathType { AbsolutePathOrURL, RelativeToPersistentDataFolder }

    public enum ErrorCode { None, LoadFailed }

    [System.Serializable]
    public class MediaPath
    {
        public string Path;
        public MediaPathType PathType;

        public MediaPath() { }
        public MediaPath(string path, MediaPathType pathType) { Path = path; PathType = pathType; }
    }

    [System.Serializable]
    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType { Started, FirstFrameReady, FinishedPlaying, Closing, Error, Stalled, Unstalled, FinishedSeeking }
    }

    public interface IMediaControl
    {
        void Play();
        void Pause();
        void Rewind();
        void SeekFast(double time);
        void SetVolume(float volume);
        double GetCurrentTime();
        bool IsPlaying();
        bool IsPaused();
        bool IsFinished();
        bool IsBuffering();
    }

    public interface IMediaInfo
    {
        double GetDuration();
    }

    public interface ITextureProducer
    {
        bool SupportsTextureFrameCount();
        int GetTextureFrameCount();
        Texture GetTexture(int index = 0);
    }

    public interface IMediaSubtitles { }

    public class MediaPlayer : MonoBehaviour, IMediaControl, IMediaInfo, ITextureProducer, IMediaSubtitles
    {
        public MediaPath MediaPath = new MediaPath();
        public MediaPath SubtitlePath = new MediaPath();
        public bool SideloadSubtitles;
        public float AudioVolume = 1f;
        public MediaPlayerEvent Events = new MediaPlayerEvent();

        public bool MediaOpened { get; private set; }
        public IMediaControl Control => this;
        public IMediaInfo Info => this;
        public ITextureProducer TextureProducer => this;
        public IMediaSubtitles Subtitles => MediaOpened && subtitlesEnabled ? this : null;

        double time;
        bool playing, started, subtitlesEnabled;
        int frames;

        void Raise(MediaPlayerEvent.EventType type) => Events?.Invoke(this, type, ErrorCode.None);

        public bool OpenMedia(MediaPathType pathType, string path, bool autoPlay = true) =>
            OpenMedia(new MediaPath(path, pathType), autoPlay);

        public bool OpenMedia(MediaPath path, bool autoPlay = true)
        {
            if (MediaOpened) CloseMedia();
            MediaPath = path;
            MediaOpened = true;
            time = 0;
            frames = 0;
            started = false;
            Raise(MediaPlayerEvent.EventType.FirstFrameReady);
            if (autoPlay) Play();
            return true;
        }

        public void CloseMedia()
        {
            if (!MediaOpened) return;
            Raise(MediaPlayerEvent.EventType.Closing);
            MediaOpened = playing = false;
            time = 0;
        }

        public bool EnableSubtitles(MediaPath path)
        {
            SubtitlePath = path;
            subtitlesEnabled = path != null && !string.IsNullOrEmpty(path.Path);
            return subtitlesEnabled;
        }

        public void DisableSubtitles() => subtitlesEnabled = false;

        public void Play()
        {
            if (!MediaOpened) return;
            playing = true;
            if (!started)
            {
                started = true;
                Raise(MediaPlayerEvent.EventType.Started);
            }
        }

        public void Pause() => playing = false;

        public void Stop()
        {
            playing = false;
            time = 0;
        }

        public void Rewind() => SeekFast(0);

        public void SeekFast(double t)
        {
            time = System.Math.Max(0, t);
            Raise(MediaPlayerEvent.EventType.FinishedSeeking);
        }

        public void SetVolume(float volume) => AudioVolume = volume;

        public double GetCurrentTime() => time;
        public double GetDuration() => 0;
        public bool IsPlaying() => playing;
        public bool IsPaused() => MediaOpened && !playing;
        public bool IsFinished() => false;
        public bool IsBuffering() => false;
        public bool SupportsTextureFrameCount() => true;
        public int GetTextureFrameCount() => frames;
        // A blank frame texture once playback has counted a frame.
        public Texture GetTexture(int index = 0) => frames > 0 ? frameTexture ??= new Texture2D(1, 1) : null;
        Texture2D frameTexture;

        void Update()
        {
            if (!playing) return;
            time += Time.deltaTime;
            frames++;
        }
    }

    // Shows a MediaPlayer's video on a mesh: nothing is drawn here.
    public class ApplyToMesh : MonoBehaviour
    {
        public MediaPlayer Player;
        public Renderer MeshRenderer;

        public void ForceUpdate() { }
    }
}
