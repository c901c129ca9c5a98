// Part of the stand-in audio: turns downloaded bytes into an AudioClip. WAV (PCM 8/16/24/32-bit, float) is decoded for real;
// other formats (MP3...) give a silent clip about as long as the bytes would play at 128 kbit/s.
using System;
using System.Text;

namespace UnityEngine
{
    internal static class WavDecoder
    {
        internal static AudioClip Decode(byte[] bytes, string name)
        {
            AudioClip clip = TryWav(bytes, name);
            if (clip != null) return clip;
            const int rate = 44100;
            // Unlike Unity, which decodes such formats, the clip stays silent here; for example,
            // 16000 bytes give 16000 * 8 * 44100 / 128000 = 44100 frames, one second of silence at
            // 44.1 kHz.
            int frames = Math.Max(1, (int)((long)bytes.Length * 8 * rate / 128000));
            return AudioClip.Create(name, frames, 1, rate, false);
        }

        static AudioClip TryWav(byte[] b, string name)
        {
            if (b.Length < 44 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE") return null;
            int format = 0, channels = 0, rate = 0, bits = 0;
            int pos = 12;
            while (pos + 8 <= b.Length)
            {
                string id = Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(b, body);
                    channels = BitConverter.ToUInt16(b, body + 2);
                    rate = BitConverter.ToInt32(b, body + 4);
                    bits = BitConverter.ToUInt16(b, body + 14);
                    if (format == 0xFFFE && size >= 26) format = BitConverter.ToUInt16(b, body + 24);
                }
                else if (id == "data")
                {
                    if (channels <= 0 || rate <= 0 || bits <= 0) return null;
                    int length = Math.Min(size < 0 ? b.Length - body : size, b.Length - body);
                    int width = bits / 8;
                    int count = length / width;
                    int frames = count / channels;
                    if (frames <= 0) return null;
                    var samples = new float[frames * channels];
                    for (int i = 0; i < samples.Length; i++)
                    {
                        int at = body + i * width;
                        if (format == 3 && bits == 32) samples[i] = BitConverter.ToSingle(b, at);
                        else if (bits == 8) samples[i] = (b[at] - 128) / 128f;
                        else if (bits == 16) samples[i] = BitConverter.ToInt16(b, at) / 32768f;
                        else if (bits == 24) samples[i] = ((b[at] | (b[at + 1] << 8) | ((sbyte)b[at + 2] << 16))) / 8388608f;
                        else if (bits == 32) samples[i] = BitConverter.ToInt32(b, at) / 2147483648f;
                        else return null;
                    }
                    var clip = AudioClip.Create(name, frames, channels, rate, false);
                    clip.SetData(samples, 0);
                    return clip;
                }
                pos = body + size + (size & 1);
            }
            return null;
        }
    }
}
