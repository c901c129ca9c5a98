using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: video playback (VideoPlayerWrapper over the VideoPlayer): play and pause report only
    // real changes, a finished clip restarts on the next play, mute reports only a change.
    public class VideoPlayerWrapperTests : EngineRun
    {
        static VideoPlayerWrapper Wrapper(double seconds, List<string> log, out VideoPlayer player)
        {
            var go = new GameObject("Video");
            go.SetActive(false);
            player = go.AddComponent<VideoPlayer>();
            var wrapper = go.AddComponent<VideoPlayerWrapper>();
            typeof(VideoPlayerWrapper).GetField("_videoClip", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(wrapper, new VideoClip { length = seconds });
            wrapper.OnPlay.AddListener(() => log.Add("play"));
            wrapper.OnPause.AddListener(() => log.Add("pause"));
            wrapper.OnRestart.AddListener(() => log.Add("restart"));
            wrapper.OnClipComplete.AddListener(() => log.Add("complete"));
            wrapper.OnMute.AddListener(() => log.Add("mute"));
            wrapper.OnUnMute.AddListener(() => log.Add("unmute"));
            go.SetActive(true);
            return wrapper;
        }

        [Fact]
        public void AClipPlaysToItsEndAndTheNextPlayRestartsIt()
        {
            var log = new List<string>();
            var wrapper = Wrapper(1.0, log, out var player);
            // Not playing on awake: the load reports a pause.
            Assert.Equal(new[] { "pause" }, log);

            wrapper.Play();
            wrapper.Play();
            Assert.Equal(new[] { "pause", "play" }, log);
            EngineLoop.Run(30);
            Assert.InRange(wrapper.SeekTimeFraction, 0.3f, 0.7f);

            EngineLoop.Run(60);
            Assert.Equal(new[] { "pause", "play", "complete", "pause" }, log);
            Assert.False(player.isPlaying);

            log.Clear();
            wrapper.Play();
            Assert.Equal("restart", log[0]);
            Assert.Contains("play", log);
            Assert.Equal(0f, wrapper.SeekTime);
            Assert.True(player.isPlaying);

            // Looping switched on while playing: the end restarts the clip instead of completing it.
            log.Clear();
            wrapper.SetLooping(true);
            EngineLoop.Run(90);
            Assert.Equal(new[] { "restart" }, log);
            Assert.True(player.isPlaying);
        }

        [Fact]
        public void PauseAndMuteReportOnlyChanges()
        {
            var log = new List<string>();
            var wrapper = Wrapper(10.0, log, out _);
            log.Clear();

            wrapper.Pause();
            wrapper.SetMute(true);
            wrapper.SetMute(true);
            wrapper.SetMute(false);
            Assert.Equal(new[] { "mute", "unmute" }, log);

            // A seek past the end stops at the clip's length.
            wrapper.SeekTime = 45f;
            Assert.Equal(10f, wrapper.SeekTime);
        }

        // The player's pause and play buttons with their handler, as the scene holds them.
        [Fact]
        public void ThePausePlayHandlerHidesTheButtonItIsAskedTo()
        {
            GameObject pause = new GameObject("Pause"), play = new GameObject("Play");
            var handler = new GameObject("Controls", typeof(PausePlayHandler)).GetComponent<PausePlayHandler>()
                .With("PauseButton", pause).With("PlayButton", play);

            handler.SetPauseActive();
            Assert.False(pause.activeSelf);
            Assert.True(play.activeSelf);
            handler.SetPlayActive();
            Assert.False(play.activeSelf);
        }
    }
}
