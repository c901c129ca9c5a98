using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Saves an AudioClip as a 16-bit PCM WAV file. A relative name is put under
/// Application.persistentDataPath, and ".wav" is added when the name lacks it.
/// </summary>
public static class SavWav
{
    public static bool Save(string filename, AudioClip clip, bool trim)
    {
        if (!filename.ToLowerInvariant().EndsWith(".wav")) { filename += ".wav"; }
        string path = Path.Combine(Application.persistentDataPath, filename);
        Directory.CreateDirectory(Path.GetDirectoryName(path));

        var samples = new float[clip.samples * clip.channels];
        clip.GetData(samples, 0);

        int start = 0, end = samples.Length;
        if (trim)
        {
            // Drops the silent frames at both ends.
            while (start < end && Mathf.Abs(samples[start]) < 0.001f) { start++; }
            while (end > start && Mathf.Abs(samples[end - 1]) < 0.001f) { end--; }
            start -= start % clip.channels;
            end += (clip.channels - end % clip.channels) % clip.channels;
        }

        using (var writer = new BinaryWriter(File.Create(path)))
        {
            int dataBytes = (end - start) * 2;
            writer.Write(new[] { 'R', 'I', 'F', 'F' });
            writer.Write(36 + dataBytes);
            writer.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)clip.channels);
            writer.Write(clip.frequency);
            writer.Write(clip.frequency * clip.channels * 2);
            writer.Write((short)(clip.channels * 2));
            writer.Write((short)16);
            writer.Write(new[] { 'd', 'a', 't', 'a' });
            writer.Write(dataBytes);
            for (int i = start; i < end; i++)
            {
                writer.Write((short)(Mathf.Clamp(samples[i], -1f, 1f) * short.MaxValue));
            }
        }
        return true;
    }
}
