/*
 * Keeps an ordinal key-to-entry map over a translation database, built from each entry's key and
 * alias keys, and renders VXRLTranslation values from it. SetDatabase and LoadFromResources
 * normalize the database and then rebuild the map, and Unload clears both. Resolve binds
 * parameters first by resolving each one as a nested translation, then picks hardcoded text, a
 * Format template or a keyed template, adds the resolved prefix and suffix, and applies the text
 * case. Keyed templates are looked up in the requested language and may fall back to the database
 * default language. FormatTemplate turns literal backslash-n into newlines and binds placeholders
 * with string.Format.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Key-based translation lookup + parameter binding (dictionary).</summary>
internal sealed class VXRLTranslationLookup
{
    /// <summary>
    /// Caps nested Resolve calls through parameters, prefix and suffix; depths 0 to 8 render and
    /// deeper branches return empty, which ends self-referencing chains.
    /// </summary>
    private const int MaxTranslationDepth = 8;
    /// <summary>
    /// Ordinal comparer: keys and aliases match case-sensitively and byte for byte.
    /// </summary>
    private readonly Dictionary<string, VXRLTranslationDatabase.Entry> _byKey =
        new Dictionary<string, VXRLTranslationDatabase.Entry>(StringComparer.Ordinal);

    private VXRLTranslationDatabase _database;
    public bool IsLoaded => _database != null;
    public VXRLTranslationDatabase Database => _database;

    public void SetDatabase(VXRLTranslationDatabase database)
    {
        // Passing the database already held skips NormalizeAll and only rebuilds the map.
        bool canonicalizePending = ReferenceEquals(_database, database);
        _database = database;
        if (!canonicalizePending)
            _database?.NormalizeAll();

        RebuildLookup();
    }

    public void LoadFromResources(string resourcePath)
    {
        var path = string.IsNullOrEmpty(resourcePath) ? "VXRLTranslationDatabase" : resourcePath;
        _database = Resources.Load<VXRLTranslationDatabase>(path);
        _database?.NormalizeAll();
        RebuildLookup();
    }

    public void Unload()
    {
        _database = null;
        _byKey.Clear();
    }

    public void RebuildLookup()
    {
        _byKey.Clear();
        // The map is cleared first, so a null database or missing entries leaves no stale keys
        // behind.
        if (_database?.entries == null)
            return;
        foreach (var entry in _database.entries)
        {
            if (entry == null || string.IsNullOrWhiteSpace(entry.key))
                continue;
            // Keys and aliases share one map, so for any string the last entry in array order that
            // writes it wins, whether as a key or as an alias.
            _byKey[entry.key] = entry;
            if (entry.aliasKeys != null)
            {
                foreach (var alias in entry.aliasKeys)
                {
                    if (!string.IsNullOrWhiteSpace(alias))
                        _byKey[alias] = entry;
                }
            }
        }
    }

    public bool TryGetEntry(string key, out VXRLTranslationDatabase.Entry entry)
    {
        if (string.IsNullOrEmpty(key))
        {
            entry = null;
            return false;
        }

        return _byKey.TryGetValue(key, out entry);
    }

    /// <summary>True when the lookup key is a deprecated alias of the canonical key.</summary>
    public bool IsAliasKey(string key, out string canonicalKey)
    {
        canonicalKey = string.Empty;
        if (!TryGetEntry(key, out var entry) || entry == null)
            return false;

        // The canonical key also maps to its own entry, so only a different lookup string counts
        // as an alias.
        if (string.Equals(key, entry.key, StringComparison.Ordinal))
            return false;

        canonicalKey = entry.key;
        return true;
    }

    public bool IsValidTranslationKey(string key)
    {
        return !string.IsNullOrEmpty(key) && TryGetEntry(key, out _);
    }

    /// <summary>Authoring helper: find canonical key by exact English text.</summary>
    public bool TryFindKeyByExactEnglish(string englishText, out string key)
    {
        key = string.Empty;
        if (englishText == null || _database?.entries == null)
            return false;

        // Scans entries in array order and returns the first match whose key passes the underscore
        // check, so duplicate English text resolves to the earliest such entry.
        foreach (var entry in _database.entries)
        {
            if (entry == null || string.IsNullOrWhiteSpace(entry.key))
                continue;

            var authored = VXRLTranslationDatabase.GetTranslationText(
                entry,
                _database.GetDefaultLanguageId());
            if (!string.Equals(authored, englishText, StringComparison.Ordinal))
                continue;

            // Entries for which KeyEndsWithUnderscore is true are passed over, and the scan goes
            // on to later entries with the same text.
            if (VXRLTranslationDatabase.KeyEndsWithUnderscore(entry.key))
                continue;

            key = entry.key;
            return true;
        }

        return false;
    }

    /// <summary>Authoring helper: find canonical key by English text (trimmed).</summary>
    public bool TryFindKeyByEnglish(string englishText, out string key)
    {
        key = string.Empty;
        if (string.IsNullOrWhiteSpace(englishText))
            return false;

        // Leading and trailing whitespace is trimmed before the exact, case-sensitive comparison.
        return TryFindKeyByExactEnglish(englishText.Trim(), out key);
    }

    /// <summary>Looks up a key by English text when the current key is not valid.</summary>
    public bool TryFillTranslationKey(string currentKey, string englishText, out string resolvedKey)
    {
        // resolvedKey holds currentKey on every false return, so callers can assign it either way.
        resolvedKey = currentKey;
        if (IsValidTranslationKey(currentKey))
            return false;

        // Unlike TryFindKeyByEnglish, the text is compared untrimmed here.
        if (!TryFindKeyByExactEnglish(englishText, out var foundKey))
            return false;

        resolvedKey = foundKey;
        return true;
    }

    public string Resolve(VXRLTranslation translation, string languageId, int depth = 0)
    {
        if (translation == null || depth > MaxTranslationDepth)
            return string.Empty;

        // A fallback text turns off the default-language retry below, so a missing translation
        // shows FallbackText rather than default-language text.
        bool hasFallback = !string.IsNullOrEmpty(translation.FallbackText);
        string[] resolvedParameters = null;
        if (translation.Parameters != null && translation.Parameters.Length > 0)
        {
            // Parameters are resolved before the mode is checked, so the hardcoded, Format and
            // keyed branches all bind the same resolved strings.
            resolvedParameters = new string[translation.Parameters.Length];
            for (int i = 0; i < translation.Parameters.Length; i++)
            {
                resolvedParameters[i] = Resolve(translation.Parameters[i], languageId, depth + 1);
            }
        }

        if (translation.Mode == VXRLTranslationMode.Hardcoded)
        {
            // An empty result in the requested language is retried with the database's default
            // language before giving up.
            var hardcoded = translation.GetHardcodedText(languageId);
            if (string.IsNullOrEmpty(hardcoded))
                hardcoded = translation.GetHardcodedText(_database?.GetDefaultLanguageId());

            if (string.IsNullOrEmpty(hardcoded))
                return string.Empty;

            return VXRLTranslation.ApplyTextCase(
                Resolve(translation.Prefix, languageId, depth + 1) +
                FormatTemplate(hardcoded, resolvedParameters) +
                Resolve(translation.Suffix, languageId, depth + 1),
                translation.TextCase);
        }

        // A Format template is used ahead of Key, and FallbackText is never consulted on this
        // branch.
        if (!string.IsNullOrEmpty(translation.Format))
        {
            var formatted = FormatTemplate(translation.Format, resolvedParameters);
            return VXRLTranslation.ApplyTextCase(
                Resolve(translation.Prefix, languageId, depth + 1) +
                formatted +
                Resolve(translation.Suffix, languageId, depth + 1),
                translation.TextCase);
        }

        // Without a key only FallbackText is shown, with no prefix, suffix or parameter binding.
        if (string.IsNullOrEmpty(translation.Key))
        {
            if (!hasFallback)
                return string.Empty;
            return VXRLTranslation.ApplyTextCase(translation.FallbackText, translation.TextCase);
        }

        // Example: key found but empty in "fr" with no fallback falls back to the default
        // language; with a fallback the template is empty and FallbackText is returned.
        var text = Format(translation.Key, languageId, resolvedParameters, fallbackToDefault: !hasFallback);
        if (string.IsNullOrEmpty(text))
        {
            if (!hasFallback)
                return string.Empty;
            // The fallback path drops prefix and suffix as well.
            return VXRLTranslation.ApplyTextCase(translation.FallbackText, translation.TextCase);
        }

        return VXRLTranslation.ApplyTextCase(
            Resolve(translation.Prefix, languageId, depth + 1) +
            text +
            Resolve(translation.Suffix, languageId, depth + 1),
            translation.TextCase);
    }

    /// <summary>Returns true if a template (unformatted) exists for key + language.</summary>
    private bool TryGetTemplate(string key, string languageId, out string template, bool fallbackToDefault = true)
    {
        template = string.Empty;
        if (!TryGetEntry(key, out var entry))
            return false;

        // The id goes through ResolveLanguageId first; the default retry is skipped when it
        // already equals the default language, avoiding a second identical read.
        var normalizedLanguage = VXRLTranslationDatabase.ResolveLanguageId(languageId);
        var defaultLanguage = _database?.GetDefaultLanguageId() ?? string.Empty;

        var raw = VXRLTranslationDatabase.GetTranslationText(entry, normalizedLanguage);
        if (string.IsNullOrEmpty(raw) && fallbackToDefault && !string.Equals(normalizedLanguage, defaultLanguage, StringComparison.Ordinal))
            raw = VXRLTranslationDatabase.GetTranslationText(entry, defaultLanguage);

        // A null text becomes empty, so template is never null.
        template = raw ?? string.Empty;
        return !string.IsNullOrEmpty(template);
    }

    private string GetRaw(string key, string languageId, bool fallbackToDefault = true)
    {
        if (!TryGetTemplate(key, languageId, out var raw, fallbackToDefault))
            return string.Empty;

        return raw;
    }

    private string Format(string key, string languageId, IReadOnlyList<string> parameters = null, bool fallbackToDefault = true)
    {
        var raw = GetRaw(key, languageId, fallbackToDefault);
        if (string.IsNullOrEmpty(raw))
            return string.Empty;

        return FormatTemplate(raw, parameters, key);
    }

    /// <summary>
    /// Bind positional {0}, {1}, … placeholders (string.Format style). Missing params stay as literal braces.
    /// </summary>
    private string FormatTemplate(string template, IReadOnlyList<string> parameters = null, string debugKey = null)
    {
        if (string.IsNullOrEmpty(template))
            return string.Empty;

        // Literal backslash-n sequences become real newlines even when there are no parameters to
        // bind.
        template = template.Replace("\\n", "\n");

        if (parameters == null || parameters.Count == 0)
            return template;

        object[] args = new object[parameters.Count];
        for (int i = 0; i < parameters.Count; i++)
            args[i] = parameters[i] ?? string.Empty;

        try
        {
            // Example: "{0} of {1}" with one parameter throws FormatException, a warning is
            // logged, and the whole template comes back unbound, including {0}.
            return string.Format(template, args);
        }
        catch (FormatException ex)
        {
            var label = string.IsNullOrEmpty(debugKey) ? "formatted translation" : "key '" + debugKey + "'";
            // debugKey is passed only through Format, so templates from hardcoded and Format
            // branches log the generic label.
            Debug.LogWarning("VXRL translation " + label + " format failed: " + ex.Message);
            return template;
        }
    }
}
