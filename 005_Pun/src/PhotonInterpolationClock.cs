using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

/// <summary>
/// Frame-stable interpolation timeline. It tracks elapsed Unity realtime from an
/// anchored Photon server timestamp, refreshes that anchor every 300 seconds, and
/// keeps advancing on local realtime while a server timestamp is fetched or PUN's raw clock has issues.
/// </summary>
public static class PhotonInterpolationClock {
	/// <summary>
	/// The reason for the most recent reset or discontinuity, kept for diagnostics.
	/// </summary>
	public enum ClockResetReason {
		None,
		RuntimeInitialization,
		LeftRoom,
		RoomChanged,
		TimestampWrap,
		RawDiscontinuity
	}

	/// <summary>
	/// A copy of the clock state at the last update. Error fields are in milliseconds and realtime
	/// fields are Unity realtime seconds.
	/// </summary>
	public struct DiagnosticSnapshot {
		public bool IsReady;
		public int Frame;
		public double Realtime;
		public double StableTime;
		public double RawTime;
		/// <summary>
		/// This is NaN while the raw time is invalid.
		/// </summary>
		public double CorrectionErrorMs;
		public double PlaybackSpeed;
		public bool UsingLocalFallback;
		public double FallbackDurationSeconds;
		public bool RefreshPending;
		public double RefreshPendingDurationSeconds;
		public bool RefreshOverdue;
		public int RefreshCount;
		public double LastRefreshRealtime;
		public double NextRefreshRealtime;
		/// <summary>
		/// This increments on every initialization, reset, wrap and snap.
		/// </summary>
		public int Generation;
		public ClockResetReason ResetReason;
		public double LastDiscontinuityErrorMs;
	}

	// ServerTimestampRefreshIntervalSeconds: Re-derive time anchor from server, in seconds.
	private const double ServerTimestampRefreshIntervalSeconds = 300d;
	// ServerTimestampRefreshRetrySeconds: Interval to retry timestamp when Photon isn't ready.
	private const double ServerTimestampRefreshRetrySeconds = 5d;
	// RecoveryConfirmationFrameCount: Consecutive frames raw PUN Time must be plausible during fallback before unlocking.
	private const int RecoveryConfirmationFrameCount = 3;
	// CorrectionDeadbandSeconds: Do not adjust clock for small differences smaller than this (2ms).
	private const double CorrectionDeadbandSeconds = 0.002d;
	// Minimum/MaximumCorrectionPlaybackSpeed: Max speed-down and speed-up during small clock adjustments. '1' is real-time speed.
	private const double MinimumCorrectionPlaybackSpeed = 0.95d;
	private const double MaximumCorrectionPlaybackSpeed = 1.05d;
	// HardClockResetThresholdSeconds: When raw clock error exceeds this, snap immediately instead of correcting over time (30s).
	private const double HardClockResetThresholdSeconds = 30d;
	// RefreshPendingWarningSeconds: Seconds a timestamp refresh may be pending before it is reported as overdue.
	private const double RefreshPendingWarningSeconds = 10d;
	/// <summary>
	/// This is 2^32 milliseconds expressed in seconds, the span at which Photon's millisecond
	/// timestamp wraps.
	/// </summary>
	private const double PhotonTimestampPeriodSeconds = 4294967.296d;

	private static bool initialized;
	private static object activeRoomIdentity;
	private static int lastUpdatedFrame = -1;
	private static int generation;
	private static double stablePhotonTime;
	private static double lastRealtime;
	private static double nextTimestampRefreshRealtime;
	private static double playbackSpeed = 1d;
	private static double lastTimestampRefreshRealtime = -1d;
	private static bool timestampRefreshPending;
	private static double fallbackStartedRealtime = -1d;
	private static bool usingLocalFallback;
	private static int recoveryValidFrameCount;
	private static double previousRecoveryRawTime;
	private static double lastObservedRawPhotonTime;
	private static double rawCorrectionErrorMs;
	private static int timestampRefreshCount;
	private static double sampledRealtime;
	private static double fallbackDurationSeconds;
	private static double pendingDurationSeconds;
	private static ClockResetReason lastResetReason;
	private static double lastDiscontinuityErrorMs;

	/// <summary>
	/// True when the clock has been initialized for the room PUN is currently in.
	/// </summary>
	public static bool IsReady =>
		initialized &&
		PhotonNetwork.InRoom &&
		PhotonNetwork.CurrentRoom != null &&
		activeRoomIdentity == PhotonNetwork.CurrentRoom;
	public static bool IsUsingLocalFallback => usingLocalFallback;
	public static bool IsTimestampRefreshPending => timestampRefreshPending;
	public static int Generation => generation;
	public static double LastStableTime => stablePhotonTime;
	public static double LastRawPhotonTime => lastObservedRawPhotonTime;
	public static double RawCorrectionErrorMs => rawCorrectionErrorMs;
	public static double PlaybackSpeed => playbackSpeed;
	public static int TimestampRefreshCount => timestampRefreshCount;
	public static double LastTimestampRefreshRealtime => lastTimestampRefreshRealtime;
	public static double NextTimestampRefreshRealtime => nextTimestampRefreshRealtime;
	public static double SampleRealtime => sampledRealtime;
	public static int SampleFrame => lastUpdatedFrame;
	public static double FallbackDurationSeconds => fallbackDurationSeconds;
	public static double RefreshPendingDurationSeconds => pendingDurationSeconds;
	public static bool IsRefreshOverdue =>
		timestampRefreshPending && pendingDurationSeconds >= RefreshPendingWarningSeconds;
	public static ClockResetReason LastResetReason => lastResetReason;
	public static double LastDiscontinuityErrorMs => lastDiscontinuityErrorMs;

	/// <summary>
	/// Outside a room this returns the raw PhotonNetwork.Time. Before the first valid sample in a
	/// room it returns 0.
	/// </summary>
	public static double Time => UpdateClock();

	/// <summary>
	/// Returns false until the clock is ready for the current room.
	///
	/// When it is ready, this function returns true and "now" is set
	/// to the stable clock time in seconds.
	/// </summary>
	public static bool TryGetTime(out double now) {
		// The clock is updated first so that IsReady reflects any room change detected during this
		// call.
		now = UpdateClock();
		if (IsReady) {
			return true;
		}
		// Callers must not use the returned value when this yields false.
		now = 0d;
		return false;
	}

	/// <summary>
	/// IsReady here reflects only the initialized flag, not the current-room check made by the
	/// IsReady property.
	/// </summary>
	public static DiagnosticSnapshot LastDiagnostics =>
		new DiagnosticSnapshot {
			IsReady = initialized,
			Frame = lastUpdatedFrame,
			Realtime = sampledRealtime,
			StableTime = stablePhotonTime,
			RawTime = lastObservedRawPhotonTime,
			CorrectionErrorMs = rawCorrectionErrorMs,
			PlaybackSpeed = playbackSpeed,
			UsingLocalFallback = usingLocalFallback,
			FallbackDurationSeconds = fallbackDurationSeconds,
			RefreshPending = timestampRefreshPending,
			RefreshPendingDurationSeconds = pendingDurationSeconds,
			RefreshOverdue = IsRefreshOverdue,
			RefreshCount = timestampRefreshCount,
			LastRefreshRealtime = lastTimestampRefreshRealtime,
			NextRefreshRealtime = nextTimestampRefreshRealtime,
			Generation = generation,
			ResetReason = lastResetReason,
			LastDiscontinuityErrorMs = lastDiscontinuityErrorMs
		};
	/// <summary>
	/// The clock is advanced before the snapshot is taken, so the snapshot describes the current
	/// frame.
	/// </summary>
	public static DiagnosticSnapshot CaptureDiagnostics() {
		UpdateClock();
		return LastDiagnostics;
	}

	private static double UpdateClock() {
		object room = PhotonNetwork.InRoom ? PhotonNetwork.CurrentRoom : null;
		if (room == null) {
			if (initialized || activeRoomIdentity != null) ResetState(ClockResetReason.LeftRoom);
			lastObservedRawPhotonTime = PhotonNetwork.Time;
			sampledRealtime = UnityEngine.Time.realtimeSinceStartupAsDouble;
			lastUpdatedFrame = UnityEngine.Time.frameCount;
			return lastObservedRawPhotonTime;
		}
		if (activeRoomIdentity != room) {
			if (activeRoomIdentity != null || initialized) ResetState(ClockResetReason.RoomChanged);
			activeRoomIdentity = room;
			// This forces the new room to take a fresh sample even if the frame number matches the
			// old one.
			lastUpdatedFrame = -1;
		}

		int frame = UnityEngine.Time.frameCount;
		// Every caller within the same frame gets the same value, so the clock advances at most
		// once per frame.
		if (initialized && frame == lastUpdatedFrame) return stablePhotonTime;

		double rawTime = PhotonNetwork.Time;
		double realtime = UnityEngine.Time.realtimeSinceStartupAsDouble;
		lastObservedRawPhotonTime = rawTime;
		sampledRealtime = realtime;
		lastUpdatedFrame = frame;
		if (!initialized) {
			// Before the first valid raw sample the clock reports 0 and stays uninitialized.
			if (!IsValidRawPhotonTime(rawTime)) return 0d;
			Initialize(rawTime, realtime, room);
			return stablePhotonTime;
		}

		// A negative realtime step is treated as zero so the prediction never goes backward.
		double delta = System.Math.Max(0d, realtime - lastRealtime);
		lastRealtime = realtime;
		double previous = stablePhotonTime;
		double predicted = previous + delta;

		// While the raw time is invalid the clock runs purely on local realtime at speed 1, and
		// any recovery progress is discarded.
		if (!IsValidRawPhotonTime(rawTime)) {
			BeginFallback(realtime);
			stablePhotonTime = predicted;
			recoveryValidFrameCount = 0;
			previousRecoveryRawTime = 0d;
			rawCorrectionErrorMs = double.NaN;
			playbackSpeed = 1d;
		} else if (usingLocalFallback || timestampRefreshPending) {
			// A sample that is not plausible restarts the count at 1, not 0, because it still
			// counts as the first sample of a new run.
			recoveryValidFrameCount = IsPlausibleRecoverySample(rawTime)
				? recoveryValidFrameCount + 1
				: 1;
			previousRecoveryRawTime = rawTime;
			if (recoveryValidFrameCount < RecoveryConfirmationFrameCount) {
				stablePhotonTime = predicted;
				// Until recovery is confirmed, the error is only reported. The clock stays on its
				// local prediction.
				rawCorrectionErrorMs = (rawTime - predicted) * 1000d;
				playbackSpeed = 1d;
			} else {
				usingLocalFallback = false;
				timestampRefreshPending = false;
				fallbackStartedRealtime = -1d;
				ApplyRawClockCorrection(rawTime, predicted, previous, delta);
				// A fallback fetch already supplied the next anchor. Keep its
				// long cadence so recovery cannot request another server fetch.
				if (realtime >= nextTimestampRefreshRealtime)
					nextTimestampRefreshRealtime =
						realtime + ServerTimestampRefreshIntervalSeconds;
			}
		} else {
			ApplyRawClockCorrection(rawTime, predicted, previous, delta);
		}
		// Keep the exposed seconds floating-point but bounded over long sessions.
		if (stablePhotonTime >= PhotonTimestampPeriodSeconds) {
			stablePhotonTime = stablePhotonTime % PhotonTimestampPeriodSeconds;
			RecordDiscontinuity(ClockResetReason.TimestampWrap, -PhotonTimestampPeriodSeconds * 1000d);
		}
		// This runs after the correction, so a fetch started here only affects the following
		// frames.
		TryRefreshServerTimestamp(realtime);
		fallbackDurationSeconds = usingLocalFallback && fallbackStartedRealtime >= 0d
			? System.Math.Max(0d, realtime - fallbackStartedRealtime) : 0d;
		pendingDurationSeconds = timestampRefreshPending && lastTimestampRefreshRealtime >= 0d
			? System.Math.Max(0d, realtime - lastTimestampRefreshRealtime) : 0d;
		return stablePhotonTime;
	}

	private static void Initialize(double raw, double realtime, object room) {
		initialized = true;
		activeRoomIdentity = room;
		stablePhotonTime = raw;
		lastRealtime = realtime;
		nextTimestampRefreshRealtime = realtime + ServerTimestampRefreshIntervalSeconds;
		timestampRefreshPending = false;
		usingLocalFallback = false;
		recoveryValidFrameCount = 0;
		previousRecoveryRawTime = 0d;
		rawCorrectionErrorMs = 0d;
		playbackSpeed = 1d;
		timestampRefreshCount = 0;
		lastTimestampRefreshRealtime = -1d;
		fallbackStartedRealtime = -1d;
		fallbackDurationSeconds = pendingDurationSeconds = 0d;
		generation++;
	}

	/// <summary>
	/// Pulls the stable clock toward the raw Photon time without ever running it backward. A large
	/// error snaps the clock; a small error is eased in by changing the playback speed by at most 5
	/// percent.
	/// </summary>
	private static void ApplyRawClockCorrection(
		double raw, double predicted, double previous, double delta) {
		double rawError = raw - predicted;
		// If Photon's timestamp crossed the +/-2147483.648-second
		// Int32 boundary, use the shortest signed path.
		if (rawError > 2147483.648d) rawError -= PhotonTimestampPeriodSeconds;
		else if (rawError < -2147483.648d) rawError += PhotonTimestampPeriodSeconds;
		rawCorrectionErrorMs = rawError * 1000.0;
		// A snap may move the stable clock backward. The generation bump lets consumers detect
		// this.
		if (System.Math.Abs(rawError) >= HardClockResetThresholdSeconds) {
			stablePhotonTime = raw;
			playbackSpeed = 1d;
			RecordDiscontinuity(ClockResetReason.RawDiscontinuity, rawError * 1000.0);
			return;
		}

		// The clamp bounds follow from delta. With delta = 0.016 s the correction must lie between
		// -0.0008 and +0.0008 s. A raw error of +0.010 s therefore applies +0.0008 s, giving a
		// playback speed of 1.05. Errors of 2 ms or less apply nothing.
		double unclampedCorrection = System.Math.Abs(rawError) <= CorrectionDeadbandSeconds
			? 0d : ClampDouble(rawError,
				delta * (1.0 - MaximumCorrectionPlaybackSpeed),
				delta * (1.0 - MinimumCorrectionPlaybackSpeed));
		// Max(previous, ...) keeps the clock non-decreasing even when a negative correction
		// exceeds delta, for example when delta is 0.
		double corrected = System.Math.Max(previous, predicted + unclampedCorrection);
		// Below a microsecond of delta the ratio would be meaningless, so the speed reports 1.
		playbackSpeed = delta > 0.000001d ? (corrected - previous) / delta : 1d;
		stablePhotonTime = corrected;
	}

	private static void BeginFallback(double realtime) {
		// An ongoing fallback keeps its original start time, so the reported duration covers the
		// whole episode.
		if (!usingLocalFallback || fallbackStartedRealtime < 0d)
			fallbackStartedRealtime = realtime;
		usingLocalFallback = true;
	}

	private static void TryRefreshServerTimestamp(double realtime) {
		// Only one fetch can be outstanding at a time, and none starts while in fallback.
		if (timestampRefreshPending || usingLocalFallback || realtime < nextTimestampRefreshRealtime) return;
		// While Photon is not ready, no fetch is made; try again after the retry interval.
		if ( !PhotonNetwork.IsConnectedAndReady || !PhotonNetwork.InRoom || PhotonNetwork.OfflineMode ) {
			// The short retry delay applies only when Photon is not ready. The 300-second interval
			// is kept for real fetches.
			nextTimestampRefreshRealtime = realtime + ServerTimestampRefreshRetrySeconds;
			return;
		}

		// Starting a fetch enters fallback, so the next raw samples must pass three confirmation
		// frames before they can steer the clock again.
		timestampRefreshPending = true;
		BeginFallback(realtime);
		recoveryValidFrameCount = 0;
		previousRecoveryRawTime = 0d;
		nextTimestampRefreshRealtime = realtime + ServerTimestampRefreshIntervalSeconds;
		lastTimestampRefreshRealtime = realtime;
		timestampRefreshCount++;
		// Keep the locally calculated monotonic clock until the fetched timestamp arrives.
		PhotonNetwork.FetchServerTimestamp();
	}

	private static bool IsPlausibleRecoverySample(double raw) {
		if (!IsValidRawPhotonTime(raw)) return false;
		// The first sample of a run has nothing to compare against, so it is accepted.
		if (recoveryValidFrameCount <= 0 || previousRecoveryRawTime <= 0d) return true;
		// Reject stale or out-of-order samples; only a fresh, monotonic sample
		// can count toward the three required recovery frames.
		return raw >= previousRecoveryRawTime - CorrectionDeadbandSeconds;
	}

	/// <summary>
	/// Valid means finite and strictly between 0 and one wrap period. Zero is treated as PUN having
	/// no time yet.
	/// </summary>
	private static bool IsValidRawPhotonTime(double raw) =>
		raw > 0d && raw < PhotonTimestampPeriodSeconds &&
		!double.IsNaN(raw) && !double.IsInfinity(raw);

	private static void RecordDiscontinuity(ClockResetReason reason, double errorMs) {
		generation++;
		lastResetReason = reason;
		lastDiscontinuityErrorMs = errorMs;
	}

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	private static void OnRuntimeInitialize() {
		ResetState(ClockResetReason.RuntimeInitialization);
	}

	private static void ResetState(ClockResetReason reason) {
		// The generation is bumped only when there was state to discard, so repeated resets
		// outside a room do not churn it.
		if (initialized || activeRoomIdentity != null) generation++;
		initialized = false;
		activeRoomIdentity = null;
		lastUpdatedFrame = -1;
		nextTimestampRefreshRealtime = lastRealtime = stablePhotonTime = 0d;
		timestampRefreshPending = usingLocalFallback = false;
		recoveryValidFrameCount = 0;
		rawCorrectionErrorMs = lastObservedRawPhotonTime = previousRecoveryRawTime = 0d;
		playbackSpeed = 1d;
		timestampRefreshCount = 0;
		lastTimestampRefreshRealtime = fallbackStartedRealtime = -1d;
		pendingDurationSeconds = fallbackDurationSeconds = sampledRealtime = 0d;
		lastResetReason = reason;
		lastDiscontinuityErrorMs = 0d;
	}

	private static double ClampDouble(double value, double minimum, double maximum) {
		if (value < minimum) return minimum;
		return value > maximum ? maximum : value;
	}
}
