/*
 * Adapts a Unity VideoPlayer to a subtitle playback clock. Handlers on the player's started,
 * loopPointReached and seekCompleted events record whether playback began, ended or jumped.
 * GetSubtitlePlaybackState reports the player's time with activity and pause flags and consumes
 * the pending seek flag. Subscriptions follow whichever player is currently assigned and are
 * released on disable.
 */
using UnityEngine;
using UnityEngine.Video;

namespace SELSABEX.Subtitles
{
    [DisallowMultipleComponent]
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true, "SELSABEX.Subtitles", "Assembly-CSharp", "UnityVideoSubtitleClock")]
    public sealed class UnityVideoSubtitleClock : SubtitlePlaybackClock
    {
        public VideoPlayer player;

        /// <summary>
        /// The player the handlers are attached to, compared with player to detect a reassignment.
        /// </summary>
        VideoPlayer subscribed;
        bool started;
        bool finished;
        bool seeked;
        void OnValidate() { BindPlayerReference(); }

        void BindPlayerReference()
        {
            // Falls back to a VideoPlayer on the same GameObject.
            if (player == null) player = GetComponent<VideoPlayer>();
        }

        void OnEnable()
        {
            BindPlayerReference();
            Subscribe();
        }
        void Subscribe()
        {
            if (subscribed == player) return;
            if (subscribed != null) { subscribed.started -= OnStarted; subscribed.loopPointReached -= OnFinished; subscribed.seekCompleted -= OnSeeked; }
            // Flags are reset so state from a previous player is not carried over.
            subscribed = player; started = finished = seeked = false;
            if (subscribed != null) { subscribed.started += OnStarted; subscribed.loopPointReached += OnFinished; subscribed.seekCompleted += OnSeeked; }
        }
        void OnStarted(VideoPlayer source) { started = true; finished = false; }
        void OnSeeked(VideoPlayer source) { seeked = true; }
        void OnFinished(VideoPlayer source)
        {
            // A non-looping end marks playback finished; a loop wrap is reported as a
            // discontinuity so the cue is applied again from the start.
            if (!source.isLooping) { finished = true; return; }
            seeked = true;
        }
        public override SubtitlePlaybackState GetSubtitlePlaybackState()
        {
            // Re-subscribes here in case player was reassigned while enabled.
            Subscribe();
            // An unprepared or disabled player reports inactive at time 0.
            if (player == null || !player.isActiveAndEnabled || !player.isPrepared) return new SubtitlePlaybackState(0d, false, false, false);
            // Playing proves a start even if the started event fired before subscribing.
            if (player.isPlaying) { started = true; finished = false; }
            // A seek is reported once and then cleared.
            bool discontinuity = seeked; seeked = false;
            // Active means started, not finished, and either playing or paused.
            return new SubtitlePlaybackState(player.time, started && !finished && (player.isPlaying || player.isPaused), player.isPaused, discontinuity);
        }
        /// <summary>
        /// Clearing subscribed makes the next OnEnable subscribe again and reset all flags.
        /// </summary>
        void OnDisable() { if (subscribed != null) { subscribed.started -= OnStarted; subscribed.loopPointReached -= OnFinished; subscribed.seekCompleted -= OnSeeked; } subscribed = null; started = false; }
    }
}
