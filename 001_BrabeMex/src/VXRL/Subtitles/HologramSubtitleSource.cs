/*
 * Registers each enabled instance in the static Sources list and tracks whether its AVPro
 * MediaPlayer counts as active subtitle playback. Playback can be observed automatically, through
 * player events and per-frame polling, or driven by a caller through Configure, BeginPlayback and
 * EndPlayback. Start, end, rebind, and media or subtitle path changes bump Revision. Each
 * BeginPlayback also takes a new activationOrder. Together these give readers of Sources a change
 * counter and a start order. It can also ask AVPro to load its configured SRT once per playback
 * start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RenderHeads.Media.AVProVideo;

namespace VXRL.Subtitles
{
	public sealed class HologramSubtitleSource : MonoBehaviour
	{
		public MediaPlayer player;

		[Tooltip("Optional original video identity for a future resolver. Not used to find an SRT.")]
		public string originalVideoPath;

		public int priority;

		[Tooltip("Ask AVPro to load its configured SRT at playback start. Useful after custom/offline OpenMedia calls. May repeat the initial AVPro request; disable if your controller already handles loading.")]
		public bool requestConfiguredSubtitlesOnPlaybackStart;

		[Tooltip("Detect playback directly from AVPro. Disable when an external sequencer calls Begin/EndPlayback.")]
		public bool observePlaybackAutomatically = true;

		[HideInInspector]
		public bool activePlayback;

		/// <summary>
		/// Holds the serial value taken at the last BeginPlayback; a higher value means a more
		/// recent start.
		/// </summary>
		internal long activationOrder;

		/// <summary>
		/// Shared by all instances. ResetStatics empties it and resets serial at subsystem
		/// registration, so entries do not carry over between play sessions when domain reload is
		/// off.
		/// </summary>
		internal static readonly List<HologramSubtitleSource> Sources = new List<HologramSubtitleSource>();
		static long serial;

		/// <summary>
		/// Paths seen at the last capture. PollPlayback compares against them to spot a media or
		/// subtitle change.
		/// </summary>
		string observedVideoPath;
		string observedSubtitlePath;

		/// <summary>
		/// Change counter. As a uint in unchecked context, it wraps to 0 after uint.MaxValue
		/// instead of throwing.
		/// </summary>
		public uint Revision { get; private set; }


		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		static void ResetStatics()
		{
			Sources.Clear();
			serial = 0;
		}

		void OnEnable()
		{
			if (player == null)
				player = GetComponent<MediaPlayer>();

			// The Contains check keeps a single entry per instance across repeated enables.
			if (!Sources.Contains(this))
				Sources.Add(this);

			activePlayback = false;
			SubscribePlayer();
			CapturePaths();
		}

		void OnDisable()
		{
			activePlayback = false;
			pendingSubtitleRequest = false;
			Sources.Remove(this);
			// Bumped on disable so a reader still holding this instance sees that it changed.
			Revision++;
			UnsubscribePlayer();
		}

		void Update()
		{
			PollPlayback();
		}

		public void Configure(MediaPlayer mediaPlayer, string originalPath)
		{
			player = mediaPlayer;
			SubscribePlayer();
			originalVideoPath = originalPath;
			// With observation off, playback no longer starts by itself. It is still ended on
			// finish, close or error events, on a finished clip, or when the player is not ready.
			observePlaybackAutomatically = false;
			CapturePaths();
			Revision++;
		}

		public void BindAutomatically(MediaPlayer mediaPlayer)
		{
			player = mediaPlayer;
			SubscribePlayer();
			observePlaybackAutomatically = true;
			CapturePaths();
			Revision++;
		}

		public void BeginPlayback()
		{
			terminalEventLatched = false;
			sawStoppedState = false;
			activePlayback = true;
			// Pre-increment, so the first BeginPlayback across all instances gets 1 and the next
			// gets 2.
			activationOrder = ++serial;
			// Copies the option into a one-shot flag that PollPlayback consumes.
			pendingSubtitleRequest = requestConfiguredSubtitlesOnPlaybackStart;
			Revision++;
		}

		public void EndPlayback()
		{
			activePlayback = false;
			pendingSubtitleRequest = false;
			Revision++;
		}

		void CapturePaths()
		{
			// A missing player or path is stored as an empty string, matching the reads in
			// PollPlayback so that null and empty compare equal.
			observedVideoPath = player == null || player.MediaPath == null
				? string.Empty
				: player.MediaPath.Path;

			observedSubtitlePath = player == null || player.SubtitlePath == null
				? string.Empty
				: player.SubtitlePath.Path;
		}

		MediaPlayer subscribedPlayer;
		bool terminalEventLatched;
		bool sawStoppedState;

		void SubscribePlayer()
		{
			// An inactive component keeps no listener; OnEnable binds again later.
			if (!isActiveAndEnabled)
			{
				UnsubscribePlayer();
				return;
			}

			if (subscribedPlayer == player)
				return;

			UnsubscribePlayer();
			subscribedPlayer = player;
			terminalEventLatched = false;
			sawStoppedState = false;

			if (subscribedPlayer != null)
				subscribedPlayer.Events.AddListener(OnMediaEvent);
		}

		void UnsubscribePlayer()
		{
			if (subscribedPlayer != null)
				subscribedPlayer.Events.RemoveListener(OnMediaEvent);

			subscribedPlayer = null;
		}

		void OnMediaEvent(MediaPlayer mediaPlayer, MediaPlayerEvent.EventType eventType, ErrorCode errorCode)
		{
			// Ignores events from any player other than the currently assigned one.
			if (mediaPlayer != player)
				return;

			if (eventType == MediaPlayerEvent.EventType.Started)
			{
				terminalEventLatched = false;
				sawStoppedState = false;
				// In automatic mode, a Started event begins playback at once instead of waiting
				// for the next poll.
				if (observePlaybackAutomatically && !activePlayback)
					BeginPlayback();
			}
			else if (
				eventType == MediaPlayerEvent.EventType.FinishedPlaying
				|| eventType == MediaPlayerEvent.EventType.Closing
				|| eventType == MediaPlayerEvent.EventType.Error)
			{
				// Terminal events end playback in both modes and arm the latch that PollPlayback
				// must clear.
				terminalEventLatched = true;
				sawStoppedState = false;
				EndPlayback();
			}
		}

		bool pendingSubtitleRequest;

		internal void PollPlayback()
		{
			// A player swapped directly in the field ends the current playback and rebinds, with a
			// fresh path capture.
			if (subscribedPlayer != player)
			{
				if (activePlayback)
					EndPlayback();

				SubscribePlayer();
				CapturePaths();
				Revision++;
			}

			// When the component or player is not ready, playback is ended and the stop is noted
			// for any armed latch.
			if (!isActiveAndEnabled || player == null || !player.isActiveAndEnabled || !player.MediaOpened || player.Control == null)
			{
				if (terminalEventLatched)
					sawStoppedState = true;

				if (activePlayback)
					EndPlayback();

				return;
			}

			if (terminalEventLatched)
			{
				// Require an observed stopped state before accepting a replay.
				if (!player.Control.IsPlaying())
					sawStoppedState = true;

				// Example after FinishedPlaying: polls return here while the player still plays.
				// One poll sees IsPlaying false and sets sawStoppedState. A later poll that sees
				// playback running and unfinished releases the latch.
				if (sawStoppedState && player.Control.IsPlaying() && !player.Control.IsFinished())
				{
					terminalEventLatched = false;
				}
				else
				{
					return;
				}
			}

			string mediaPath = player.MediaPath == null ? string.Empty : player.MediaPath.Path;
			string subtitlePath = player.SubtitlePath == null ? string.Empty : player.SubtitlePath.Path;

			// A path change means a new clip. Automatic mode ends the old playback here, and the
			// IsPlaying check below may begin a new one in the same poll.
			if (mediaPath != observedVideoPath || subtitlePath != observedSubtitlePath)
			{
				CapturePaths();
				Revision++;

				if (observePlaybackAutomatically && activePlayback)
					EndPlayback();
			}

			// A finished clip ends playback in both modes and skips the subtitle request.
			if (player.Control.IsFinished())
			{
				if (activePlayback)
					EndPlayback();

				return;
			}

			if (observePlaybackAutomatically)
			{
				if (!activePlayback && player.Control.IsPlaying())
				{
					BeginPlayback();
				}
				else if (activePlayback
					&& !player.Control.IsPlaying()
					&& !player.Control.IsPaused()
					&& !player.Control.IsBuffering())
				{
					// Paused or buffering still counts as active; only a full stop ends automatic
					// playback.
					EndPlayback();
				}
			}

			// Wait until AVPro can accept the request, then discard the
			// one-shot latch either way.
			if (activePlayback && pendingSubtitleRequest && player.Subtitles != null)
			{
				pendingSubtitleRequest = false;
				RequestConfiguredSubtitles();
			}
		}

		public void RequestConfiguredSubtitles()
		{
			// Does nothing unless sideloading is on and a non-blank subtitle path is set. A
			// refused load only logs a warning.
			if (player == null || !player.SideloadSubtitles || player.SubtitlePath == null || string.IsNullOrWhiteSpace(player.SubtitlePath.Path))
				return;

			if (!player.EnableSubtitles(player.SubtitlePath))
				Debug.LogWarning("[Subtitles] AVPro did not accept the configured SRT load request. Check MediaPlayer's subtitle path and AVPro logs.", this);
		}
	}
}
