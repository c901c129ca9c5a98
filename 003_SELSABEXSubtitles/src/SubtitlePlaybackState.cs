namespace SELSABEX.Subtitles
{
    /// <summary>
    /// One clock reading: the playback time, whether the source is playing (or paused mid-play),
    /// whether it is paused, and whether the time jumped (seek or loop) since the last reading.
    /// The default value is an inactive source at time 0.
    /// </summary>
    public readonly struct SubtitlePlaybackState
    {
        public double TimeSeconds { get; }
        public bool IsActive { get; }
        public bool IsPaused { get; }
        public bool IsDiscontinuity { get; }

        public SubtitlePlaybackState(double timeSeconds, bool isActive, bool isPaused, bool isDiscontinuity)
        {
            TimeSeconds = timeSeconds;
            IsActive = isActive;
            IsPaused = isPaused;
            IsDiscontinuity = isDiscontinuity;
        }
    }
}
