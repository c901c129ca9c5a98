// Stands in for UnityEngine.AudioSource: keeps what it is set to; playing runs on the frame clock until the clip's end.
namespace UnityEngine
{
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public class AudioSource : Behaviour
    {
        AudioClip playing;
        bool isPlayingRaw, paused;
        float startedAt, startOffset, pausedAt, oneShotEnd = -1f;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool spatialize { get; set; }
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float panStereo { get; set; }
        public UnityEngine.Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        float Elapsed { get { return ((paused ? pausedAt : Time.time) - startedAt) * Mathf.Abs(pitch); } }

        public bool isPlaying
        {
            get
            {
                if (oneShotEnd >= 0f && Time.time < oneShotEnd) return true;
                if (!isPlayingRaw || paused) return false;
                if (playing == null || loop) return playing != null;
                if (startOffset + Elapsed >= playing.length) { isPlayingRaw = false; startOffset = 0f; }
                return isPlayingRaw;
            }
        }

        public float time
        {
            get
            {
                if (!isPlayingRaw || playing == null || playing.length <= 0f) return isPlayingRaw ? 0f : startOffset;
                float t = startOffset + Elapsed;
                return loop ? t % playing.length : Mathf.Min(t, playing.length);
            }
            set
            {
                startOffset = Mathf.Max(0f, value);
                startedAt = paused ? pausedAt : Time.time;
            }
        }

        public int timeSamples
        {
            get { return clip != null ? (int)(time * clip.frequency) : 0; }
            set { time = clip != null && clip.frequency > 0 ? (float)value / clip.frequency : 0f; }
        }

        // Plays from the time set while stopped (as `time = t; Play()` does); a source already playing starts over.
        public void Play()
        {
            bool restart = isPlaying;
            playing = clip;
            isPlayingRaw = clip != null;
            paused = false;
            startedAt = Time.time;
            if (restart || playing == null || startOffset >= playing.length) startOffset = 0f;
            if (playing != null && playing.streamed) { Application.onBeforeRender -= ReadStream; Application.onBeforeRender += ReadStream; }
        }

        // A streamed clip (read through its callback) is read as the engine's audio output reads it: each frame, the frames played.
        void ReadStream()
        {
            if (!this || !isPlayingRaw || playing == null || !playing.streamed) { Application.onBeforeRender -= ReadStream; return; }
            int frames = (int)(Time.deltaTime * playing.frequency * Mathf.Abs(pitch));
            if (!paused && frames > 0) playing.GetData(new float[frames * playing.channels], 0);
        }
        /// <summary>
        /// The delay is ignored and the clip starts at once, whereas Unity delays the start by it.
        /// </summary>
        public void Play(ulong delay) { Play(); }
        public void PlayDelayed(float delay)
        {
            Play();
            startedAt = Time.time + delay;
            startOffset = 0f;
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        /// <summary>
        /// volumeScale is ignored, and the one-shot clip neither replaces clip nor feeds
        /// GetOutputData. It only keeps isPlaying true until its length, divided by the pitch, has
        /// passed. Unity mixes the clip at volume times volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            oneShotEnd = Mathf.Max(oneShotEnd, Time.time + clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));
        }

        public void Stop()
        {
            isPlayingRaw = false;
            paused = false;
            startOffset = 0f;
            oneShotEnd = -1f;
        }

        public void Pause()
        {
            if (!isPlayingRaw || paused) return;
            paused = true;
            pausedAt = Time.time;
        }

        public void UnPause()
        {
            if (!paused) return;
            startedAt += Time.time - pausedAt;
            paused = false;
        }

        // The samples the source is sending now (the clip at its play position, at its volume); silence when it plays nothing.
        public void GetOutputData(float[] samples, int channel)
        {
            System.Array.Clear(samples, 0, samples.Length);
            if (!isPlaying || playing == null || mute || playing.samples == 0) return;
            var frames = new float[samples.Length * playing.channels];
            playing.GetData(frames, (int)(time * playing.frequency));
            int ch = Mathf.Clamp(channel, 0, playing.channels - 1);
            for (int i = 0; i < samples.Length; i++) samples[i] = frames[i * playing.channels + ch] * volume;
        }

        // No spectrum analysis here: the spectrum is silence.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { System.Array.Clear(samples, 0, samples.Length); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length);
        }

        void OnEnable()
        {
            if (playOnAwake && clip != null && !isPlayingRaw) Play();
        }
    }
}
