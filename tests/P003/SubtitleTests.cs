/*
 * Tests subtitle display driven by video playback. SubtitleTranslationMap holds timed cues,
 * UnityVideoSubtitleClock reports a VideoPlayer's playback state, and SELSABEXSubtitleManager
 * picks one playback source and shows its current cue on a TMP text, fading an optional caption
 * window. Static helpers build each piece, and a Source binds a clock to a map with a priority.
 * Each test then steps the engine and reads the displayed text, the manager's state or the clock's
 * state.
 */
using System.Collections.Generic;
using SELSABEX.Subtitles;
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace Program.Tests.P003
{
    public class SubtitleTests : EngineRun
    {
        static SubtitleTranslationMap Map(params (double start, double end, string text)[] cues)
        {
            var map = ScriptableObject.CreateInstance<SubtitleTranslationMap>();
            map.videoId = "video";
            map.cues = new SubtitleTranslationMap.Cue[cues.Length];
            for (int i = 0; i < cues.Length; i++)
                map.cues[i] = new SubtitleTranslationMap.Cue { srtNumber = i + 1, translationKey = "key" + i, startSeconds = cues[i].start, endSeconds = cues[i].end, sourceText = cues[i].text };
            return map;
        }

        static VideoPlayer Player(string name, double length, out UnityVideoSubtitleClock clock)
        {
            var go = new GameObject(name);
            var player = go.AddComponent<VideoPlayer>();
            // Only the clip length is set, and the tests rely on it to bound when playback ends.
            player.clip = new VideoClip { length = length };
            clock = go.AddComponent<UnityVideoSubtitleClock>();
            return player;
        }

        static SELSABEXSubtitleManager Manager(out TMP_Text display, params SELSABEXSubtitleManager.PlaybackBinding[] sources)
        {
            var manager = new GameObject("Subtitles").AddComponent<SELSABEXSubtitleManager>();
            // The same text component is returned so that tests can read what the manager shows.
            display = manager.display = new GameObject("Text").AddComponent<TextMeshProUGUI>();
            manager.playbackSources.AddRange(sources);
            return manager;
        }

        static SELSABEXSubtitleManager.PlaybackBinding Source(UnityVideoSubtitleClock clock, SubtitleTranslationMap map, int priority = 0)
        {
            return new SELSABEXSubtitleManager.PlaybackBinding { playbackClock = clock, map = map, priority = priority };
        }

        [Fact]
        public void ManagerShowsTheCueOfThePlayingVideo()
        {
            var player = Player("Video", 4d, out var clock);
            var manager = Manager(out var display, Source(clock, Map((1d, 2d, "<b>Hello</b>"), (2d, 3d, "World"))));
            var changes = new List<string>();
            manager.CueChanged += c => changes.Add(c.SourceText);

            player.Play();
            Assert.True(EngineLoop.RunUntil(() => manager.HasVisibleCue, 120));
            Assert.Equal("<b>Hello</b>", display.text);
            // Rich text stays off, so markup in the source text is displayed literally instead of
            // being rendered.
            Assert.False(display.richText);
            Assert.Equal(0, manager.ActiveSourceIndex);
            Assert.True(EngineLoop.RunUntil(() => display.text == "World", 120));
            Assert.Equal(1, manager.CurrentCue.CueIndex);

            Assert.True(EngineLoop.RunUntil(() => !player.isPlaying, 120));
            // One more frame after the video ends lets the manager clear the cue.
            EngineLoop.Run(1);
            Assert.False(manager.HasVisibleCue);
            Assert.Equal(-1, manager.ActiveSourceIndex);
            // CueChanged is expected to report null between the two cues as well as after the last
            // one.
            Assert.Equal(new[] { "<b>Hello</b>", null, "World", null }, changes);
        }

        [Fact]
        public void VideoClockReportsPlayPauseSeekAndEnd()
        {
            var player = Player("Video", 2d, out var clock);
            Assert.False(clock.GetSubtitlePlaybackState().IsActive);

            player.Play();
            // After 31 frames of playback the clock is expected to read 0.5 seconds, to three
            // decimal places.
            EngineLoop.Run(31);
            var s = clock.GetSubtitlePlaybackState();
            Assert.True(s.IsActive && !s.IsPaused && !s.IsDiscontinuity);
            Assert.Equal(0.5d, s.TimeSeconds, 3);

            player.Pause();
            player.time = 1.5d;
            // Pausing and seeking in the same step must read as both paused and discontinuous. The
            // very next read must no longer report a discontinuity, so the flag lasts for one
            // report only.
            EngineLoop.Run(1);
            s = clock.GetSubtitlePlaybackState();
            Assert.True(s.IsActive && s.IsPaused && s.IsDiscontinuity);
            Assert.Equal(1.5d, s.TimeSeconds);
            Assert.False(clock.GetSubtitlePlaybackState().IsDiscontinuity);

            player.Play();
            Assert.True(EngineLoop.RunUntil(() => !player.isPlaying, 60));
            // Once the video ends by itself, the clock reports inactive.
            Assert.False(clock.GetSubtitlePlaybackState().IsActive);
        }

        [Fact]
        public void VideoClockReportsALoopAsASeek()
        {
            var player = Player("Video", 1d, out var clock);
            player.isLooping = true;
            player.Play();
            // 62 frames run past the one-second length. With looping, the wrap back to the start
            // must read as a discontinuity with time near zero.
            EngineLoop.Run(62);
            var s = clock.GetSubtitlePlaybackState();
            Assert.True(s.IsActive && s.IsDiscontinuity);
            Assert.True(s.TimeSeconds < 0.1d);
        }

        [Fact]
        public void MapFindsCuesByTimeAndByText()
        {
            var map = Map((1d, 2d, "<i>Hi</i>\r\nthere"), (3d, 4d, "Bye"));
            Assert.True(map.TryGetCueAtTime(1.5d, out var cue));
            Assert.Equal(1, cue.srtNumber);
            // 2.5 falls in the gap between the two cues, so nothing is found.
            Assert.False(map.TryGetCueAtTime(2.5d, out _));

            // Normalizing trims outer spaces, strips tags and turns CRLF into LF.
            Assert.Equal("Hi\nthere", SubtitleTranslationMap.NormalizeText(" <i>Hi</i>\r\nthere "));
            // Text lookup tolerates a time slightly past the cue's end: 2.05 still matches the cue
            // ending at 2, 2.1 does not, and a NaN time matches nothing.
            Assert.True(map.TryFindCue("Hi\nthere", 2.05d, out cue));
            Assert.Equal("key0", cue.translationKey);
            Assert.False(map.TryFindCue("Hi\nthere", 2.1d, out _));
            Assert.False(map.TryFindCue("Bye", double.NaN, out _));

            // An edit in place is seen only once the timeline is invalidated.
            map.cues[1].startSeconds = 2.5d;
            // Before invalidation, 2.7 still falls in the old gap between 2 and 3.
            Assert.False(map.TryGetCueAtTime(2.7d, out _));
            map.InvalidateTimeline();
            Assert.True(map.TryGetCueAtTime(2.7d, out cue));
            Assert.Equal("Bye", cue.sourceText);
        }

        [Fact]
        public void MapMatchOfTwoCuesIsAmbiguous()
        {
            var map = Map((1d, 2d, "Yes"), (2d, 3d, "<b>Yes</b>"));
            Assert.True(map.TryFindCue("Yes", 1.5d, out _));
            // At 2.0 both cues normalize to the same text and both are within reach in time, so
            // the match is ambiguous and the out cue is null.
            Assert.False(map.TryFindCue("Yes", 2d, out var cue));
            Assert.Null(cue);
        }

        [Fact]
        public void InvalidTimelineShowsNothingAndIsWarnedOnce()
        {
            var player = Player("Video", 4d, out var clock);
            // Cue 1 runs to 2.5 while cue 2 starts at 2, so the cues overlap and the timeline is
            // invalid.
            var map = Map((1d, 2.5d, "A"), (2d, 3d, "B"));
            var manager = Manager(out var display, Source(clock, map));
            int warnings = 0;
            // Only the overlap warning is counted. Across 100 frames it must be logged once, not
            // once per frame.
            Application.logMessageReceived += (m, st, t) => { if (t == LogType.Warning && m.Contains("cue 2 overlaps cue 1")) warnings++; };

            player.Play();
            EngineLoop.Run(100);
            Assert.False(map.Timeline.IsValid);
            Assert.False(manager.HasVisibleCue);
            Assert.Equal(1, warnings);
        }

        [Fact]
        public void HigherPriorityWinsThenTheLatestStarted()
        {
            var a = Player("A", 10d, out var clockA);
            var b = Player("B", 10d, out var clockB);
            var c = Player("C", 10d, out var clockC);
            // A and B have priority 0, and C has priority 1.
            var manager = Manager(out var display, Source(clockA, Map((0d, 10d, "A"))), Source(clockB, Map((0d, 10d, "B"))), Source(clockC, Map((0d, 10d, "C")), 1));

            c.Play();
            EngineLoop.Run(3);
            a.Play();
            EngineLoop.Run(3);
            // C started first yet still wins over A, because its priority is higher.
            Assert.Equal(2, manager.ActiveSourceIndex);
            Assert.Equal("C", display.text);

            c.Stop();
            EngineLoop.Run(2);
            // With C stopped only A plays. Once B starts as well, B wins as the later started of
            // two equal-priority sources, at index 1.
            Assert.Equal("A", display.text);
            b.Play();
            EngineLoop.Run(3);
            Assert.Equal(1, manager.ActiveSourceIndex);
            Assert.Equal("B", display.text);
        }

        [Fact]
        public void SeekReappliesTheCueAndPauseCanHideIt()
        {
            var player = Player("Video", 4d, out var clock);
            var manager = Manager(out var display, Source(clock, Map((1d, 2d, "Hello"), (2d, 3d, "World"))));
            // With this off, pausing is expected to hide the cue.
            manager.showDuringPause = false;
            int changes = 0;
            manager.CueChanged += c => changes++;

            player.Play();
            Assert.True(EngineLoop.RunUntil(() => display.text == "World", 200));
            // Seeking back into the first cue must replace World with Hello.
            player.time = 1.2d;
            EngineLoop.Run(2);
            Assert.Equal("Hello", display.text);

            changes = 0;
            player.time = 1.5d;
            EngineLoop.Run(2);
            // A seek that stays within the same cue still raises CueChanged twice, because the cue
            // is reapplied.
            Assert.Equal(2, changes);

            player.Pause();
            EngineLoop.Run(1);
            Assert.False(manager.HasVisibleCue);
            // The hidden cue leaves an empty display, and resuming shows the cue again.
            Assert.Equal(string.Empty, display.text);
            player.Play();
            EngineLoop.Run(1);
            Assert.Equal("Hello", display.text);
        }

        [Fact]
        public void CaptionWindowFadesOutAndClosesAfterTheCue()
        {
            var player = Player("Video", 4d, out var clock);
            var manager = Manager(out var display, Source(clock, Map((0.5d, 1d, "Hello"))));
            var window = new GameObject("Window");
            var group = window.AddComponent<CanvasGroup>();
            // The window starts fully transparent so that the fade-in can be observed.
            group.alpha = 0f;
            manager.subtitleWindow = window.transform;
            manager.windowCanvasGroup = group;

            player.Play();
            Assert.True(EngineLoop.RunUntil(() => manager.HasVisibleCue, 60));
            EngineLoop.Run(12);
            // Twelve frames after the cue appears, the fade-in is complete. The group stays
            // non-interactive and does not block raycasts.
            Assert.Equal(1f, group.alpha);
            Assert.True(window.activeSelf);
            Assert.False(group.interactable || group.blocksRaycasts);

            Assert.True(EngineLoop.RunUntil(() => !manager.HasVisibleCue, 60));
            EngineLoop.Run(5);
            // Five frames after the cue ends, the window is still fading. It is deactivated only
            // once alpha reaches zero.
            Assert.True(window.activeSelf && group.alpha > 0f);
            Assert.True(EngineLoop.RunUntil(() => !window.activeSelf, 20));
            Assert.Equal(0f, group.alpha);
        }
    }
}
