/*
 * Shows timed subtitle cues through the VXRL translation handler. Present records each target's
 * cue and source text, then resolves a translation key from the cue's map. That key is accepted
 * only if the database's default-language text matches the text the cue was baked against;
 * otherwise the plain source text is shown. Update watches the database, its content fingerprint
 * and the handler instance, and when any of them changes it replays every recorded request through
 * Present. Clear and OnDisable detach targets from the handler and blank their text.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using SELSABEX.Subtitles;

namespace VXRL.Subtitles
{
    /// <summary>
    /// Shows translated timed subtitles through VXRL. The baked map supplies the
    /// stable translation key and timing; the source subtitle remains a fallback.
    /// </summary>
    public class SubtitleTranslationPresenter : SubtitleCuePresenter
    {
        /// <summary>
        /// Affects logging only; each player, cue index and source text warns at most once until
        /// OnDisable empties the set.
        /// </summary>
        public bool warnOnMissingMapping = true;

        private readonly HashSet<TMP_Text> targets = new HashSet<TMP_Text>();
        private readonly HashSet<string> warned = new HashSet<string>();
        /// <summary>
        /// Holds the latest cue and source for each target so Update can replay them, and is
        /// overwritten by each Present call.
        /// </summary>
        private readonly Dictionary<TMP_Text, Request> requests =
            new Dictionary<TMP_Text, Request>();

        private VXRLTranslationDatabase observedDatabase;
        private VXRLTranslationHandler observedHandler;
        private string observedFingerprint;

        /// <summary>
        /// Override point for choosing a different map; the default uses the map carried by the
        /// cue.
        /// </summary>
        protected virtual SubtitleTranslationMap ResolveMap(SubtitleCueContext cue)
        {
            return cue.Map;
        }

        public override void Present(TMP_Text target, SubtitleCueContext cue, string sourceText)
        {
            if (target == null) return;

            // Remember the cue so a database update can re-resolve the same text.
            requests[target] = new Request { cue = cue, source = sourceText };

            SubtitleTranslationMap map = ResolveMap(cue);
            SubtitleTranslationMap.Cue mapped = cue.MappedCue;
            string resolvedKey = null;
            // A cue with a precomputed MappedCue skips the lookup by source text and playback
            // time, and a null map yields no key at all.
            if (map != null && (mapped != null || map.TryFindCue(
                    cue.SourceText, cue.PlaybackTimeSeconds, out mapped)))
            {
                string key = mapped.translationKey;
                // Accept the mapped key as written, or as the normalized database
                // key for maps baked without it; the default-language string
                // decides which one this database actually satisfies.
                if (DatabaseMatches(mapped, key))
                {
                    resolvedKey = key;
                }
                else
                {
                    // For example, "Intro.Line01" becomes "intro_line01"; the converted key is
                    // only tried when it differs from the raw one.
                    string dbKey = ToDatabaseKey(key);
                    if (dbKey != key && DatabaseMatches(mapped, dbKey))
                    {
                        resolvedKey = dbKey;
                    }
                }
            }

            VXRLTranslation translation;
            if (!string.IsNullOrEmpty(resolvedKey))
            {
                translation = new VXRLTranslation(resolvedKey).WithFallbackText(sourceText);
            }
            else
            {
                translation = VXRLTranslation.AsPlainText(sourceText);

                // A null player is written as "<null>", so cues without a player still get
                // distinct keys by index and text.
                string warningKey = (cue.Player == null ? "<null>" : cue.Player.GetInstanceID().ToString()) +
                                    ":" + cue.CueIndex + ":" + cue.SourceText;
                // No warning is logged before the runtime data has loaded, and the set's Add
                // return value suppresses repeats.
                if (warnOnMissingMapping &&
                    VXRLTranslationRuntimeData.IsLoaded &&
                    warned.Add(warningKey))
                {
                    Debug.LogWarning("[Subtitles] Translation lookup failed (map, cue key, or " +
                        "default-language text). Showing source text. Check the map and active " +
                        "translation database.", this);
                }
            }

            targets.Add(target);
            // With rich text off, tags inside subtitle text show literally instead of being
            // parsed.
            target.richText = false;

            // Without a handler the source text is shown directly; once a handler appears, Update
            // notices the change and replays the request through it.
            if (VXRLTranslationHandler.Instance == null)
            {
                target.text = sourceText;
                return;
            }

            VXRLTranslationHandler.Translate(target, translation);
        }

        private static string ToDatabaseKey(string key)
        {
            // Null or empty keys are returned unchanged.
            return string.IsNullOrEmpty(key)
                ? key
                : key.Replace('.', '_').ToLowerInvariant();
        }

        /// <summary>
        /// Whether the database's default-language string for <paramref name="key"/>
        /// is the text this cue was baked against.
        /// </summary>
        private static bool DatabaseMatches(SubtitleTranslationMap.Cue mapped, string key)
        {
            if (string.IsNullOrEmpty(key)) return false;
            VXRLTranslationDatabase database = VXRLTranslationRuntimeData.Database;
            VXRLTranslationDatabase.Entry entry;
            // Both sides are normalized before comparing, and the result is false when there is no
            // database or no entry for the key.
            return database != null &&
                VXRLTranslationRuntimeData.TryGetEntry(key, out entry) &&
                SubtitleTranslationMap.NormalizeText(VXRLTranslationDatabase.GetTranslationText(
                    entry, database.GetDefaultLanguageId())) ==
                SubtitleTranslationMap.NormalizeText(mapped.sourceText);
        }

        /// <summary>
        /// Keeps shown text in sync with the active database and handler, and
        /// re-resolves keys when the database itself was replaced.
        /// </summary>
        protected virtual void Update()
        {
            VXRLTranslationDatabase database = VXRLTranslationRuntimeData.Database;
            VXRLTranslationHandler handler = VXRLTranslationHandler.Instance;
            // The fingerprint lets in-place content changes trigger a replay, not only replacement
            // of the database object.
            string fingerprint = database == null ? null : database.ContentFingerprint;

            if (observedDatabase == database &&
                observedFingerprint == fingerprint &&
                observedHandler == handler)
            {
                return;
            }

            observedDatabase = database;
            observedFingerprint = fingerprint;
            observedHandler = handler;

            // The loop runs over a copy because Present writes requests[target] during the loop,
            // which would break enumeration of the dictionary itself.
            foreach (KeyValuePair<TMP_Text, Request> request in
                     new List<KeyValuePair<TMP_Text, Request>>(requests))
            {
                // Destroyed TMP_Text objects compare equal to null, so they are skipped here but
                // stay in the dictionary.
                if (request.Key == null) continue;
                Present(request.Key, request.Value.cue, request.Value.source);
            }
        }

        /// <summary>
        /// Does nothing; the shown text stays until Clear or OnDisable.
        /// </summary>
        public override void HoldForClosing(TMP_Text target)
        {
        }

        public override void Clear(TMP_Text target)
        {
            if (target == null) return;

            // The target is detached from the handler, blanked, and its request dropped so a later
            // Update cannot restore it.
            VXRLTranslationHandler.Clear(target);
            target.text = string.Empty;
            targets.Remove(target);
            requests.Remove(target);
        }

        protected virtual void OnDisable()
        {
            foreach (TMP_Text target in targets)
            {
                if (target == null) continue;
                VXRLTranslationHandler.Clear(target);
                target.text = string.Empty;
            }

            targets.Clear();
            requests.Clear();
            // Clearing the warned set lets warnings appear again after the component is
            // re-enabled.
            warned.Clear();
        }

        /// <summary>
        /// The cue and source text needed to call Present again for one target.
        /// </summary>
        private sealed class Request
        {
            public SubtitleCueContext cue;
            public string source;
        }
    }
}
