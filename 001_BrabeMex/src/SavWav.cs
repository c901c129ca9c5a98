using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Saves an AudioClip as a 16-bit PCM WAV file. A name without a folder is saved under the
/// persistent data folder, and ".wav" is added when the name lacks it.
/// </summary>
public static class SavWav
{
    private const int HeaderSize = 44;

    /// <summary>
    /// With stream the samples are written to the file as they are converted; otherwise the whole
    /// file is built in memory and written at once. Returns false when there is no clip.
    /// </summary>
    public static bool Save(string filename, AudioClip clip, bool stream)
    {
        if (clip == null || string.IsNullOrEmpty(filename))
        {
            return false;
        }
        if (!filename.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
        {
            filename += ".wav";
        }
        string path = Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename);
        string folder = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }

        float[] samples = new float[clip.samples * clip.channels];
        clip.GetData(samples, 0);

        using (Stream target = stream ? (Stream)new FileStream(path, FileMode.Create) : new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(target, System.Text.Encoding.ASCII, true))
            {
                int dataSize = samples.Length * 2;
                writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(HeaderSize - 8 + dataSize);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)clip.channels);
                writer.Write(clip.frequency);
                writer.Write(clip.frequency * clip.channels * 2);
                writer.Write((short)(clip.channels * 2));
                writer.Write((short)16);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
                writer.Write(dataSize);
                foreach (float sample in samples)
                {
                    writer.Write((short)(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue));
                }
            }
            if (!stream)
            {
                File.WriteAllBytes(path, ((MemoryStream)target).ToArray());
            }
        }
        return true;
    }
}
