using System.Collections.Generic;
using UnityEngine;

namespace BrabeMex.NewAI
{
    /// <summary>
    /// Reads the microphone and remembers where it has got to, so each read returns
    /// only the audio written since the last one. When the Unity microphone is shared,
    /// the shared capture is read instead of opening the device a second time.
    /// </summary>
    public class AiMicrophoneCapture : MonoBehaviour
    {
        [SerializeField] private int sampleRate = 24000;
        [SerializeField] private int bufferSeconds = 10;

        private AudioClip clip;
        private string deviceName;
        private float[] buffer;
        private int lastRead;
        private bool usingSharedMic;
        private bool monitoring;

        public int Frequency { get; private set; } = 24000;
        public bool IsMonitoring => monitoring && clip != null;

        public void Begin()
        {
            if (monitoring)
            {
                return;
            }

            if (PhotonVoiceFixer.UsesSharedUnityMic && TryAttachShared())
            {
                return;
            }

            StartPrivate();
        }

        public void End()
        {
            if (!monitoring)
            {
                return;
            }

            // A shared device is left running for its owner.
            if (!usingSharedMic && !string.IsNullOrEmpty(deviceName))
            {
                Microphone.End(deviceName);
            }

            clip = null;
            deviceName = null;
            buffer = null;
            usingSharedMic = false;
            monitoring = false;
            lastRead = 0;
        }

        /// <summary>
        /// Root mean square of the most recent audio.
        /// </summary>
        public float GetVolume()
        {
            if (!IsMonitoring)
            {
                return 0f;
            }

            int position = ReadPosition();

            if (position < 0 || buffer == null || buffer.Length == 0)
            {
                return 0f;
            }

            clip.GetData(buffer, 0);

            // Covers the last tenth of a second, for example 2400 samples at 24000 Hz, sampled
            // every fourth one.
            int windowSamples = Mathf.Min(Frequency / 10, buffer.Length);

            if (windowSamples <= 0)
            {
                return 0f;
            }

            float sum = 0f;
            int counted = 0;

            // Stepping by four keeps the read cheap.
            for (int i = 0; i < windowSamples; i += 4)
            {
                // Walks backward from the write head and wraps around the start of the ring
                // buffer.
                int index = (position - i + buffer.Length) % buffer.Length;
                float sample = buffer[index];
                sum += sample * sample;
                counted++;
            }

            if (counted <= 0)
            {
                return 0f;
            }

            return Mathf.Sqrt(sum / counted);
        }

        /// <summary>
        /// Skips everything written so far, so the next read starts from here.
        /// </summary>
        public void Mark()
        {
            lastRead = Mathf.Max(0, ReadPosition());
        }

        /// <summary>
        /// Copies the audio written since the last read, and moves the read point
        /// to where there is nothing written yet.
        /// </summary>
        public void AppendNewSamples(List<float> destination)
        {
            if (!IsMonitoring || destination == null || buffer == null)
            {
                return;
            }

            int position = ReadPosition();

            if (position < 0)
            {
                return;
            }

            clip.GetData(buffer, 0);

            int length = buffer.Length;
            int index = lastRead;
            int safety = 0;

            // The safety counter caps a read at one full buffer, so a wrapped read cannot loop
            // forever.
            while (index != position && safety < length)
            {
                destination.Add(buffer[index]);
                index = (index + 1) % length;
                safety++;
            }

            // After more than one buffer length of time without a read, older audio has already
            // been overwritten and is lost.
            lastRead = position;
        }

        private bool TryAttachShared()
        {
            SharedUnityMicrophoneCapture shared = SharedUnityMicrophoneCapture.Instance;

            if (shared == null || !shared.EnsureStarted() || shared.Clip == null)
            {
                return false;
            }

            clip = shared.Clip;
            deviceName = shared.DeviceName;
            Frequency = shared.Frequency > 0 ? shared.Frequency : sampleRate;
            buffer = new float[clip.samples];
            usingSharedMic = true;
            monitoring = true;
            // Starts from the shared device's current position, so earlier audio from that device
            // is skipped.
            lastRead = shared.GetPosition();

            return true;
        }

        private void StartPrivate()
        {
            if (Microphone.devices.Length == 0)
            {
                return;
            }

            deviceName = Microphone.devices[0];
            // Opens the first device as a looping ring buffer of bufferSeconds.
            clip = Microphone.Start(deviceName, true, bufferSeconds, sampleRate);

            if (clip == null)
            {
                return;
            }

            Frequency = clip.frequency > 0 ? clip.frequency : sampleRate;
            buffer = new float[clip.samples];
            usingSharedMic = false;
            monitoring = true;
            lastRead = 0;
        }

        private int ReadPosition()
        {
            if (usingSharedMic && SharedUnityMicrophoneCapture.Instance != null)
            {
                return SharedUnityMicrophoneCapture.Instance.GetPosition();
            }

            if (string.IsNullOrEmpty(deviceName))
            {
                return -1;
            }

            return Microphone.GetPosition(deviceName);
        }
    }
}
