using System;
using System.Collections.Generic;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Rule the media tablet's audio casting rests on: an MP3's length is read from its frame
    // headers (past an ID3 tag); a file with no frame is refused, and the tablet then uses Unity's length.
    public class Mp3DurationTests : EngineRun
    {
        // MPEG1 Layer III, 128 kbps, 44100 Hz: 417 bytes a frame (no padding), 1152 samples.
        // MPEG2 Layer III, 64 kbps, 22050 Hz (a voice clip): 208 bytes a frame, 576 samples.
        static byte[] Mp3(int frames, int id3Size, bool mpeg2 = false)
        {
            var bytes = new List<byte>();
            if (id3Size > 0)
            {
                bytes.AddRange(new byte[] { 0x49, 0x44, 0x33, 3, 0, 0, 0, 0, (byte)(id3Size >> 7), (byte)(id3Size & 0x7F) });
                // The tag's body may hold anything, a frame sync too: it is skipped whole.
                var tag = new byte[id3Size];
                tag[0] = 0xFF; tag[1] = 0xFB; tag[2] = 0x90;
                bytes.AddRange(tag);
            }
            for (int i = 0; i < frames; i++)
            {
                var frame = new byte[mpeg2 ? 208 : 417];
                frame[0] = 0xFF; frame[1] = (byte)(mpeg2 ? 0xF3 : 0xFB); frame[2] = (byte)(mpeg2 ? 0x80 : 0x90); frame[3] = 0x64;
                bytes.AddRange(frame);
            }
            return bytes.ToArray();
        }

        [Fact]
        public void LengthIsTheFramesSamplesOverTheRateAfterTheTag()
        {
            double seconds = Mp3Duration.GetDurationSecondsAsync(Mp3(100, 200)).GetAwaiter().GetResult();
            Assert.Equal(100 * 1152 / 44100.0, seconds, 6);

            seconds = Mp3Duration.GetDurationSecondsAsync(Mp3(100, 0, mpeg2: true)).GetAwaiter().GetResult();
            Assert.Equal(100 * 576 / 22050.0, seconds, 6);
        }

        [Fact]
        public void BytesWithoutAFrameAreRefused()
        {
            var ex = Assert.Throws<Exception>(() => Mp3Duration.GetDurationSecondsAsync(new byte[2000]).GetAwaiter().GetResult());
            Assert.Equal("Unable to parse MP3 duration", ex.Message);
        }
    }
}
