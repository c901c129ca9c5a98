// Stands in for UnityEngine.AudioClip: a named buffer of real samples (frames x channels) at a frequency.
using System;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        float[] data = new float[0];
        PCMReaderCallback reader;

        AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }
        public bool LoadAudioData() { return true; }
        internal bool streamed { get { return reader != null; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return Create(name, lengthSamples, channels, frequency, stream, null, null);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
        {
            return Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (channels <= 0) throw new ArgumentException("Number of channels in the audio clip must be greater than 0.");
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0.");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0.");
            // The stream flag and the position callback are ignored, and a reader is kept for any
            // clip; GetData calls it. In Unity, a clip that is not streamed calls the reader
            // during Create to fill its data, and the position callback runs when playback seeks.
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                data = new float[lengthSamples * channels],
                reader = pcmreadercallback
            };
        }

        // Reads data.Length values from frame offsetSamples on, wrapping round the clip's end as the engine does.
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || this.data.Length == 0) return false;
            if (reader != null) { reader(data); return true; }
            int start = ((offsetSamples * channels) % this.data.Length + this.data.Length) % this.data.Length;
            for (int i = 0; i < data.Length; i++) data[i] = this.data[(start + i) % this.data.Length];
            return true;
        }

        // Writes data from frame offsetSamples on, wrapping round the clip's end.
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || this.data.Length == 0) return false;
            int start = ((offsetSamples * channels) % this.data.Length + this.data.Length) % this.data.Length;
            int n = Math.Min(data.Length, this.data.Length);
            for (int i = 0; i < n; i++) this.data[(start + i) % this.data.Length] = data[i];
            return true;
        }
    }
}
