using System.Collections.Generic;
using System.Linq;

namespace SELSABEX.Subtitles
{
    /// <summary>
    /// A map's live cues (retired ones left out) ordered by start time, for looking up the cue at a
    /// playback time. A cue shows from its start up to, not including, its end. The times are read
    /// when the timeline is built, so a cue edited later needs a new timeline. Times that are not
    /// finite or negative, a cue that does not end after it starts, or cues that overlap make the
    /// timeline invalid: it then finds no cue and Error tells why.
    /// </summary>
    public sealed class SubtitleTimeline
    {
        readonly SubtitleTranslationMap.Cue[] ordered;
        readonly double[] starts, ends;

        public bool IsValid { get { return Error == null; } }
        public string Error { get; }
        /// <summary>Number of live cues.</summary>
        public int Count { get { return ordered.Length; } }

        public SubtitleTimeline(SubtitleTranslationMap.Cue[] cues)
        {
            var live = new List<SubtitleTranslationMap.Cue>();
            if (cues != null)
                foreach (var c in cues)
                    if (c != null && !c.retired) live.Add(c);
            // A stable sort, so cues with equal starts keep their map order.
            ordered = live.OrderBy(c => c.startSeconds).ToArray();
            starts = ordered.Select(c => c.startSeconds).ToArray();
            ends = ordered.Select(c => c.endSeconds).ToArray();
            for (int i = 0; i < ordered.Length && Error == null; i++)
            {
                var c = ordered[i];
                if (!IsFiniteTime(c.startSeconds) || !IsFiniteTime(c.endSeconds)) Error = "cue " + c.srtNumber + " has a time that is negative or not a number";
                else if (c.endSeconds <= c.startSeconds) Error = "cue " + c.srtNumber + " does not end after it starts";
                else if (i > 0 && c.startSeconds < ordered[i - 1].endSeconds) Error = "cue " + c.srtNumber + " overlaps cue " + ordered[i - 1].srtNumber;
            }
        }

        static bool IsFiniteTime(double t) { return !double.IsNaN(t) && !double.IsInfinity(t) && t >= 0d; }

        public bool TryGetCue(double seconds, out SubtitleTranslationMap.Cue cue)
        {
            cue = null;
            if (!IsValid || double.IsNaN(seconds)) return false;
            // The last cue that starts at or before the time.
            int lo = 0, hi = ordered.Length - 1, found = -1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                if (starts[mid] <= seconds) { found = mid; lo = mid + 1; }
                else hi = mid - 1;
            }
            if (found < 0 || seconds >= ends[found]) return false;
            cue = ordered[found];
            return true;
        }
    }
}
