/*
 * Stores translation keys as an asset and keeps them in a canonical shape. Language tokens resolve
 * through a legacy name and index map, and each entry's rows are reordered to follow the
 * configured language order. Suppression lists are trimmed to pairs that still apply. Language ids
 * are computed into a non-serialized cache that NormalizeLanguages rebuilds and
 * InvalidateLanguageIdCache clears, so code that replaces language definitions directly must
 * invalidate before reading ids. NormalizeAll resets that cache, fixes language metadata,
 * normalizes every entry and then drops stale duplicate-text suppressions, and both BuildLookup
 * and ComputeContentFingerprint call it by default. BuildLookup produces key and alias maps plus
 * diagnostic lists, and ComputeContentFingerprint hashes a JSON projection of languages and
 * entries with SHA-256.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Central data model for BrabeMex translations.
/// One entry = one translation key plus one LanguageString per configured language.
/// </summary>
[CreateAssetMenu(fileName = "VXRLTranslationDatabase", menuName = "BrabeMex/Translation Database")]
public class VXRLTranslationDatabase : ScriptableObject
{
    /// <summary>
    /// One translation key with its per-language rows. Once normalized, translations holds only
    /// rows with non-empty text: configured languages first in configured order, then any
    /// unconfigured languages that still carry text.
    /// </summary>
    [Serializable]
    public class Entry
    {
        public string key;
        /// <summary>
        /// Values stored under the serialized name gptNote still load into this field.
        /// </summary>
        [TextArea(1, 3)]
        [FormerlySerializedAs("gptNote")]
        public string aiNote;
        /// <summary>
        /// Extra keys that BuildLookup maps to this entry. Blank rows may stay here until
        /// StripEmptyAliases finalizes them.
        /// </summary>
        public string[] aliasKeys = Array.Empty<string>();
        /// <summary>
        /// Keys of other entries whose identical default-language text is accepted.
        /// SetDuplicateEnglishSuppressed stores them on both sides. Normalization drops blanks,
        /// self-references and repeats, and NormalizeAll later drops keys whose default text no
        /// longer matches.
        /// </summary>
        public string[] suppressedDuplicateEnglishKeys = Array.Empty<string>();
        /// <summary>
        /// Language ids whose text may equal the default text without being reported.
        /// RefreshIdenticalToDefaultSuppression removes ids whose text has since diverged or gone
        /// empty.
        /// </summary>
        public string[] suppressedIdenticalToDefaultLanguageIds = Array.Empty<string>();
        /// <summary>
        /// Rows are matched by language id, not by position. Normalization still places configured
        /// languages in GetAllLanguageIds order, which lets GetTranslationTextAt try the index as a
        /// fast path.
        /// </summary>
        public LanguageString[] translations = Array.Empty<LanguageString>();
    }

    [Serializable]
    public class LanguageString
    {
        [TextArea(2, 6)]
        public string text;
        /// <summary>
        /// May hold a legacy token such as a display name or an index string until normalization
        /// rewrites it to the resolved id.
        /// </summary>
        public string language = string.Empty;
    }

    [Serializable]
    public class LanguageDefinition
    {
        /// <summary>
        /// Ids are compared ordinally, so ids differing only in case count as different languages.
        /// </summary>
        public string id = string.Empty;
        public string name = string.Empty;
        /// <summary>
        /// NormalizeLanguages forces hide and isRTL to false on the default language but leaves
        /// them as set on the other languages.
        /// </summary>
        public bool hide;
        public bool isRTL;
        public bool farsi;
        public bool preserveNumbers;
        public bool fixTags;
    }

    public Entry[] entries = Array.Empty<Entry>();
    /// <summary>
    /// The source language. Its id, if set, comes first in GetAllLanguageIds, and its row is what
    /// the duplicate-text and identical-text checks compare against.
    /// </summary>
    public LanguageDefinition defaultLanguage = new LanguageDefinition();
    /// <summary>
    /// Other configured languages in display order. Empty and repeated ids are skipped when the id
    /// cache is built.
    /// </summary>
    public LanguageDefinition[] languages = Array.Empty<LanguageDefinition>();
    /// <summary>
    /// Human-readable timestamp written through ApplyRevisionMetadata and parsed by
    /// TryGetLastUpdatedUtc. It is left out of the fingerprint.
    /// </summary>
    public string lastUpdatedUtc = string.Empty;

    /// <summary>
    /// Serialized but hidden from the inspector. Only ApplyRevisionMetadata writes it;
    /// ComputeContentFingerprint returns a value without storing it here.
    /// </summary>
    [SerializeField, HideInInspector]
    private string contentFingerprint = string.Empty;

    /// <summary>
    /// Built once when the type initializes. It maps lowercase ids, capitalized names and index
    /// strings to the lowercase id.
    /// </summary>
    private static readonly Dictionary<string, string> LegacyLanguageIdMap = CreateLegacyLanguageIdMap();

    /// <summary>
    /// Never null, even if the serialized field was loaded as null.
    /// </summary>
    public string ContentFingerprint => contentFingerprint ?? string.Empty;

    /// <summary>
    /// The three cache fields below are NonSerialized, so after an asset load they start empty and
    /// invalid, and the first id query rebuilds them.
    /// </summary>
    [NonSerialized]
    private string[] cachedAllLanguageIds;

    [NonSerialized]
    private string[] cachedNonDefaultLanguageIds;

    [NonSerialized]
    private bool languageIdCacheValid;

    /// <summary>
    /// Sets both values together. Nulls become empty so ContentFingerprint and TryGetLastUpdatedUtc
    /// never see null.
    /// </summary>
    internal void ApplyRevisionMetadata(string fingerprint, string updatedUtc)
    {
        contentFingerprint = fingerprint ?? string.Empty;
        lastUpdatedUtc = updatedUtc ?? string.Empty;
    }

    /// <summary>
    /// Returns the configured default language id, or empty when no default language has been assigned.
    /// </summary>
    public string GetDefaultLanguageId()
    {
        // A null default definition and a null id both yield empty.
        return defaultLanguage?.id ?? string.Empty;
    }

    /// <summary>
    /// True when a source/default language is configured for the database.
    /// </summary>
    public bool HasDefaultLanguage => !string.IsNullOrEmpty(GetDefaultLanguageId());

    /// <summary>
    /// True when the supplied language token refers to the configured default language.
    /// </summary>
    public bool IsDefaultLanguageId(string languageId)
    {
        string defaultId = GetDefaultLanguageId();
        if (string.IsNullOrEmpty(defaultId) || string.IsNullOrEmpty(languageId))
        {
            return false;
        }

        // Resolving first lets legacy tokens match. With default id english, both English and 0
        // return true.
        return string.Equals(ResolveLanguageId(languageId), defaultId, StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns every configured language id exactly once: default first, then non-default languages.
    /// Duplicates are removed case-sensitively so En and en remain distinct if both are intentionally configured.
    /// The result is cached until a language schema normalization runs.
    /// </summary>
    public string[] GetAllLanguageIds()
    {
        // Lazy rebuild. NormalizeLanguages also fills null language fields, so merely reading ids
        // can modify the asset's language definitions.
        if (!languageIdCacheValid)
        {
            NormalizeLanguages();
        }

        return cachedAllLanguageIds ?? Array.Empty<string>();
    }


    /// <summary>
    /// Returns non-default language ids only, in the same order as GetAllLanguageIds.
    /// When no default language is configured, every configured language is returned.
    /// </summary>
    public string[] GetNonDefaultLanguageIds()
    {
        if (!languageIdCacheValid)
        {
            NormalizeLanguages();
        }

        return cachedNonDefaultLanguageIds ?? Array.Empty<string>();
    }

    /// <summary>
    /// Clears cached language id arrays. Editor code should call this after directly replacing language definitions.
    /// </summary>
    public void InvalidateLanguageIdCache()
    {
        // The next GetAllLanguageIds or GetNonDefaultLanguageIds call rebuilds both arrays from
        // the current definitions.
        languageIdCacheValid = false;
        cachedAllLanguageIds = null;
        cachedNonDefaultLanguageIds = null;
    }
    /// <summary>
    /// True when the supplied language token is the default language or one configured under Languages.
    /// </summary>
    public bool IsKnownLanguageId(string languageId)
    {
        // The token is resolved before comparing, so a legacy name like Spanish is known when
        // spanish is configured. The comparison against cached ids is ordinal.
        string canonical = ResolveLanguageId(languageId);
        if (string.IsNullOrEmpty(canonical))
        {
            return false;
        }

        string[] languageIds = GetAllLanguageIds();
        for (int i = 0; i < languageIds.Length; i++)
        {
            if (string.Equals(languageIds[i], canonical, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Finds metadata for the supplied language id, accepting legacy names and legacy indexes.
    /// Returns null when the id is unknown or empty.
    /// </summary>
    public LanguageDefinition GetLanguageDefinition(string languageId)
    {
        // Unresolvable tokens return null before any definition is examined.
        string canonical = ResolveLanguageId(languageId);
        if (string.IsNullOrEmpty(canonical))
        {
            return null;
        }

        // LanguageIdsMatch also resolves the stored id, so a definition saved with a legacy token
        // still matches. The default language wins when both it and the list hold the id.
        if (LanguageIdsMatch(defaultLanguage?.id, canonical))
        {
            return defaultLanguage;
        }

        if (languages != null)
        {
            for (int i = 0; i < languages.Length; i++)
            {
                LanguageDefinition lang = languages[i];
                if (lang != null && LanguageIdsMatch(lang.id, canonical))
                {
                    return lang;
                }
            }
        }

        return null;
    }
    /// <summary>
    /// Creates a new key with empty alias, suppression and translation arrays.
    /// </summary>
    public Entry CreateEntry(string key = "")
    {
        // Every field is set explicitly so aiNote starts empty rather than null. The new entry is
        // not added to entries here.
        return new Entry
        {
            key = key ?? string.Empty,
            aliasKeys = Array.Empty<string>(),
            aiNote = string.Empty,
            suppressedDuplicateEnglishKeys = Array.Empty<string>(),
            suppressedIdenticalToDefaultLanguageIds = Array.Empty<string>(),
            translations = CreateEmptyTranslations()
        };
    }

    /// <summary>
    /// Returns an empty translation array; rows are added when text is set for a language.
    /// </summary>
    public LanguageString[] CreateEmptyTranslations()
    {
        // Returns the shared empty array instance. Rows are later added by resizing into a new
        // array, so the shared instance is never written to.
        return Array.Empty<LanguageString>();
    }

    /// <summary>
    /// Normalizes one entry into a predictable shape without changing the active export schema.
    /// </summary>
    public void NormalizeEntry(Entry entry)
    {
        if (entry == null)
        {
            return;
        }

        // Null text fields become empty so later comparisons and serialization never see null.
        entry.key ??= string.Empty;
        entry.aiNote ??= string.Empty;
        // Aliases are only sanitized here, not deduplicated, so blank rows survive until
        // StripEmptyAliases.
        entry.aliasKeys = NormalizeAliasKeys(entry.key, entry.aliasKeys);
        entry.suppressedDuplicateEnglishKeys = NormalizeSuppressedDuplicateEnglishKeys(entry.key, entry.suppressedDuplicateEnglishKeys);

        // The fast check keeps the existing array when it is already in canonical order. Otherwise
        // the rows are regrouped by resolved language.
        string[] allLanguageIds = GetAllLanguageIds();
        if (!TryKeepNormalizedTranslations(entry, allLanguageIds))
        {
            RebuildNormalizedTranslations(entry, allLanguageIds);
        }

        // Runs after the translations are settled because it compares the current default text
        // with each suppressed language's text.
        RefreshIdenticalToDefaultSuppression(entry);
    }

    /// <summary>
    /// Indexes rows by resolved language id and rewrites each row's language field in place. When
    /// two rows resolve to the same id, the later one wins. Example: rows English/Hi and
    /// english/Hello both map to english, and Hello is kept.
    /// </summary>
    private void RebuildNormalizedTranslations(Entry entry, string[] languageIds)
    {
        Dictionary<string, LanguageString> byLanguage = new Dictionary<string, LanguageString>(StringComparer.Ordinal);
        LanguageString[] existing = entry.translations;
        if (existing != null)
        {
            foreach (LanguageString row in existing)
            {
                if (row != null)
                {
                    string canonical = ResolveLanguageId(row.language);
                    if (!string.IsNullOrEmpty(canonical))
                    {
                        row.language = canonical;
                        byLanguage[canonical] = row;
                    }
                }
            }
        }

        // Unconfigured languages are kept only if they still carry text, and they follow the
        // configured ones in the order the dictionary enumerates them.
        HashSet<string> knownLanguages = new HashSet<string>(languageIds, StringComparer.Ordinal);
        List<string> extraLanguages = new List<string>();
        foreach (string languageId in byLanguage.Keys)
        {
            if (!knownLanguages.Contains(languageId) && !string.IsNullOrEmpty(byLanguage[languageId]?.text))
            {
                extraLanguages.Add(languageId);
            }
        }

        // Configured languages go first, in GetAllLanguageIds order. AddNormalizedLanguageString
        // skips ids with no row or empty text, so an entry with no text at all ends with no rows.
        List<LanguageString> normalized = new List<LanguageString>(languageIds.Length + extraLanguages.Count);
        for (int i = 0; i < languageIds.Length; i++)
        {
            AddNormalizedLanguageString(normalized, languageIds[i], byLanguage);
        }

        for (int i = 0; i < extraLanguages.Count; i++)
        {
            AddNormalizedLanguageString(normalized, extraLanguages[i], byLanguage);
        }

        // An entry with no rows left gets the shared empty array instead of a new zero-length one.
        entry.translations = normalized.Count == 0 ? Array.Empty<LanguageString>() : normalized.ToArray();
    }

    /// <summary>
    /// Adds the row for languageId only when it exists and has text, and stamps the row's language
    /// with the given id.
    /// </summary>
    private static void AddNormalizedLanguageString(List<LanguageString> normalized, string languageId, Dictionary<string, LanguageString> byLanguage)
    {
        if (!byLanguage.TryGetValue(languageId, out LanguageString languageString) || string.IsNullOrEmpty(languageString.text))
        {
            return;
        }

        languageString.language = languageId;
        normalized.Add(languageString);
    }
    /// <summary>
    /// Normalizes language metadata and every translation entry. Safe to call repeatedly.
    /// </summary>
    public void NormalizeAll()
    {
        // The cache is dropped first so edits made directly to defaultLanguage or languages since
        // the last read are picked up.
        InvalidateLanguageIdCache();
        NormalizeLanguages();
        // A null entries array is replaced with an empty one. Pruning is skipped because there is
        // nothing to check.
        if (entries == null)
        {
            entries = Array.Empty<Entry>();
            return;
        }

        for (int i = 0; i < entries.Length; i++)
        {
            NormalizeEntry(entries[i]);
        }

        // Pruning runs last because it needs every entry's default-language text already
        // normalized.
        PruneStaleSuppressedDuplicateEnglishKeys();
    }

    /// <summary>
    /// Replaces null definitions and null id and name strings with empty values, then rebuilds the
    /// id cache. Ids are used exactly as stored; they are neither resolved nor trimmed here.
    /// </summary>
    private void NormalizeLanguages()
    {
        defaultLanguage ??= new LanguageDefinition();
        defaultLanguage.id ??= string.Empty;
        defaultLanguage.name ??= string.Empty;
        // The default language is treated as visible and left-to-right; any values set in the
        // inspector are overwritten.
        defaultLanguage.hide = false;
        defaultLanguage.isRTL = false;

        languages ??= Array.Empty<LanguageDefinition>();
        for (int i = 0; i < languages.Length; i++)
        {
            languages[i] ??= new LanguageDefinition();
            languages[i].id ??= string.Empty;
            languages[i].name ??= string.Empty;
        }

        RebuildLanguageIdCache();
    }

    /// <summary>
    /// Collects ids default first, then the languages in array order, skipping empty ids and
    /// ordinal repeats. Example: default english with languages [english, french, French, empty]
    /// gives [english, french, French].
    /// </summary>
    private void RebuildLanguageIdCache()
    {
        List<string> ids = new List<string>();
        HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
        string defaultId = GetDefaultLanguageId();
        if (!string.IsNullOrEmpty(defaultId) && seen.Add(defaultId))
        {
            ids.Add(defaultId);
        }

        if (languages != null)
        {
            for (int i = 0; i < languages.Length; i++)
            {
                LanguageDefinition lang = languages[i];
                if (lang != null && !string.IsNullOrEmpty(lang.id) && seen.Add(lang.id))
                {
                    ids.Add(lang.id);
                }
            }
        }

        cachedAllLanguageIds = ids.ToArray();

        // With no default, every id counts as non-default. With a default but no other ids, the
        // non-default list is empty.
        if (string.IsNullOrEmpty(defaultId) || cachedAllLanguageIds.Length <= 1)
        {
            cachedNonDefaultLanguageIds = string.IsNullOrEmpty(defaultId) ? cachedAllLanguageIds : Array.Empty<string>();
        }
        else
        {
            // Copies every id except the default, keeping their order.
            string[] nonDefaults = new string[cachedAllLanguageIds.Length - 1];
            int writeIndex = 0;
            for (int i = 0; i < cachedAllLanguageIds.Length; i++)
            {
                if (!string.Equals(cachedAllLanguageIds[i], defaultId, StringComparison.Ordinal))
                {
                    nonDefaults[writeIndex++] = cachedAllLanguageIds[i];
                }
            }

            if (writeIndex == nonDefaults.Length)
            {
                cachedNonDefaultLanguageIds = nonDefaults;
            }
            else
            {
                string[] compactNonDefaults = new string[writeIndex];
                Array.Copy(nonDefaults, compactNonDefaults, writeIndex);
                cachedNonDefaultLanguageIds = compactNonDefaults;
            }
        }

        // Set only after both arrays are assigned.
        languageIdCacheValid = true;
    }
    /// <summary>
    /// Returns true when the existing rows already match what RebuildNormalizedTranslations would
    /// produce, so the array can be kept as is. Each row must be non-null, have text and carry an
    /// already-resolved language. The rows must also appear as an in-order subsequence of
    /// languageIds. Once a row matches no later configured id, it and all following rows must be
    /// unconfigured, distinct languages.
    /// </summary>
    private bool TryKeepNormalizedTranslations(Entry entry, string[] languageIds)
    {
        LanguageString[] existing = entry.translations;
        if (existing == null || languageIds == null)
        {
            return false;
        }

        int configuredIndex = 0;
        for (int i = 0; i < existing.Length; i++)
        {
            LanguageString row = existing[i];
            if (row == null || string.IsNullOrEmpty(row.language) || string.IsNullOrEmpty(row.text)
                || !string.Equals(ResolveLanguageId(row.language), row.language, StringComparison.Ordinal))
            {
                return false;
            }

            bool matchedConfiguredLanguage = false;
            // configuredIndex only moves forward, so a configured language listed after a later
            // one fails. Example: ids [english, french, german] and rows [french, english]. french
            // matches at index 1. english then finds nothing from index 2 on and reaches the
            // extra-row check, which rejects it because english is configured.
            while (configuredIndex < languageIds.Length)
            {
                if (string.Equals(row.language, languageIds[configuredIndex], StringComparison.Ordinal))
                {
                    configuredIndex++;
                    matchedConfiguredLanguage = true;
                    break;
                }

                configuredIndex++;
            }

            if (matchedConfiguredLanguage)
            {
                continue;
            }

            // The remaining rows must all be distinct, non-empty extra languages that are not configured;
            // anything else falls back to the general rebuild path.
            for (int j = i; j < existing.Length; j++)
            {
                LanguageString extraRow = existing[j];
                if (extraRow == null || string.IsNullOrEmpty(extraRow.language) || string.IsNullOrEmpty(extraRow.text)
                    || !string.Equals(ResolveLanguageId(extraRow.language), extraRow.language, StringComparison.Ordinal))
                {
                    return false;
                }

                for (int k = 0; k < languageIds.Length; k++)
                {
                    if (string.Equals(extraRow.language, languageIds[k], StringComparison.Ordinal))
                    {
                        return false;
                    }
                }

                // Compares only rows from the first extra one onward. Earlier rows are all
                // configured, so they cannot collide with an unconfigured id.
                for (int k = i; k < j; k++)
                {
                    if (string.Equals(existing[k].language, extraRow.language, StringComparison.Ordinal))
                    {
                        return false;
                    }
                }
            }

            // Returning here ends the outer loop, because the inner loop has already validated
            // every remaining row.
            return true;
        }

        // Reached when every row matched a configured language, including when there are no rows.
        return true;
    }

    /// <summary>
    /// Rewrites the suppression list to resolved ids. It drops empty ids, the default id, repeats,
    /// and any language whose text no longer equals a non-empty default text. The array is replaced
    /// only when something changed.
    /// </summary>
    private void RefreshIdenticalToDefaultSuppression(Entry entry)
    {
        if (entry == null)
        {
            return;
        }

        string defaultLanguageId = GetDefaultLanguageId();
        string defaultText = GetTranslationText(entry, defaultLanguageId);
        string[] existing = entry.suppressedIdenticalToDefaultLanguageIds;
        // A null list becomes empty and an empty list is left alone, so the common no-suppression
        // case allocates nothing.
        if (existing == null || existing.Length == 0)
        {
            if (existing == null)
            {
                entry.suppressedIdenticalToDefaultLanguageIds = Array.Empty<string>();
            }
            return;
        }

        List<string> normalized = new List<string>(existing.Length);
        HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
        bool changed = false;
        for (int i = 0; i < existing.Length; i++)
        {
            string languageId = ResolveLanguageId(existing[i]);
            // Example: default text Taxi with the list [Spanish, spanish, german], where the
            // Spanish text is Taxi and the German text is Taxe, gives [spanish]. The first item is
            // resolved and kept, the second is a repeat, and the third no longer matches.
            if (string.IsNullOrEmpty(languageId)
                || string.Equals(languageId, defaultLanguageId, StringComparison.Ordinal)
                || !seen.Add(languageId)
                || !ShouldKeepIdenticalToDefaultSuppressed(languageId, defaultLanguageId, defaultText, GetTranslationText(entry, languageId), true))
            {
                changed = true;
                continue;
            }

            if (!string.Equals(existing[i], languageId, StringComparison.Ordinal))
            {
                changed = true;
            }

            normalized.Add(languageId);
        }

        // Leaves the original array reference in place when nothing was dropped or renamed.
        if (!changed && normalized.Count == existing.Length)
        {
            return;
        }

        entry.suppressedIdenticalToDefaultLanguageIds = normalized.Count == 0 ? Array.Empty<string>() : normalized.ToArray();
    }

    /// <summary>
    /// Computes a deterministic hash of the current language metadata and translations.
    /// Only logical content is hashed; lastUpdatedUtc is not part of the fingerprint.
    /// </summary>
    public string ComputeContentFingerprint()
    {
        // Normalization runs first so the same content in different raw shapes hashes the same,
        // for example legacy language tokens or unordered rows. It also modifies the asset.
        NormalizeAll();

        LanguageDefinition[] configuredLanguages = languages ?? Array.Empty<LanguageDefinition>();
        // The payload holds only keys, aliases, notes, translation rows and language metadata.
        // Suppression lists and lastUpdatedUtc are left out, so changing them does not alter the
        // fingerprint. A default with neither id nor name, and an empty language list, are passed
        // as null.
        string stablePayload = JsonUtility.ToJson(new ContentFingerprintPayload
        {
            entries = Array.ConvertAll(entries ?? Array.Empty<Entry>(), ToContentFingerprintEntry),
            defaultLanguage = HasLanguageContent(defaultLanguage) ? ToContentFingerprintLanguage(defaultLanguage) : null,
            languages = configuredLanguages.Length == 0 ? null : Array.ConvertAll(configuredLanguages, ToContentFingerprintLanguage)
        });

        using (SHA256 sha = SHA256.Create())
        {
            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(stablePayload));
            // BitConverter gives hyphen-separated uppercase hex pairs. Removing the hyphens yields
            // a 64-character uppercase hex string for the 32-byte SHA-256 hash.
            return BitConverter.ToString(hash).Replace("-", string.Empty);
        }
    }

    /// <summary>
    /// Parses lastUpdatedUtc, which is human-readable metadata.
    /// Returns false when the value is empty or cannot be parsed as a timestamp.
    /// </summary>
    public bool TryGetLastUpdatedUtc(out DateTime lastUpdatedUtc)
    {
        // The invariant culture makes parsing independent of the machine locale. RoundtripKind
        // keeps the kind encoded in the text, so a value ending in Z parses as UTC.
        if (!string.IsNullOrEmpty(this.lastUpdatedUtc)
            && DateTime.TryParse(this.lastUpdatedUtc, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out lastUpdatedUtc))
        {
            return true;
        }

        lastUpdatedUtc = default;
        return false;
    }

    /// <summary>
    /// Builds lookup dictionaries ready for runtime and editor consumers.
    /// byKey includes primary keys and valid alias keys.
    /// </summary>
    public void BuildLookup(out Dictionary<string, Entry> byKey, out Dictionary<string, List<string>> englishToKeys, out HashSet<string> duplicateKeys, out List<(string, string)> duplicateEnglishPairs, out List<(string, string)> missingTranslations, out List<(string, string)> identicalToDefaultTranslations, out HashSet<string> keysEndingWithUnderscore, bool normalize = true)
    {
        // Passing false leaves the data unmodified. Lookups still find text because
        // GetTranslationTextAt falls back to a search when rows are out of configured order.
        if (normalize)
        {
            NormalizeAll();
        }

        // All outputs are created fresh even when entries is null, so callers never receive null
        // collections.
        byKey = new Dictionary<string, Entry>(StringComparer.Ordinal);
        englishToKeys = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        duplicateKeys = new HashSet<string>(StringComparer.Ordinal);
        duplicateEnglishPairs = new List<(string, string)>();
        missingTranslations = new List<(string, string)>();
        identicalToDefaultTranslations = new List<(string, string)>();
        keysEndingWithUnderscore = new HashSet<string>(StringComparer.Ordinal);

        if (entries == null)
        {
            return;
        }

        string[] languageIds = GetAllLanguageIds();
        string defaultLanguageId = GetDefaultLanguageId();
        bool defaultLanguageConfigured = !string.IsNullOrEmpty(defaultLanguageId);
        int firstNonDefaultLanguageIndex = defaultLanguageConfigured ? 1 : 0;
        for (int i = 0; i < entries.Length; i++)
        {
            Entry entry = entries[i];
            // Entries with null or whitespace keys are left out of every output.
            if (entry == null || string.IsNullOrWhiteSpace(entry.key))
            {
                continue;
            }

            if (KeyEndsWithUnderscore(entry.key))
            {
                keysEndingWithUnderscore.Add(entry.key);
            }

            // The first entry with a key owns it in byKey. Later entries with the same key are
            // only recorded in duplicateKeys.
            if (byKey.ContainsKey(entry.key))
            {
                duplicateKeys.Add(entry.key);
            }
            else
            {
                byKey[entry.key] = entry;
            }

            if (entry.aliasKeys != null)
            {
                for (int aliasIndex = 0; aliasIndex < entry.aliasKeys.Length; aliasIndex++)
                {
                    string alias = entry.aliasKeys[aliasIndex];
                    if (string.IsNullOrWhiteSpace(alias))
                    {
                        continue;
                    }

                    if (KeyEndsWithUnderscore(alias))
                    {
                        keysEndingWithUnderscore.Add(alias);
                    }

                    // An alias that collides with an earlier key or alias flags the alias, this
                    // entry's key and the owning entry's key, so order matters. Example: entry a
                    // with alias b, then entry b, flags only b. Entry b first, then entry a with
                    // alias b, flags both b and a.
                    if (byKey.ContainsKey(alias))
                    {
                        duplicateKeys.Add(alias);
                        duplicateKeys.Add(entry.key);
                        if (byKey.TryGetValue(alias, out Entry owner) && owner != null && !string.IsNullOrEmpty(owner.key))
                        {
                            duplicateKeys.Add(owner.key);
                        }
                    }
                    else
                    {
                        byKey[alias] = entry;
                    }
                }
            }

            // With a default configured, index 0 is tried first because normalized rows put the
            // default there. Without one, index -1 skips the fast path and the empty id yields
            // empty text.
            string defaultText = GetTranslationTextAt(entry, defaultLanguageConfigured ? 0 : -1, defaultLanguageId);
            if (!englishToKeys.TryGetValue(defaultText, out List<string> keysWithText))
            {
                keysWithText = new List<string>();
                englishToKeys[defaultText] = keysWithText;
            }
            // Entries are grouped by their exact default text, including the empty string, which
            // the pair pass below ignores.
            keysWithText.Add(entry.key);

            // Starts after the default so only the other languages are checked. The loop index
            // doubles as the expected row position for the fast path. That position holds only
            // while no earlier configured language is missing from the entry.
            for (int languageIndex = firstNonDefaultLanguageIndex; languageIndex < languageIds.Length; languageIndex++)
            {
                string languageId = languageIds[languageIndex];
                string text = GetTranslationTextAt(entry, languageIndex, languageId);
                // Empty or absent text is reported as missing even for keys ending in an
                // underscore. Callers can filter those keys with keysEndingWithUnderscore.
                if (string.IsNullOrEmpty(text))
                {
                    missingTranslations.Add((entry.key, languageId));
                }
                else if (!string.IsNullOrEmpty(defaultText)
                    && string.Equals(text, defaultText, StringComparison.Ordinal)
                    && !IsIdenticalToDefaultSuppressed(entry, languageId, defaultLanguageId))
                {
                    // Identical text counts only when the default text is non-empty and the
                    // language is not suppressed for this entry.
                    identicalToDefaultTranslations.Add((entry.key, languageId));
                }
            }
        }

        foreach (KeyValuePair<string, List<string>> pair in englishToKeys)
        {
            // Empty default text and texts used by only one key produce no pairs.
            if (pair.Key.Length == 0 || pair.Value.Count <= 1)
            {
                continue;
            }

            // Each unordered pair is reported once, with keys in entry order. Example: three
            // entries sharing one text give (a,b), (a,c) and (b,c) unless suppressed.
            for (int i = 0; i < pair.Value.Count; i++)
            {
                for (int j = i + 1; j < pair.Value.Count; j++)
                {
                    string keyA = pair.Value[i];
                    string keyB = pair.Value[j];
                    // Keys are resolved back to entries through byKey, so for a repeated key the
                    // first entry with that key supplies the suppression list.
                    if (!byKey.TryGetValue(keyA, out Entry entryA) || !byKey.TryGetValue(keyB, out Entry entryB) || !IsDuplicateEnglishSuppressed(entryA, entryB))
                    {
                        duplicateEnglishPairs.Add((keyA, keyB));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tries the row at languageIndex first and accepts it only if its language matches exactly.
    /// Otherwise it falls back to the resolving linear search in GetTranslationText. Null text
    /// becomes empty.
    /// </summary>
    private static string GetTranslationTextAt(Entry entry, int languageIndex, string languageId)
    {
        if (entry?.translations == null)
        {
            return string.Empty;
        }

        if (languageIndex >= 0
            && languageIndex < entry.translations.Length
            && entry.translations[languageIndex] != null
            && string.Equals(entry.translations[languageIndex].language, languageId, StringComparison.Ordinal))
        {
            return entry.translations[languageIndex].text ?? string.Empty;
        }

        return GetTranslationText(entry, languageId);
    }
    /// <summary>
    /// Returns the text for one language.
    /// </summary>
    public static string GetTranslationText(Entry entry, string languageId)
    {
        if (entry?.translations == null)
        {
            return string.Empty;
        }

        // Resolution lets callers pass legacy names or indexes. Spanish and 1 both find a row
        // stored as spanish.
        string canonical = ResolveLanguageId(languageId);
        if (string.IsNullOrEmpty(canonical))
        {
            return string.Empty;
        }

        // Returns the first matching row, so when unnormalized data holds two rows for one
        // language the earlier one wins.
        foreach (LanguageString lang in entry.translations)
        {
            if (lang != null && LanguageIdsMatch(lang.language, canonical))
            {
                return lang.text ?? string.Empty;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Sets language text on an entry. Unconfigured empty strings are ignored to keep the export schema stable.
    /// </summary>
    public void SetTranslationText(Entry entry, string languageId, string text)
    {
        if (entry == null)
        {
            return;
        }

        // Tokens that resolve to empty are ignored.
        string canonical = ResolveLanguageId(languageId);
        if (string.IsNullOrEmpty(canonical))
        {
            return;
        }

        entry.translations ??= Array.Empty<LanguageString>();

        // An existing row is overwritten even with empty text. NormalizeEntry below then drops
        // that row, because rows without text are not kept.
        int index = IndexOfLanguage(entry, canonical);
        if (index >= 0)
        {
            entry.translations[index].text = text ?? string.Empty;
        }
        else if (!string.IsNullOrEmpty(text) && IsKnownLanguageId(canonical))
        {
            // A new row is appended only for non-empty text in a configured language. Setting text
            // for an unknown language with no existing row does nothing.
            Array.Resize(ref entry.translations, entry.translations.Length + 1);
            entry.translations[^1] = new LanguageString
            {
                language = canonical,
                text = text
            };
        }

        // Normalizing after every set reorders the rows into configured order. It also refreshes
        // identical-to-default suppressions, which may drop one whose text now differs.
        NormalizeEntry(entry);
    }
    /// <summary>
    /// True when a non-default translation is intentionally equal to the default text.
    /// This covers valid equivalent/transliterated words while leaving untranslated accidents reportable.
    /// </summary>
    public bool IsIdenticalToDefaultSuppressed(Entry entry, string languageId)
    {
        // The instance overload supplies the configured default id. The static overload lets
        // callers without a database pass one explicitly.
        return IsIdenticalToDefaultSuppressed(entry, languageId, GetDefaultLanguageId());
    }

    public static bool IsIdenticalToDefaultSuppressed(Entry entry, string languageId, string defaultLanguageId)
    {
        string languageKey = ResolveLanguageId(languageId);
        string defaultId = ResolveLanguageId(defaultLanguageId);
        // The default language itself is never reported as suppressed.
        if (entry?.suppressedIdenticalToDefaultLanguageIds == null
            || string.IsNullOrEmpty(languageKey)
            || string.Equals(languageKey, defaultId, StringComparison.Ordinal))
        {
            return false;
        }

        for (int i = 0; i < entry.suppressedIdenticalToDefaultLanguageIds.Length; i++)
        {
            // Stored ids are compared both raw and resolved, so a list still holding a legacy
            // token such as Spanish matches spanish.
            if (LanguageIdsMatch(entry.suppressedIdenticalToDefaultLanguageIds[i], languageKey))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Marks or clears an Entry/Language pair as intentionally identical to the default language.
    /// The default language itself cannot be suppressed because it has no fallback.
    /// </summary>
    public void SetIdenticalToDefaultSuppressed(Entry entry, string languageId, bool suppressed)
    {
        // Returns without changes for a null entry or any token that resolves to the default
        // language.
        if (entry == null || IsDefaultLanguageId(languageId))
        {
            return;
        }

        // Normalizing first puts the entry's rows and lists in canonical form before the list is
        // edited.
        NormalizeEntry(entry);
        string languageKey = ResolveLanguageId(languageId);
        if (string.IsNullOrEmpty(languageKey) || IsDefaultLanguageId(languageKey))
        {
            return;
        }

        SetSuppressedIdenticalToDefaultLanguageId(entry, languageKey, suppressed);
        // After an add, the refresh drops the new id again unless that language's text currently
        // equals the non-empty default text. Only real matches stay suppressed.
        if (suppressed)
        {
            RefreshIdenticalToDefaultSuppression(entry);
        }
    }
    /// <summary>
    /// True when the same words are intentionally suppressed between the two entries in either direction.
    /// </summary>
    public static bool IsDuplicateEnglishSuppressed(Entry entry, Entry otherEntry)
    {
        if (entry == null || otherEntry == null)
        {
            return false;
        }

        // Either direction is enough, so a one-sided entry left by direct edits still suppresses
        // the pair.
        return HasSuppressedDuplicateEnglishKey(entry, otherEntry.key)
            || HasSuppressedDuplicateEnglishKey(otherEntry, entry.key);
    }

    /// <summary>
    /// Marks or clears an intentional duplicate-word pair. The relationship is stored on both entries
    /// so either row can suppress the diagnostic without creating one-way validation behavior.
    /// </summary>
    public static void SetDuplicateEnglishSuppressed(Entry entry, Entry otherEntry, bool suppressed)
    {
        if (entry == null || otherEntry == null)
        {
            return;
        }

        // Both sides are updated. An empty key on either entry makes the update on the other side
        // do nothing.
        SetSuppressedDuplicateEnglishKey(entry, otherEntry.key, suppressed);
        SetSuppressedDuplicateEnglishKey(otherEntry, entry.key, suppressed);
    }
    /// <summary>
    /// Resolves legacy enum-style tokens into stable data ids.
    /// Unknown values are returned unchanged after trimming so new ids can be added without enum changes.
    /// </summary>
    public static string ResolveLanguageId(string languageToken)
    {
        // Null, empty and whitespace tokens resolve to empty, and every caller here treats that as
        // no language.
        if (string.IsNullOrWhiteSpace(languageToken))
        {
            return string.Empty;
        }

        string trimmed = languageToken.Trim();
        // Tries an exact match first, then a case-insensitive scan over the map, so ENGLISH also
        // becomes english. Tokens not in the map are returned trimmed, with their case intact.
        if (LegacyLanguageIdMap.TryGetValue(trimmed, out string canonical))
        {
            return canonical;
        }

        foreach (KeyValuePair<string, string> pair in LegacyLanguageIdMap)
        {
            if (string.Equals(pair.Key, trimmed, StringComparison.OrdinalIgnoreCase))
            {
                return pair.Value;
            }
        }

        return trimmed;
    }

    /// <summary>
    /// Each language gets three keys: its id, its capitalized name and its position as a decimal
    /// string. So 0 maps to english and 14 maps to czech.
    /// </summary>
    private static Dictionary<string, string> CreateLegacyLanguageIdMap()
    {
        string[] ids = { "english", "spanish", "french", "german", "italian", "portuguese", "dutch", "polish", "romanian", "swahili", "turkish", "vietnamese", "hebrew", "russian", "czech" };
        string[] names = { "English", "Spanish", "French", "German", "Italian", "Portuguese", "Dutch", "Polish", "Romanian", "Swahili", "Turkish", "Vietnamese", "Hebrew", "Russian", "Czech" };
        Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.Ordinal);
        for (int i = 0; i < ids.Length; i++)
        {
            string id = ids[i];
            map[id] = id;
            map[names[i]] = id;
            map[i.ToString()] = id;
        }

        return map;
    }

    /// <summary>
    /// Matches when the stored value is already the resolved id or resolves to it. The second
    /// argument is expected to be resolved already.
    /// </summary>
    private static bool LanguageIdsMatch(string storedLanguageId, string resolvedLanguageId)
    {
        return string.Equals(storedLanguageId, resolvedLanguageId, StringComparison.Ordinal)
            || string.Equals(ResolveLanguageId(storedLanguageId), resolvedLanguageId, StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns the index of the first row whose language matches, or -1. SetTranslationText uses it
    /// to overwrite a row rather than append one.
    /// </summary>
    private static int IndexOfLanguage(Entry entry, string languageId)
    {
        if (entry?.translations == null || string.IsNullOrEmpty(languageId))
        {
            return -1;
        }

        for (int i = 0; i < entry.translations.Length; i++)
        {
            LanguageString lang = entry.translations[i];
            if (lang != null && LanguageIdsMatch(lang.language, languageId))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Exact ordinal match on raw keys; aliases are not consulted.
    /// </summary>
    private static bool HasSuppressedDuplicateEnglishKey(Entry entry, string otherKey)
    {
        if (entry?.suppressedDuplicateEnglishKeys == null || string.IsNullOrEmpty(otherKey))
        {
            return false;
        }

        for (int i = 0; i < entry.suppressedDuplicateEnglishKeys.Length; i++)
        {
            if (string.Equals(entry.suppressedDuplicateEnglishKeys[i], otherKey, StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Edits a copy of the list, then runs the shared normalization, which also drops blanks,
    /// repeats and the entry's own key.
    /// </summary>
    private static void SetSuppressedDuplicateEnglishKey(Entry entry, string otherKey, bool suppressed)
    {
        if (entry == null || string.IsNullOrEmpty(otherKey))
        {
            return;
        }

        List<string> suppressedKeys = entry.suppressedDuplicateEnglishKeys != null
            ? entry.suppressedDuplicateEnglishKeys.ToList()
            : new List<string>();

        if (suppressed)
        {
            if (!suppressedKeys.Any(key => string.Equals(key, otherKey, StringComparison.Ordinal)))
            {
                suppressedKeys.Add(otherKey);
            }
        }
        else
        {
            suppressedKeys.RemoveAll(key => string.Equals(key, otherKey, StringComparison.Ordinal));
        }

        entry.suppressedDuplicateEnglishKeys = NormalizeSuppressedDuplicateEnglishKeys(entry.key, suppressedKeys.ToArray());
    }

    /// <summary>
    /// Unlike the duplicate-key list, this list matches ids through LanguageIdsMatch, so removing
    /// spanish also removes a stored Spanish.
    /// </summary>
    private static void SetSuppressedIdenticalToDefaultLanguageId(Entry entry, string languageId, bool suppressed)
    {
        if (entry == null || string.IsNullOrEmpty(languageId))
        {
            return;
        }

        List<string> suppressedLanguages = entry.suppressedIdenticalToDefaultLanguageIds != null
            ? entry.suppressedIdenticalToDefaultLanguageIds.ToList()
            : new List<string>();

        if (suppressed)
        {
            if (!suppressedLanguages.Any(id => LanguageIdsMatch(id, languageId)))
            {
                suppressedLanguages.Add(languageId);
            }
        }
        else
        {
            suppressedLanguages.RemoveAll(id => LanguageIdsMatch(id, languageId));
        }

        // An empty result is stored as the shared empty array.
        entry.suppressedIdenticalToDefaultLanguageIds = suppressedLanguages.Count == 0
            ? Array.Empty<string>()
            : suppressedLanguages.ToArray();
    }

    /// <summary>
    /// Keeps a suppression only while it is set, the language is not the default, and both texts
    /// are non-empty and ordinally equal. RefreshIdenticalToDefaultSuppression passes true for
    /// currentlySuppressed.
    /// </summary>
    private static bool ShouldKeepIdenticalToDefaultSuppressed(string languageId, string defaultLanguageId, string defaultText, string text, bool currentlySuppressed)
    {
        if (!currentlySuppressed
            || string.IsNullOrEmpty(languageId)
            || string.Equals(languageId, defaultLanguageId, StringComparison.Ordinal))
        {
            return false;
        }

        return !string.IsNullOrEmpty(defaultText)
            && !string.IsNullOrEmpty(text)
            && string.Equals(text, defaultText, StringComparison.Ordinal);
    }

    /// <summary>
    /// Null entries map to null so array positions are preserved. Suppression lists are not copied,
    /// so they do not affect the hash.
    /// </summary>
    private static ContentFingerprintEntry ToContentFingerprintEntry(Entry entry)
    {
        if (entry == null)
        {
            return null;
        }

        return new ContentFingerprintEntry
        {
            key = entry.key,
            aliasKeys = entry.aliasKeys ?? Array.Empty<string>(),
            aiNote = entry.aiNote,
            translations = Array.ConvertAll(entry.translations ?? Array.Empty<LanguageString>(), ToContentFingerprintLanguageString)
        };
    }

    /// <summary>
    /// Copies language and text as stored. After NormalizeAll these are resolved ids and non-empty
    /// text.
    /// </summary>
    private static ContentFingerprintLanguageString ToContentFingerprintLanguageString(LanguageString languageString)
    {
        if (languageString == null)
        {
            return null;
        }

        return new ContentFingerprintLanguageString
        {
            language = languageString.language,
            text = languageString.text
        };
    }

    /// <summary>
    /// Null strings become empty so unset and empty ids hash alike.
    /// </summary>
    private static ContentFingerprintLanguage ToContentFingerprintLanguage(LanguageDefinition language)
    {
        if (language == null)
        {
            return null;
        }

        return new ContentFingerprintLanguage
        {
            id = language.id ?? string.Empty,
            name = language.name ?? string.Empty,
            hide = language.hide,
            isRTL = language.isRTL,
            farsi = language.farsi,
            preserveNumbers = language.preserveNumbers,
            fixTags = language.fixTags
        };
    }

    /// <summary>
    /// A default language with neither id nor name is left out of the payload.
    /// </summary>
    private static bool HasLanguageContent(LanguageDefinition language)
    {
        return language != null && (!string.IsNullOrEmpty(language.id) || !string.IsNullOrEmpty(language.name));
    }

    /// <summary>
    /// Only the fields declared in these mirror types reach the hashed JSON, so fields on the
    /// public classes that are not mirrored here do not change the fingerprint.
    /// </summary>
    [Serializable]
    private class ContentFingerprintPayload
    {
        public ContentFingerprintEntry[] entries = Array.Empty<ContentFingerprintEntry>();
        public ContentFingerprintLanguage defaultLanguage;
        public ContentFingerprintLanguage[] languages;
    }

    [Serializable]
    private class ContentFingerprintLanguage
    {
        public string id;
        public string name;
        public bool hide;
        public bool isRTL;
        public bool farsi;
        public bool preserveNumbers;
        public bool fixTags;
    }

    [Serializable]
    private class ContentFingerprintEntry
    {
        public string key;
        /// <summary>
        /// Mirrors the serialized-name mapping on Entry.aiNote. JsonUtility.ToJson still writes the
        /// field as aiNote.
        /// </summary>
        [FormerlySerializedAs("gptNote")]
        public string aiNote;
        public string[] aliasKeys = Array.Empty<string>();
        public ContentFingerprintLanguageString[] translations = Array.Empty<ContentFingerprintLanguageString>();
    }

    [Serializable]
    private class ContentFingerprintLanguageString
    {
        public string language;
        public string text;
    }
    /// <summary>
    /// True when the key suffix belongs to a prefix default entry, such as Credits_ or *_.
    /// These entries are placeholders/catch-alls and may legitimately be missing translations.
    /// </summary>
    public static bool KeyEndsWithUnderscore(string key)
    {
        // Example: Credits_ and _ return true; Credits and the empty string return false.
        return !string.IsNullOrEmpty(key) && key.EndsWith("_");
    }

    /// <summary>
    /// Returns aliases passed through SanitizeKey.
    /// Empty rows are preserved so name=value serializers can round-trip Unity's transient blank alias row.
    /// </summary>
    public static string[] NormalizeAliasKeys(string primaryKey, string[] aliasKeys)
    {
        // Null becomes empty; an empty array is returned as is.
        if (aliasKeys == null || aliasKeys.Length == 0)
        {
            return aliasKeys ?? Array.Empty<string>();
        }

        // Returns the original array when every alias is non-null and already sanitized, avoiding
        // an allocation. SanitizeKey returns its input reference when nothing changes, which is
        // what makes the ReferenceEquals test work.
        bool alreadyCanonical = true;
        for (int i = 0; i < aliasKeys.Length; i++)
        {
            string alias = aliasKeys[i];
            if (alias == null)
            {
                alreadyCanonical = false;
                break;
            }

            if (alias.Length != 0 && !ReferenceEquals(SanitizeKey(alias), alias))
            {
                alreadyCanonical = false;
                break;
            }
        }

        if (alreadyCanonical)
        {
            return aliasKeys;
        }

        // Null and empty aliases become empty rows, so the array keeps its length. Whitespace-only
        // aliases are sanitized into a single underscore.
        List<string> normalized = new List<string>(aliasKeys.Length);
        foreach (string alias in aliasKeys)
        {
            if (string.IsNullOrEmpty(alias))
            {
                normalized.Add(string.Empty);
                continue;
            }

            normalized.Add(SanitizeKey(alias));
        }

        return normalized.ToArray();
    }

    /// <summary>
    /// Returns the canonical alias set that should be stored on an entry.
    /// Duplicate, empty, and primary-key values are removed.
    /// </summary>
    public static string[] FinalizeAliasKeys(string primaryKey, string[] aliasKeys)
    {
        // Whitespace-only aliases are dropped before sanitizing. Aliases equal to the primary key
        // after sanitizing, and repeats, are removed in first-seen order. Example: primary key
        // menu_title with aliases [Menu Title, old-title, Old Title, empty] gives [old_title].
        if (aliasKeys == null || aliasKeys.Length == 0)
        {
            return Array.Empty<string>();
        }

        HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
        List<string> finalized = new List<string>();

        foreach (string alias in aliasKeys)
        {
            if (string.IsNullOrWhiteSpace(alias))
            {
                continue;
            }

            string normalized = SanitizeKey(alias);
            if (string.IsNullOrEmpty(normalized) || string.Equals(normalized, primaryKey, StringComparison.Ordinal))
            {
                continue;
            }

            if (seen.Add(normalized))
            {
                finalized.Add(normalized);
            }
        }

        return finalized.ToArray();
    }

    /// <summary>
    /// Removes unused empty alias rows. Call this on prune/save flows that intentionally finalize alias edits.
    /// </summary>
    public static void StripEmptyAliases(Entry entry)
    {
        // Null or empty alias arrays are left as they are.
        if (entry?.aliasKeys == null || entry.aliasKeys.Length == 0)
        {
            return;
        }

        entry.aliasKeys = FinalizeAliasKeys(entry.key, entry.aliasKeys);
    }

    /// <summary>
    /// Same fast-path pattern as NormalizeAliasKeys. The original array is returned when it has no
    /// blanks, no key equal to the primary key and no repeats. Otherwise those are removed, keeping
    /// first occurrences. Keys are not sanitized.
    /// </summary>
    private static string[] NormalizeSuppressedDuplicateEnglishKeys(string primaryKey, string[] keys)
    {
        if (keys == null || keys.Length == 0)
        {
            return keys ?? Array.Empty<string>();
        }

        bool alreadyCanonical = true;
        for (int i = 0; i < keys.Length; i++)
        {
            string key = keys[i];
            if (string.IsNullOrEmpty(key) || string.Equals(key, primaryKey, StringComparison.Ordinal))
            {
                alreadyCanonical = false;
                break;
            }

            for (int j = 0; j < i; j++)
            {
                if (string.Equals(keys[j], key, StringComparison.Ordinal))
                {
                    alreadyCanonical = false;
                    break;
                }
            }

            if (!alreadyCanonical)
            {
                break;
            }
        }

        if (alreadyCanonical)
        {
            return keys;
        }

        HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
        List<string> normalized = new List<string>();
        foreach (string key in keys)
        {
            if (string.IsNullOrEmpty(key) || string.Equals(key, primaryKey, StringComparison.Ordinal))
            {
                continue;
            }

            if (seen.Add(key))
            {
                normalized.Add(key);
            }
        }

        return normalized.ToArray();
    }

    /// <summary>
    /// Keeps a suppressed key only when it names an existing entry and both entries have the same
    /// non-empty default-language text. Example: a and b both read Play and suppress each other.
    /// After b changes to Start, both sides drop the suppression on the next NormalizeAll.
    /// </summary>
    private void PruneStaleSuppressedDuplicateEnglishKeys()
    {
        if (entries == null || entries.Length == 0)
        {
            return;
        }

        // Scans first so the common case with no suppressions skips building the key map.
        bool hasSuppressedKeys = false;
        for (int i = 0; i < entries.Length; i++)
        {
            if (entries[i]?.suppressedDuplicateEnglishKeys != null && entries[i].suppressedDuplicateEnglishKeys.Length != 0)
            {
                hasSuppressedKeys = true;
                break;
            }
        }

        if (!hasSuppressedKeys)
        {
            return;
        }

        string defaultLanguageId = GetDefaultLanguageId();
        Dictionary<string, Entry> byKey = new Dictionary<string, Entry>(StringComparer.Ordinal);
        for (int i = 0; i < entries.Length; i++)
        {
            Entry entry = entries[i];
            // The first entry with a key is used, as in BuildLookup. Aliases are not included, so
            // a suppression naming an alias is dropped.
            if (entry == null || string.IsNullOrEmpty(entry.key) || byKey.ContainsKey(entry.key))
            {
                continue;
            }

            byKey[entry.key] = entry;
        }

        for (int i = 0; i < entries.Length; i++)
        {
            Entry entry = entries[i];
            if (entry?.suppressedDuplicateEnglishKeys == null || entry.suppressedDuplicateEnglishKeys.Length == 0)
            {
                continue;
            }

            string text = GetTranslationText(entry, defaultLanguageId);
            List<string> kept = new List<string>(entry.suppressedDuplicateEnglishKeys.Length);
            for (int j = 0; j < entry.suppressedDuplicateEnglishKeys.Length; j++)
            {
                string otherKey = entry.suppressedDuplicateEnglishKeys[j];
                if (!byKey.TryGetValue(otherKey, out Entry otherEntry) || otherEntry == null)
                {
                    continue;
                }

                string otherText = GetTranslationText(otherEntry, defaultLanguageId);
                if (!string.IsNullOrEmpty(text)
                    && !string.IsNullOrEmpty(otherText)
                    && string.Equals(text, otherText, StringComparison.Ordinal))
                {
                    kept.Add(otherKey);
                }
            }

            // The list is replaced only when something was removed; otherwise the existing
            // reference stays.
            if (kept.Count != entry.suppressedDuplicateEnglishKeys.Length)
            {
                entry.suppressedDuplicateEnglishKeys = kept.ToArray();
            }
        }
    }

    /// <summary>
    /// Canonicalizes a key token to lowercase alphanumeric plus underscore.
    /// Disallowed characters become underscores, and runs of underscores collapse into one.
    /// </summary>
    public static string SanitizeKey(string value)
    {
        // Example: Main Menu--Title! becomes main_menu_title_. A trailing disallowed character
        // leaves a trailing underscore, and a leading one leaves a leading underscore.
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        // The fast scan returns the input reference when it holds only lowercase letters or digits
        // and single underscores.
        bool alreadyCanonical = true;
        for (int i = 0; i < value.Length; i++)
        {
            char raw = value[i];
            // Letters and digits include non-ASCII ones, so é is kept as é.
            if (char.IsLetterOrDigit(raw))
            {
                if (char.ToLowerInvariant(raw) != raw)
                {
                    alreadyCanonical = false;
                    break;
                }

                continue;
            }

            if (raw != '_' || (i > 0 && value[i - 1] == '_'))
            {
                alreadyCanonical = false;
                break;
            }
        }

        if (alreadyCanonical)
        {
            return value;
        }

        // Rewrites in place over a copy of the characters. writeIndex never passes i, so
        // chars[writeIndex - 1] is already-written output, which is what collapses runs of
        // underscores.
        char[] chars = value.ToCharArray();
        int writeIndex = 0;
        for (int i = 0; i < chars.Length; i++)
        {
            char raw = char.IsLetterOrDigit(chars[i]) ? char.ToLowerInvariant(chars[i]) : '_';
            if (raw == '_' && writeIndex > 0 && chars[writeIndex - 1] == '_')
            {
                continue;
            }

            chars[writeIndex++] = raw;
        }

        // A result of the same length that equals the input returns the original reference.
        if (writeIndex == value.Length)
        {
            bool unchanged = true;
            for (int i = 0; i < writeIndex; i++)
            {
                if (chars[i] != value[i])
                {
                    unchanged = false;
                    break;
                }
            }

            if (unchanged)
            {
                return value;
            }
        }

        return new string(chars, 0, writeIndex);
    }
    /// <summary>
    /// Creates a stable prefix-default key, trimming and sanitizing user input before forcing a trailing underscore.
    /// Empty or invalid input creates "_", the catch-all prefix default.
    /// </summary>
    public static string CreateDefaultKeyForPrefix(string prefix)
    {
        // Whitespace-only input skips sanitizing; otherwise the trimmed input is sanitized.
        // Credits becomes credits_, Menu__ becomes menu_, and punctuation-only input such as !!
        // becomes _.
        string sanitized = string.IsNullOrWhiteSpace(prefix) ? string.Empty : SanitizeKey(prefix.Trim());
        if (sanitized.Length == 0)
        {
            return "_";
        }

        return sanitized.EndsWith("_") ? sanitized : sanitized + "_";
    }
}
