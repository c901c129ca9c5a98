using UnityEngine;
using System;
using System.IO;
using System.Text;

namespace BRATAREL
{
    public static class AudioFileHandler
    {
        /// <summary>
        /// Counts up from 0 per session, so earlier files of the same name are overwritten after a
        /// restart.
        /// </summary>
        private static int recordingId = 0;
        /// <summary>
        /// Used only when the clip reports no frequency.
        /// </summary>
        public static int sampleRate = 44100; // Default sample rate, can be changed based on your needs

        /// <summary>
        /// Saves an AudioClip to disk as a WAV
        /// </summary>
        /// <param name="clip">The audio clip to save</param>
        public static void SaveAudioClipToWav(AudioClip clip)
        {
            // Create a unique filename with recording ID in persistent data path
            string filename = Path.Combine(
                Application.persistentDataPath,
                $"recording_{recordingId}.wav"
            );
            // Raised before writing, so a failed write still uses up its number.
            recordingId++;

            // Ensure directory exists
            Directory.CreateDirectory(Path.GetDirectoryName(filename));

            // Convert AudioClip to WAV
            byte[] wavData = ConvertAudioClipToWav(clip);
            File.WriteAllBytes(filename, wavData);

            Debug.Log($"Audio saved to: {filename}");
        }

        /// <summary>
        /// Writes a mono 16-bit header whatever the clip's channel count; only clip.samples values
        /// are read, so with stereo only part of the interleaved data is included.
        /// </summary>
        public static byte[] ConvertAudioClipToWav(AudioClip clip)
        {
            // Convert AudioClip data to 16-bit PCM
            float[] floatData = new float[clip.samples];
            clip.GetData(floatData, 0);
            short[] audioData = new short[floatData.Length];
            for (int i = 0; i < floatData.Length; i++)
            {
                // Input is expected in -1..1; 0.5 gives 16383. Values outside that range wrap
                // around instead of clipping.
                audioData[i] = (short)(floatData[i] * short.MaxValue); // Convert to 16-bit PCM
            }
            
            // Derive sample rate from the clip if not explicitly set
            int sampleRateToUse = (clip.frequency > 0) ? clip.frequency : sampleRate;
            
            // Prepare WAV file in memory
            using (MemoryStream memStream = new MemoryStream())
            {
                // RIFF header
                WriteString(memStream, "RIFF");
                // RIFF size is the 36 header bytes after this field plus the data; 1000 samples
                // give 36 + 2000 = 2036.
                WriteInt(memStream, 36 + audioData.Length * 2);
                WriteString(memStream, "WAVE");

                // fmt chunk
                WriteString(memStream, "fmt ");
                WriteInt(memStream, 16);
                WriteShort(memStream, 1); // Audio format (1 = PCM)
                WriteShort(memStream, 1); // Number of channels (Mono)
                WriteInt(memStream, sampleRateToUse); // Sample rate
                // Byte rate is rate × 2 bytes per mono sample, e.g. 8000 Hz gives 16000.
                WriteInt(memStream, sampleRateToUse * 2); // Byte rate
                WriteShort(memStream, 2); // Block align
                WriteShort(memStream, 16); // Bits per sample

                // data chunk
                WriteString(memStream, "data");
                WriteInt(memStream, audioData.Length * 2);

                // Write audio data
                byte[] byteArray = new byte[audioData.Length * 2];
                Buffer.BlockCopy(audioData, 0, byteArray, 0, byteArray.Length);
                memStream.Write(byteArray, 0, byteArray.Length);

                return memStream.ToArray();
            }
        }

        private static void WriteString(MemoryStream stream, string s)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(s);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void WriteInt(MemoryStream stream, int value)
        {
            // BitConverter uses the machine's byte order; WAV needs little-endian, which common
            // Unity targets use.
            byte[] bytes = BitConverter.GetBytes(value);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void WriteShort(MemoryStream stream, short value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Converts an AudioClip to MP3 format
        /// </summary>
        /// <param name="clip">The audio clip to convert</param>
        /// <returns>Byte array containing WAV formatted audio data</returns>
        public static byte[] ConvertAudioClipToMp3(AudioClip clip)
        {
            // Convert AudioClip data to float array
            float[] floatData = new float[clip.samples * clip.channels];
            clip.GetData(floatData, 0);
            
            // Convert float array to 16-bit PCM
            byte[] pcmData = new byte[floatData.Length * 2]; // 16 bits = 2 bytes per sample
            for (int i = 0; i < floatData.Length; i++)
            {
                short value = (short)(floatData[i] * 32767f);
                byte[] bytes = BitConverter.GetBytes(value);
                pcmData[i * 2] = bytes[0];
                pcmData[i * 2 + 1] = bytes[1];
            }
            
            // WAV header
            byte[] mp3Header = new byte[44];
            
            int chunkSize = pcmData.Length + 36;
            int sampleRate = clip.frequency;
            short channels = (short)clip.channels;
            
            // RIFF header
            Encoding.ASCII.GetBytes("RIFF").CopyTo(mp3Header, 0);
            BitConverter.GetBytes(chunkSize).CopyTo(mp3Header, 4);
            Encoding.ASCII.GetBytes("WAVE").CopyTo(mp3Header, 8);
            
            // fmt chunk
            Encoding.ASCII.GetBytes("fmt ").CopyTo(mp3Header, 12);
            BitConverter.GetBytes(16).CopyTo(mp3Header, 16);
            BitConverter.GetBytes((short)1).CopyTo(mp3Header, 20);
            BitConverter.GetBytes(channels).CopyTo(mp3Header, 22);
            BitConverter.GetBytes(sampleRate).CopyTo(mp3Header, 24);
            // With 2 channels at 44100 Hz: 44100 × 2 × 2 = 176400 bytes per second, block align 4.
            BitConverter.GetBytes(sampleRate * channels * 2).CopyTo(mp3Header, 28);
            BitConverter.GetBytes((short)(channels * 2)).CopyTo(mp3Header, 32);
            BitConverter.GetBytes((short)16).CopyTo(mp3Header, 34);
            
            // data chunk
            Encoding.ASCII.GetBytes("data").CopyTo(mp3Header, 36);
            BitConverter.GetBytes(pcmData.Length).CopyTo(mp3Header, 40);
            
            // Combine header and PCM data
            byte[] mp3Data = new byte[mp3Header.Length + pcmData.Length];
            mp3Header.CopyTo(mp3Data, 0);
            pcmData.CopyTo(mp3Data, mp3Header.Length);
            
            Debug.LogWarning("MP3 conversion not implemented. Returning WAV format instead. Please add a third-party MP3 encoding library.");
            
            return mp3Data; // WAV format data
        }
    }
}
