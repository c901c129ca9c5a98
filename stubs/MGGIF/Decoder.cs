// Stands in for mgGif's Decoder (MG.GIF): walks a GIF's blocks and hands out one Image per frame with its size and
// delay (ms). Pixels are not decoded: CreateTexture gives a blank texture of the frame's size.
using System;
using UnityEngine;

namespace MG.GIF
{
    public class Image
    {
        public int Width, Height;
        public int Delay;

        public Texture2D CreateTexture() => new Texture2D(Width, Height);
    }

    public class Decoder : IDisposable
    {
        readonly byte[] data;
        int pos;
        readonly int width, height;
        int delay;

        public Decoder(byte[] data)
        {
            this.data = data ?? throw new ArgumentNullException(nameof(data));
            if (data.Length < 13 || data[0] != 'G' || data[1] != 'I' || data[2] != 'F') throw new Exception("Not a GIF");
            width = data[6] | data[7] << 8;
            height = data[8] | data[9] << 8;
            pos = 13;
            if ((data[10] & 0x80) != 0) pos += 3 * (1 << ((data[10] & 7) + 1));
        }

        void SkipSubBlocks()
        {
            while (pos < data.Length && data[pos] != 0) pos += data[pos] + 1;
            pos++;
        }

        // The next frame, or null after the last one.
        public Image NextImage()
        {
            while (pos < data.Length)
            {
                byte block = data[pos++];
                if (block == 0x3B) return null;
                if (block == 0x21)
                {
                    byte label = data[pos++];
                    if (label == 0xF9 && pos + 4 < data.Length) delay = (data[pos + 2] | data[pos + 3] << 8) * 10;
                    SkipSubBlocks();
                }
                else if (block == 0x2C)
                {
                    byte flags = data[pos + 8];
                    pos += 9;
                    if ((flags & 0x80) != 0) pos += 3 * (1 << ((flags & 7) + 1));
                    pos++;
                    SkipSubBlocks();
                    return new Image { Width = width, Height = height, Delay = delay };
                }
                else throw new Exception("Bad GIF block");
            }
            return null;
        }

        public void Dispose() { }
    }
}
