/*
 * Turns Unity audio into either mono 16-bit PCM WAV bytes or a new mono AudioClip at a fixed rate.
 * The two clip entry points read the clip's interleaved floats, average the channels in ToMono and
 * stretch to the target rate in Resample. They then end in FromSamples for bytes or in ToClip for
 * a clip. Every member is static and keeps no state, so calls need no particular order.
 */
using System;
using System.IO;
using UnityEngine;

namespace BrabeMex.NewAI
{
    /// <summary>
    /// Converts Unity AudioClips to a 16-bit PCM mono WAV byte array.
    /// </summary>
    public static class AiWav
    {
        public const int WhisperSampleRate = 16000;
        public const int PhotonVoiceSampleRate = 24000;

        /// <summary>
        /// Convert an AudioClip into Whisper-optimized mono WAV data.
        /// Clips are downmixed to mono and resampled before PCM16 conversion.
        /// </summary>
        public static byte[] FromClip(AudioClip clip)
        {
            // An empty clip gives null, not an empty WAV.
            if (clip == null || clip.samples <= 0)
                return null;

            // clip.samples counts frames per channel, so 1000 stereo frames need 2000 floats.
            var interleaved = new float[clip.samples * clip.channels];
            clip.GetData(interleaved, 0);

            var whisperSamples = Resample(ToMono(interleaved, clip.channels), clip.frequency, WhisperSampleRate);
            return FromSamples(whisperSamples, WhisperSampleRate, 1);
        }

        /// <summary>
        /// Convert raw float samples into WAV byte data.
        /// </summary>
        public static byte[] FromSamples(float[] samples, int sampleRate, int channels)
        {
            if (samples == null || samples.Length == 0 || sampleRate <= 0 || channels <= 0)
                return null;

            // This makes one short per float whatever channels says, so multi-channel input must
            // already arrive interleaved.
            var pcm = new short[samples.Length];
            for (int i = 0; i < samples.Length; i++)
            {
                // Clamping keeps the cast in range. Scaling by 32767 then truncates toward zero,
                // so 0.5 gives 16383 and -1 gives -32767.
                float sample = Mathf.Clamp(samples[i], -1f, 1f);
                pcm[i] = (short)(sample * short.MaxValue);
            }

            using var stream = new MemoryStream();

            // RIFF header
            WriteString(stream, "RIFF");
            // This is the size of everything after these 8 bytes: 36 more header bytes plus 2 per
            // sample, so 16000 samples give 32036.
            WriteInt(stream, 36 + pcm.Length * 2);
            WriteString(stream, "WAVE");

            // fmt chunk
            WriteString(stream, "fmt ");
            WriteInt(stream, 16);                           // chunk size
            WriteShort(stream, 1);                          // PCM format
            WriteShort(stream, (short)channels);
            WriteInt(stream, sampleRate);
            WriteInt(stream, sampleRate * channels * 2);    // byte rate
            WriteShort(stream, (short)(channels * 2));      // block align
            WriteShort(stream, 16);                         // bits per sample

            // data chunk
            WriteString(stream, "data");
            WriteInt(stream, pcm.Length * 2);

            var pcmBytes = new byte[pcm.Length * 2];
            // Samples go out in host byte order, the same order BitConverter uses for the header
            // fields.
            Buffer.BlockCopy(pcm, 0, pcmBytes, 0, pcmBytes.Length);
            stream.Write(pcmBytes, 0, pcmBytes.Length);

            return stream.ToArray();
        }

        /// <summary>
        /// Build a short-lived local playback clip from received float samples.
        /// </summary>
        public static AudioClip ToClip(float[] samples, int sampleRate)
        {
            if (samples == null || samples.Length == 0 || sampleRate <= 0)
                return null;

            // The clip has one channel and samples.Length frames, so the input must already be
            // mono.
            var clip = AudioClip.Create("utterance", samples.Length, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// Convert a clip into the 24 kHz mono shape expected by Photon Voice.
        /// </summary>
        public static AudioClip ForPhotonVoice(AudioClip clip)
        {
            if (clip == null || clip.samples <= 0)
                return null;

            var interleaved = new float[clip.samples * clip.channels];
            clip.GetData(interleaved, 0);

            var mono = ToMono(interleaved, clip.channels);
            var resampled = Resample(mono, clip.frequency, PhotonVoiceSampleRate);
            return ToClip(resampled, PhotonVoiceSampleRate);
        }

        private static float[] ToMono(float[] interleaved, int channels)
        {
            // Mono input comes back as the same array, not a copy.
            if (channels <= 1)
                return interleaved;

            var frames = interleaved.Length / channels;
            var mono = new float[frames];

            for (int frame = 0; frame < frames; frame++)
            {
                float sum = 0f;
                int offset = frame * channels;
                for (int channel = 0; channel < channels; channel++)
                    sum += interleaved[offset + channel];

                // Stereo frames [0.2, 0.4] and [-1, 1] average to 0.3 and 0. frames counts whole
                // frames only, so a trailing partial one is skipped.
                mono[frame] = sum / channels;
            }

            return mono;
        }

        private static float[] Resample(float[] samples, int fromRate, int toRate)
        {
            // Equal rates or bad input pass through unchanged.
            if (samples == null || samples.Length == 0 || fromRate <= 0 || toRate <= 0 || fromRate == toRate)
                return samples;

            // The length is scaled by the rate ratio and rounded, and never drops below one; for
            // example, 48000 samples taken from 48000 Hz to 16000 Hz give 16000.
            int outputLength = Math.Max(1, (int)Math.Round(samples.Length * (double)toRate / fromRate));
            var output = new float[outputLength];

            // A single input sample has no neighbour to interpolate toward, so it is repeated.
            if (samples.Length == 1)
            {
                for (int i = 0; i < outputLength; i++)
                    output[i] = samples[0];

                return output;
            }

            // This pins the first and last outputs to the first and last inputs; 4 inputs and 7
            // outputs give a scale of 0.5.
            double scale = (samples.Length - 1) / (double)(outputLength - 1);

            for (int i = 0; i < outputLength; i++)
            {
                double sourcePosition = i * scale;
                int sourceIndex = (int)sourcePosition;
                float fraction = (float)(sourcePosition - sourceIndex);

                // At the end, sourceIndex+1 would run past the array. With scale 0.5, output 6
                // lands on index 3 and takes the last sample.
                if (sourceIndex >= samples.Length - 1)
                {
                    output[i] = samples[samples.Length - 1];
                }
                else
                {
                    // Output 1, at position 0.5, is halfway between samples 0 and 1.
                    output[i] = samples[sourceIndex] +
                                (samples[sourceIndex + 1] - samples[sourceIndex]) * fraction;
                }
            }

            return output;
        }

        private static void WriteString(Stream stream, string value)
        {
            var bytes = System.Text.Encoding.ASCII.GetBytes(value);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void WriteInt(Stream stream, int value)
        {
            var bytes = BitConverter.GetBytes(value);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void WriteShort(Stream stream, short value)
        {
            var bytes = BitConverter.GetBytes(value);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
