using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Audio clip trimming, level measurement and sample/byte conversion helpers
/// </summary>
public static class AudioUtils
{
    public const int Frequency = 44100;
    public const int SampleCount = 8192;

    private const float WindowSizeSeconds = 1;
    private const int SampleStep = 800;
    /// <summary>
    /// Equals AverageThreshold times the window count: 0.0001 × 55 = 0.0055. WindowSampleSize is
    /// 44100 / 800 = 55, after integer truncation.
    /// </summary>
    private const float TotalThreshold = AverageThreshold * WindowSampleSize; // the threshold summed level to trigger at
    private const float AverageThreshold = 0.0001f; // the threshold mean level to trigger at
    private const int WindowSampleSize = (int)(Frequency * WindowSizeSeconds / SampleStep);

    public static AudioClip TrimClip(float[] samples)
    {
        // Holds the most recent WindowSampleSize levels.
        var audioWindows = new float[WindowSampleSize];
        var fastLevel = 0f;
        var trimSize = 0;
        // Scans backward in steps of 800, keeping a running sum of the most recent absolute
        // levels, until the sum passes the threshold.
        for (var sampleIndex = samples.Length - 1; sampleIndex >= 0; sampleIndex -= SampleStep)
        {
            fastLevel -= audioWindows[sampleIndex % audioWindows.Length];
            audioWindows[sampleIndex % audioWindows.Length] = Mathf.Abs(samples[sampleIndex]);
            fastLevel += Mathf.Abs(samples[sampleIndex]);

            if (!(fastLevel > TotalThreshold))
                continue;

            // Trim clip to the remaining windows
            trimSize = sampleIndex + WindowSampleSize / 2;
            if (trimSize <= samples.Length)
                break;

            trimSize = samples.Length;
            break;
        }

        // Keeps a single silent sample if the level never crosses the threshold. The clip is mono at 22050
        // Hz, not Frequency.
        trimSize = Math.Max(trimSize, 1);
        var newClip = AudioClip.Create("ReceivedAudio", trimSize, 1, 22050, false);
        var trimmed = new float[trimSize];
        Array.Copy(samples, trimmed, Math.Min(trimSize, samples.Length));
        newClip.SetData(trimmed, 0);
        return newClip;
    }

    // Returns the level of the current location in the given audio clip
    private static readonly float[] Samples = new float[SampleCount];
    
    public static float GetClipLevel(AudioClip clip, int pos)
    {
        if (!clip || pos < 0)
            return 0;

        // Read SampleCount samples starting at `pos`
        clip.GetData(Samples, pos);
        // Reads into a shared static buffer, so this is not safe to call from more than one thread
        // at once.
        return Samples.Sum(Mathf.Abs) / Samples.Length;
    }


    public static float[] ConvertBytesToSamples(byte[] data)
    {
        // Samples are 16-bit little-endian pairs. An odd byte count throws on the last, unpaired
        // byte.
        var samples = new float[data.Length / 2];
        var i = 0;
        var si = 0;
        short block;
        while (i < data.Length)
        {
            var b1 = data[i++];
            var b0 = data[i++];

            // For example, bytes 0x00 0x40 become 0x4000 = 16384, which is 0.5.
            block = (short)((b0 << 8) | b1);
            samples[si] = block / 32768f;
            ++si;
        }

        return samples;
    }

    public static byte[] ConvertSamplesToBytes(float[] samples)
    {
        // The buffer is twice the size needed; only the first samples.Length × 2 bytes are
        // written, and the rest stay zero. The recorders' endSamplesToTrim cuts this tail off.
        var bytes = new byte[samples.Length * 4];
        for (var i = 0; i < samples.Length; i++)
        {
            var dat = BitConverter.GetBytes((short)(samples[i] * short.MaxValue));
            bytes[i * 2] = dat[0];
            bytes[i * 2 + 1] = dat[1];
        }

        return bytes;
    }
}
