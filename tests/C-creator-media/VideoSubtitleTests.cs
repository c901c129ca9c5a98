/*
 * Drives AVPro MediaPlayer components through open, pause, seek, close and a path change, and
 * reads what AVProSubtitleClock and HologramSubtitleSource report. Some reads happen in the same
 * frame as the call and some only after engine frames. The clock is polled through
 * GetSubtitlePlaybackState, whose seek flag the tests expect to clear once read. The sources
 * expose activePlayback, activationOrder and Revision, and the order and revision must grow with
 * each new session.
 */
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using VXRL.Subtitles;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: subtitles on AVPro video, through 003's subtitle clock (AVProSubtitleClock) and the
    // hologram video's subtitle source (HologramSubtitleSource).
    public class VideoSubtitleTests : EngineRun
    {
        static MediaPlayer Player(string name, out GameObject go)
        {
            go = new GameObject(name);
            var player = go.AddComponent<MediaPlayer>();
            // Turned on here so the clock test can see that adding the clock turns it off.
            player.SideloadSubtitles = true;
            return player;
        }

        [Fact]
        public void ClockFollowsAnAVProVideoFromStartToClose()
        {
            var player = Player("Hologram", out var go);
            var clock = go.AddComponent<AVProSubtitleClock>();
            Assert.False(player.SideloadSubtitles);
            // Before any media opens, the clock must report an inactive state.
            Assert.False(clock.GetSubtitlePlaybackState().IsActive);

            player.OpenMedia(MediaPathType.AbsolutePathOrURL, "lesson.mp4");
            // Sixty frames at 60 a second give one second of playback, so the reported time must
            // fall between 0.9 and 1.1.
            EngineLoop.Run(60);
            var playing = clock.GetSubtitlePlaybackState();
            Assert.True(playing.IsActive);
            Assert.False(playing.IsPaused);
            Assert.InRange(playing.TimeSeconds, 0.9, 1.1);

            player.Pause();
            // No frame passes between the pause and the read: the clock must see the pause at
            // once.
            Assert.True(clock.GetSubtitlePlaybackState().IsPaused);

            player.CloseMedia();
            var closed = clock.GetSubtitlePlaybackState();
            Assert.False(closed.IsActive);
            // Closing resets the reported time to zero in the same frame.
            Assert.Equal(0d, closed.TimeSeconds);
        }

        [Fact]
        public void ASeekIsReportedOnceAsADiscontinuity()
        {
            var player = Player("Hologram", out var go);
            var clock = go.AddComponent<AVProSubtitleClock>();
            player.OpenMedia(MediaPathType.AbsolutePathOrURL, "lesson.mp4");
            EngineLoop.Run(2);

            player.SeekFast(30);
            // The first read after the seek to 30 s carries the discontinuity; the read after it
            // must not, so one seek is reported only once.
            var first = clock.GetSubtitlePlaybackState();
            Assert.True(first.IsDiscontinuity);
            Assert.Equal(30d, first.TimeSeconds);
            Assert.False(clock.GetSubtitlePlaybackState().IsDiscontinuity);
        }

        [Fact]
        public void SourceBeginsWithPlaybackAndTheNewestSourceIsOrderedLast()
        {
            var first = Player("First", out var firstGo);
            var firstSource = firstGo.AddComponent<HologramSubtitleSource>();
            var second = Player("Second", out var secondGo);
            var secondSource = secondGo.AddComponent<HologramSubtitleSource>();

            first.OpenMedia(MediaPathType.AbsolutePathOrURL, "a.mp4");
            second.OpenMedia(MediaPathType.AbsolutePathOrURL, "b.mp4");
            EngineLoop.Run(1);
            Assert.True(firstSource.activePlayback);
            Assert.True(secondSource.activePlayback);
            // The sources activated in opening order, so the second has the larger
            // activationOrder.
            Assert.True(secondSource.activationOrder > firstSource.activationOrder);

            first.CloseMedia();
            EngineLoop.Run(1);
            Assert.False(firstSource.activePlayback);
            // Closing the first video stops only its own source.
            Assert.True(secondSource.activePlayback);
        }

        [Fact]
        public void SwitchingTheVideoStartsANewSession()
        {
            var player = Player("Hologram", out var go);
            var source = go.AddComponent<HologramSubtitleSource>();
            player.OpenMedia(MediaPathType.AbsolutePathOrURL, "a.mp4");
            EngineLoop.Run(1);
            long order = source.activationOrder;
            uint revision = source.Revision;

            // A new MediaPath assigned without closing still starts a new session: playback stays
            // active while both activationOrder and Revision rise.
            player.MediaPath = new MediaPath("b.mp4", MediaPathType.AbsolutePathOrURL);
            EngineLoop.Run(1);
            Assert.True(source.activePlayback);
            Assert.True(source.activationOrder > order);
            Assert.True(source.Revision > revision);
        }
    }
}
