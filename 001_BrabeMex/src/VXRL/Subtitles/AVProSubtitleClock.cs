/*
 * Reports AVPro MediaPlayer playback to the subtitle system as a SubtitlePlaybackState: current
 * time plus active, paused and seeked flags. It listens to player events to track whether playback
 * has started or hit a terminal event (finished, closing or error). GetSubtitlePlaybackState
 * combines these flags with the player's live control state when polled. With
 * disableAvProSubtitleLoading set, it keeps AVPro's own sideloaded subtitles off. The negative
 * execution order runs its event functions ahead of default-order scripts.
 */
using UnityEngine;
using SELSABEX.Subtitles;
using RenderHeads.Media.AVProVideo;

namespace VXRL.Subtitles
{
	[DefaultExecutionOrder(-1000)]
	[DisallowMultipleComponent]
    public sealed class AVProSubtitleClock : SubtitlePlaybackClock
    {
        public MediaPlayer player;

        public bool disableAvProSubtitleLoading = true;

        /// <summary>
        /// Holds the player whose events are currently hooked. It is compared with player to detect
        /// a reassigned reference and rebind.
        /// </summary>
        MediaPlayer subscribed;
        bool started;
        /// <summary>
        /// terminal means a finish, close or error event arrived, and reporting stays inactive
        /// until a new playback is confirmed. sawStopped records that a non-playing state was seen
        /// since then.
        /// </summary>
        bool terminal;
        bool sawStopped;
        // Set when a seek finishes; reported once with the next valid clock read.
        bool seeked;

        void Awake() => DisableRemoteSubtitles();

        /// <summary>
        /// In the editor, fills player from the same GameObject when it is left empty.
        /// </summary>
        void OnValidate() => BindPlayerReference();

        void BindPlayerReference()
        {
            if (player == null)
                player = GetComponent<MediaPlayer>();
        }

        void OnEnable()
        {
            BindPlayerReference();
            Subscribe();
            DisableRemoteSubtitles();
        }

        void DisableRemoteSubtitles()
        {
            if (player == null || !disableAvProSubtitleLoading)
                return;

            // Turns off both the sideload flag and any loaded subtitle track on the player.
            player.SideloadSubtitles = false;
            player.DisableSubtitles();
        }

        void Subscribe()
        {
            if (subscribed == player)
                return;

            if (subscribed != null)
                subscribed.Events.RemoveListener(OnMediaEvent);

            subscribed = player;
            // Rebinding resets every latch, since state seen on the old player does not apply to
            // the new one.
            started = terminal = sawStopped = seeked = false;

            if (subscribed != null)
                subscribed.Events.AddListener(OnMediaEvent);
        }

        void OnDisable()
        {
            if (subscribed != null)
                subscribed.Events.RemoveListener(OnMediaEvent);

            // Clearing subscribed makes the next OnEnable or poll subscribe again.
            subscribed = null;
            started = false;
        }

        void OnMediaEvent(MediaPlayer sender, MediaPlayerEvent.EventType kind, ErrorCode error)
        {
            // Ignores events from any player that is no longer the assigned one.
            if (sender != player)
                return;

            // The seek flag is set independently of the branches below, so it can combine with any
            // state.
            if (kind == MediaPlayerEvent.EventType.FinishedSeeking)
                seeked = true;

            if (kind == MediaPlayerEvent.EventType.Started)
            {
                started = true;
                terminal = false;
                sawStopped = false;
            }
            else if (kind == MediaPlayerEvent.EventType.FinishedPlaying
                     || kind == MediaPlayerEvent.EventType.Closing
                     || kind == MediaPlayerEvent.EventType.Error)
            {
                started = false;
                terminal = true;
                sawStopped = false;
            }
        }

        public override SubtitlePlaybackState GetSubtitlePlaybackState()
        {
            // Handles a player reassigned at runtime without a disable/enable cycle.
            if (subscribed != player)
            {
                Subscribe();
                DisableRemoteSubtitles();
            }

            if (player == null || !player.isActiveAndEnabled || !player.MediaOpened || player.Control == null)
            {
                // A finish/stop event can arrive before AVPro clears its playing
                // flag, so "terminal" is a two-step latch: this branch arms
                // sawStopped, and the latch clears only once playback restarts.
                if (terminal)
                    sawStopped = true;
                // Time 0 with no active, paused or seek flag means there is nothing to show.
                return new SubtitlePlaybackState(0d, false, false, false);
            }

            // Reapplied on every poll, so a sideload flag that is set again later is turned off
            // before the next read.
            if (disableAvProSubtitleLoading)
                player.SideloadSubtitles = false;

            bool playing = player.Control.IsPlaying();

            // Trace: FinishedPlaying sets terminal. Polls while the player still reports playing
            // keep returning inactive. A poll that sees playing false sets sawStopped. Only a
            // later poll that sees playing and not finished clears terminal and reports normally.
            if (terminal)
            {
                if (!playing)
                    sawStopped = true;

                if (sawStopped && playing && !player.Control.IsFinished())
                {
                    terminal = false;
                }
                else
                {
                    return new SubtitlePlaybackState(0d, false, false, false);
                }
            }

            // Marks playback as started even when no Started event was seen, such as playback that
            // began before subscription.
            if (playing)
                started = true;

            bool paused = player.Control.IsPaused();
            // Active requires started, not finished, and one of playing, paused or buffering. For
            // example, a paused clip reports active and paused, while a stopped one reports
            // inactive.
            bool active = started
                          && !player.Control.IsFinished()
                          && (playing || paused || player.Control.IsBuffering());
            // The seek flag is consumed here, so one finished seek yields a single true sought
            // value.
            bool sought = seeked;
            seeked = false;
            return new SubtitlePlaybackState(player.Control.GetCurrentTime(), active, paused, sought);
        }
	}
}
