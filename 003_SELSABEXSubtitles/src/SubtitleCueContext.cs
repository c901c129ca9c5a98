using System;

namespace SELSABEX.Subtitles
{
    /// <summary>
    /// The cue shown for one playback source: the map's cue, its source text, the clock that
    /// played it, the map, the playback time and the cue's index in the map. The default value
    /// means no cue.
    /// </summary>
    public readonly struct SubtitleCueContext
    {
        public SubtitleTranslationMap.Cue MappedCue { get; }
        public string SourceText { get; }
        public SubtitlePlaybackClock Player { get; }
        public SubtitleTranslationMap Map { get; }
        public double PlaybackTimeSeconds { get; }
        /// <summary>Index of the cue in the map's cue array; -1 when it is not there.</summary>
        public int CueIndex { get; }

        public SubtitleCueContext(SubtitlePlaybackClock player, SubtitleTranslationMap map, SubtitleTranslationMap.Cue cue, double playbackTimeSeconds)
        {
            Player = player;
            Map = map;
            MappedCue = cue;
            SourceText = cue == null ? string.Empty : cue.sourceText ?? string.Empty;
            PlaybackTimeSeconds = playbackTimeSeconds;
            CueIndex = map == null || map.cues == null || cue == null ? -1 : Array.IndexOf(map.cues, cue);
        }
    }
}
