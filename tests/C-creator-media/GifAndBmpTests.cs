/*
 * Tests the GIF player's frame timing, pause, seeking and input check, and the BMP image's
 * conversion to a texture. Gif builds a GIF from square blank textures and one delay per frame.
 */
using System.Collections.Generic;
using BrabeMex.GIF;
using TELVOZO.Image.BMP;
using UnityEngine;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: play GIFs and BMP images on the media screens.
    public class GifAndBmpTests : EngineRun
    {
        static GIF Gif(params (int size, float delay)[] frames)
        {
            var textures = new List<Texture2D>();
            var delays = new List<float>();
            foreach (var (size, delay) in frames)
            {
                textures.Add(new Texture2D(size, size));
                delays.Add(delay);
            }
            return new GIF(textures, delays);
        }

        [Fact]
        public void GifPlayerStepsThroughFramesByTheirDelaysAndLoops()
        {
            Time.timeScale = 3f; // 0.05 s a frame
            var player = new GameObject("GIF").AddComponent<GIFPlayer>();
            player.SetGIF(Gif((8, 0.12f), (16, 0.22f), (8, 0.12f)));
            Assert.Equal(8, player.targetTexture.width);

            // At 0.05 s a frame, the switches fall at 0.15 s (past 0.12), 0.35 s (past 0.12 + 0.22
            // = 0.34) and 0.50 s (past 0.46, one whole loop), so time beyond each delay must carry
            // into the next; the target texture takes each frame's size.
            EngineLoop.Run(2);
            Assert.Equal(0, player.CurrentFrame);
            EngineLoop.Run(1);
            Assert.Equal(1, player.CurrentFrame);
            Assert.Equal(16, player.targetTexture.width);
            EngineLoop.Run(4);
            Assert.Equal(2, player.CurrentFrame);
            EngineLoop.Run(3);
            Assert.Equal(0, player.CurrentFrame);
        }

        [Fact]
        public void PausedGifHoldsItsFrameAndSetFrameIgnoresOutOfRange()
        {
            var player = new GameObject("GIF").AddComponent<GIFPlayer>();
            player.SetGIF(Gif((4, 0.1f), (4, 0.1f)));
            // While paused, ten frames leave it on frame 0; SetFrame still seeks, and 5, past the
            // last index 1, is ignored.
            player.SetPaused(true);
            EngineLoop.Run(10);
            Assert.Equal(0, player.CurrentFrame);

            player.SetFrame(1);
            player.SetFrame(5);
            Assert.Equal(1, player.CurrentFrame);
        }

        [Fact]
        public void GifWhoseDelaysDoNotMatchItsFramesIsRejected()
        {
            var player = new GameObject("GIF").AddComponent<GIFPlayer>();
            var gif = Gif((4, 0.1f), (4, 0.1f));
            // Two frames with one delay no longer match, so nothing is loaded.
            gif.Delays.RemoveAt(1);
            player.SetGIF(gif);
            Assert.Null(player.LoadedGif);
        }

        [Fact]
        public void BmpImageBecomesATextureOfItsPixels()
        {
            var image = new BMPImage { info = new BitmapInfoHeader { width = 2, height = -2 } };
            image.imageData = new Color32[] { new Color32(255, 0, 0, 255), new Color32(0, 255, 0, 255), new Color32(0, 0, 255, 255), new Color32(255, 255, 255, 255) };

            // The height of -2 still gives a 2×2 texture; pixel (0, 1) is column 0 of row 1, the
            // third colour in the array.
            Texture2D texture = image.ToTexture2D();

            Assert.Equal(2, texture.width);
            Assert.Equal(2, texture.height);
            Assert.Equal(new Color32(0, 0, 255, 255), (Color32)texture.GetPixel(0, 1));
        }
    }
}
