/*
 * Estimates an MP3's play time by walking its Layer III frame headers in memory, summing the
 * samples per frame and dividing by the sample rate. An ID3 tag at the start is skipped first,
 * bytes that don't form a valid header are stepped over one at a time, and the loop yields a frame
 * after every 5000 frames.
 */
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

public static class Mp3Duration
{
    public static async Task<double> GetDurationSecondsAsync(byte[] mp3Bytes)
    {
        using var ms = new MemoryStream(mp3Bytes);
        using var br = new BinaryReader(ms);

        // Skip ID3 tag
        if (mp3Bytes.Length > 10 && mp3Bytes[0] == 0x49 && mp3Bytes[1] == 0x44 && mp3Bytes[2] == 0x33)
        {
            // The tag size uses 7 bits per byte: size bytes 0, 0, 2, 1 give (2 << 7) | 1 = 257, so
            // reading starts at 267, past the 10-byte header.
            int tagSize = (mp3Bytes[6]&0x7F)<<21 | (mp3Bytes[7]&0x7F)<<14 | (mp3Bytes[8]&0x7F)<<7 | (mp3Bytes[9]&0x7F);
            ms.Position = 10 + tagSize;
        }
        else
        {
            ms.Position = 0;
        }

        long totalSamples = 0;
        int sampleRate = 0;
        int frameCount = 0;

        while (ms.Position + 4 < ms.Length)
        {
            // Header bytes are read big-endian; on a mismatch the position steps back three, so
            // the next try starts one byte later.
            uint header = (uint)br.ReadByte() << 24 | (uint)br.ReadByte() << 16 | (uint)br.ReadByte() << 8 | br.ReadByte();

            // Validate MP3 frame
            if ((header & 0xFFE00000) != 0xFFE00000){ ms.Position -= 3; continue; }

            int version = (int)(header >> 19) & 3;
            int layer = (int)(header >> 17) & 3;
            int bitrateIndex = (int)(header >> 12) & 15;
            int sampleRateIndex = (int)(header >> 10) & 3;
            int padding = (int)(header >> 9) & 1;

            if (layer != 1 || sampleRateIndex == 3 || bitrateIndex == 15){ ms.Position -= 3; continue; }

            int[,] bitrateTable = {
                {0,32,40,48,56,64,80,96,112,128,160,192,224,256,320}, // MPEG1
                {0,8,16,24,32,40,48,56,64,80,96,112,128,144,160}    // MPEG2/2.5
            };
            int[] sampleRateTable = {44100, 48000, 32000};
            int[] sampleRateTable2 = {22050, 24000, 16000};
            int[] sampleRateTable25 = {11025, 12000, 8000};

            int bitrate = 0;
            if (version == 3) { bitrate = bitrateTable[0, bitrateIndex] * 1000; sampleRate = sampleRateTable[sampleRateIndex]; }
            else if (version == 2) { bitrate = bitrateTable[1, bitrateIndex] * 1000; sampleRate = sampleRateTable2[sampleRateIndex]; }
            else if (version == 0) { bitrate = bitrateTable[1, bitrateIndex] * 1000; sampleRate = sampleRateTable25[sampleRateIndex]; }

            if (bitrate == 0 || sampleRate == 0) { ms.Position -= 3; continue; }

            int samplesPerFrame = (version == 3) ? 1152 : 576;
            // Integer length in bytes: 128 kbps MPEG1 at 44100 Hz gives 144 × 128000 / 44100 =
            // 417, plus padding.
            int frameLength = (((version == 3) ? 144 : 72) * bitrate / sampleRate) + padding;

            totalSamples += samplesPerFrame;

            if (frameLength <= 0) { ms.Position -= 3; continue; }
            // The four header bytes are already consumed, so only the rest of the frame is
            // skipped.
            ms.Position += frameLength - 4;

            // Await periodically to prevent UI freeze
            frameCount++;
            if (frameCount % 5000 == 0)
                await Awaitable.NextFrameAsync();
        }

        if (sampleRate == 0 || totalSamples == 0)
            throw new System.Exception("Unable to parse MP3 duration");

        // sampleRate is taken from the last valid frame, so 1000 MPEG1 frames at 44100 Hz come to
        // 1152000 / 44100 ≈ 26.1 seconds.
        return (double)totalSamples / sampleRate;
    }
}
