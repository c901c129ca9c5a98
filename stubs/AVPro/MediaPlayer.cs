// Stands in for AVPro Video's MediaPlayer and its control interfaces (RenderHeads.Media.AVProVideo): no video is
// decoded here; an opened media plays on a clock that runs with the frames. Its length is an MP4's (its mvhd box), read
// from the local file or fetched from its address; playback stops there. A length that can't be read is 0: it plays
// until paused, stopped or closed.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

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

        double time, duration;
        bool playing, started, subtitlesEnabled, playOnOpen;
        int frames;
        UnityWebRequest fetch;

        void Raise(MediaPlayerEvent.EventType type) => Events?.Invoke(this, type, ErrorCode.None);

        public bool OpenMedia(MediaPathType pathType, string path, bool autoPlay = true) =>
            OpenMedia(new MediaPath(path, pathType), autoPlay);

        public bool OpenMedia(MediaPath path, bool autoPlay = true)
        {
            if (MediaOpened) CloseMedia();
            MediaPath = path;
            MediaOpened = true;
            time = duration = 0;
            frames = 0;
            started = false;
            string file = path.PathType == MediaPathType.RelativeToPersistentDataFolder
                ? System.IO.Path.Combine(Application.persistentDataPath, path.Path) : path.Path;
            // A media at an address opens once it has been fetched.
            if (file.Contains("://"))
            {
                fetch = UnityWebRequest.Get(file);
                fetch.SendWebRequest();
                playOnOpen = autoPlay;
                return true;
            }
            if (System.IO.File.Exists(file)) duration = Mp4Duration(System.IO.File.ReadAllBytes(file));
            Opened(autoPlay);
            return true;
        }

        void Opened(bool autoPlay)
        {
            Raise(MediaPlayerEvent.EventType.FirstFrameReady);
            if (autoPlay) Play();
        }

        // The movie header's duration over its timescale (mvhd in moov; version 1 has 64-bit times), else 0.
        static double Mp4Duration(byte[] data)
        {
            for (long at = 0, end = data.Length; at + 8 <= end;)
            {
                long size = ReadBig(data, at, 4), body = at + 8;
                if (size == 1 && at + 16 <= end) { size = ReadBig(data, at + 8, 8); body += 8; }
                else if (size == 0) size = end - at;
                if (size < body - at || at + size > end) return 0;
                string type = System.Text.Encoding.ASCII.GetString(data, (int)at + 4, 4);
                if (type == "moov") { end = at + size; at = body; continue; }
                if (type == "mvhd" && body + 32 <= end)
                {
                    bool wide = data[body] == 1;
                    long timescale = ReadBig(data, body + (wide ? 20 : 12), 4);
                    long length = ReadBig(data, body + (wide ? 24 : 16), wide ? 8 : 4);
                    return timescale > 0 ? (double)length / timescale : 0;
                }
                at += size;
            }
            return 0;
        }

        static long ReadBig(byte[] data, long at, int count)
        {
            long value = 0;
            for (int i = 0; i < count; i++) value = (value << 8) | data[at + i];
            return value;
        }

        public void CloseMedia()
        {
            if (!MediaOpened) return;
            Raise(MediaPlayerEvent.EventType.Closing);
            MediaOpened = playing = false;
            time = 0;
            fetch = null;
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
            if (fetch != null) { playOnOpen = true; return; }
            playing = true;
            if (!started)
            {
                started = true;
                Raise(MediaPlayerEvent.EventType.Started);
            }
        }

        public void Pause() => playing = playOnOpen = false;

        public void Stop()
        {
            playing = false;
            time = 0;
        }

        public void Rewind() => SeekFast(0);

        /// <summary>
        /// Sets the time exactly and raises FinishedSeeking at once in this stub, where AVPro's
        /// SeekFast goes to the nearest keyframe and reports the seek when it completes.
        /// </summary>
        public void SeekFast(double t)
        {
            time = System.Math.Max(0, duration > 0 ? System.Math.Min(t, duration) : t);
            Raise(MediaPlayerEvent.EventType.FinishedSeeking);
        }

        /// <summary>
        /// Only stores the value here, because no audio plays in this stub. AVPro applies it to the
        /// playing media's audio.
        /// </summary>
        public void SetVolume(float volume) => AudioVolume = volume;

        public double GetCurrentTime() => time;
        public double GetDuration() => duration;
        public bool IsPlaying() => playing;
        public bool IsPaused() => MediaOpened && !playing;
        public bool IsFinished() => MediaOpened && duration > 0 && time >= duration;
        /// <summary>
        /// Always false in this stub. AVPro's players report true while a streamed media is
        /// buffering.
        /// </summary>
        public bool IsBuffering() => false;
        public bool SupportsTextureFrameCount() => true;
        public int GetTextureFrameCount() => frames;
        // A blank frame texture once playback has counted a frame.
        public Texture GetTexture(int index = 0) => frames > 0 ? frameTexture ??= new Texture2D(1, 1) : null;
        Texture2D frameTexture;

        void Update()
        {
            if (fetch != null && fetch.isDone)
            {
                // A failed fetch still opens here, with a length of 0, and raises FirstFrameReady.
                // AVPro reports a load failure through an Error event instead.
                if (fetch.result == UnityWebRequest.Result.Success) duration = Mp4Duration(fetch.downloadHandler.data);
                fetch = null;
                Opened(playOnOpen);
            }
            if (!playing) return;
            time += Time.deltaTime;
            frames++;
            if (duration > 0 && time >= duration)
            {
                time = duration;
                playing = false;
                Raise(MediaPlayerEvent.EventType.FinishedPlaying);
            }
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
