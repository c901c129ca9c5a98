/*
 * A ScriptableObject asset that stores one video's subtitle cues with their timing, source text
 * and translation keys. Timeline builds a SubtitleTimeline from the cues on first use and keeps it
 * until the cues array reference or sourceFingerprint changes, or until InvalidateTimeline is
 * called. TryGetCueAtTime looks up through that timeline. TryFindCue instead matches cues by
 * normalized text within a small time tolerance and succeeds only when exactly one cue matches.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace SELSABEX.Subtitles
{
    [CreateAssetMenu(menuName = "BrabeMex/Subtitles/Translation Map")]
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true, "SELSABEX.Subtitles", "Assembly-CSharp", "SubtitleTranslationMap")]
    public sealed class SubtitleTranslationMap : ScriptableObject
    {
        /// <summary>
        /// Matches opening and closing b, i, u and font tags, including ones with attributes, in
        /// any case.
        /// </summary>
        static readonly Regex BasicTags = new Regex("</?(?:b|i|u|font)(?:\\s+[^>]*)?>", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        [Tooltip("Stable authoring identity, independent of video/SRT URLs. Do not change after importing.")]
        public string videoId;
        [HideInInspector] public string sourceFingerprint;
        [Serializable]
        public sealed class Cue
        {
            public string stableId;
            public string translationKey;
            public int srtNumber;
            public double startSeconds;
            public double endSeconds;
            [TextArea(2, 6)] public string sourceText;
            public bool retired;
            /// <summary>
            /// Shallow copy: string fields are shared, value fields duplicated.
            /// </summary>
            public Cue Copy() { return (Cue)MemberwiseClone(); }
        }
        public Cue[] cues = Array.Empty<Cue>();
        [NonSerialized] SubtitleTimeline timeline;
        [NonSerialized] Cue[] indexedCues;
        [NonSerialized] string indexedFingerprint;

        public SubtitleTimeline Timeline
        {
            get
            {
                // The array is compared by reference, so editing cue elements in place does not
                // rebuild the timeline; OnValidate and InvalidateTimeline cover that.
                if (timeline == null || indexedCues != cues || indexedFingerprint != sourceFingerprint) { timeline = new SubtitleTimeline(cues); indexedCues = cues; indexedFingerprint = sourceFingerprint; }
                return timeline;
            }
        }
        public bool TryGetCueAtTime(double seconds, out Cue cue) { return Timeline.TryGetCue(seconds, out cue); }
        public void InvalidateTimeline() { timeline = null; }
        void OnValidate() { InvalidateTimeline(); }

        /// <summary>
        /// Null becomes empty, CRLF and CR become LF, basic tags are removed and the result is
        /// trimmed, so "&lt;i&gt;Hello&lt;/i&gt;\r\n" becomes "Hello".
        /// </summary>
        public static string NormalizeText(string text) { return BasicTags.Replace((text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n'), string.Empty).Trim(); }
        public bool TryFindCue(string sourceText, double timeSeconds, out Cue cue)
        {
            cue = null;
            if (double.IsNaN(timeSeconds) || double.IsInfinity(timeSeconds)) return false;
            string match = NormalizeText(sourceText);
            // Empty text after normalizing never matches.
            if (match.Length == 0 || cues == null) return false;
            // Retired cues and cues without a translation key are skipped, and a cue from 10.0 to
            // 12.0 s accepts times from 9.92 to 12.08.
            foreach (Cue c in cues)
                if (c != null && !c.retired && !string.IsNullOrEmpty(c.translationKey) && timeSeconds >= c.startSeconds - 0.08 && timeSeconds <= c.endSeconds + 0.08 && string.Equals(NormalizeText(c.sourceText), match, StringComparison.Ordinal))
                {
                    // A second match makes the lookup ambiguous, so it fails with cue set to null.
                    if (cue != null) { cue = null; return false; }
                    cue = c;
                }
            return cue != null;
        }
    }
}
