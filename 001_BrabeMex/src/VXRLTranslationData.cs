using UnityEngine;

/// <summary>
/// Static access point for the translation database and its key lookup.
/// </summary>
public static class VXRLTranslationData
{
    /// <summary>Default Resources.Load path for the VXRLTranslationDatabase.</summary>
    public const string DefaultResourcePath = "VXRLTranslationDatabase";

    private static readonly VXRLTranslationLookup Lookup = new VXRLTranslationLookup();
    private static string _loadedResourcePath;

    /// <summary>Returns true once a database has been assigned or loaded.</summary>
    public static bool IsLoaded => Lookup.IsLoaded;

    /// <summary>The database currently used by VXRLTranslationLookup.</summary>
    public static VXRLTranslationDatabase Database => Lookup.Database;

    /// <summary>Assigns a database at runtime without touching Resources.</summary>
    public static void SetDatabase(VXRLTranslationDatabase database)
    {
        // Clearing the path means a later Load of any path, including the default, reloads from
        // Resources instead of keeping this database.
        _loadedResourcePath = null;
        Lookup.SetDatabase(database);
    }

    /// <summary>Loads the database from Resources if it is not already loaded.</summary>
    public static void Load(string resourcePath = null)
    {
        resourcePath = string.IsNullOrEmpty(resourcePath) ? DefaultResourcePath : resourcePath;
        // Loads again only when the path changes or nothing is loaded. Calling Load twice with the
        // same path is a no-op.
        if (Lookup.IsLoaded && _loadedResourcePath == resourcePath)
            return;

        Lookup.LoadFromResources(resourcePath);
        // The path is recorded after the load, even if no database was found. Whether IsLoaded is
        // then true depends on the lookup.
        _loadedResourcePath = resourcePath;
    }

    /// <summary>Unloads the current database and lookup cache.</summary>
    public static void Unload()
    {
        Lookup.Unload();
        _loadedResourcePath = null;
    }

    /// <summary>Rebuilds the key lookup cache from the currently loaded database.</summary>
    public static void RebuildLookup()
    {
        Lookup.RebuildLookup();
    }

    /// <summary>Attempts to get the raw database entry by key. Most code should use Resolve instead.</summary>
    public static bool TryGetEntry(string key, out VXRLTranslationDatabase.Entry entry)
    {
        return Lookup.TryGetEntry(key, out entry);
    }

    /// <summary>Returns true if a key is an alias key. canonicalKey receives the real target key.</summary>
    public static bool IsAliasKey(string key, out string canonicalKey)
    {
        return Lookup.IsAliasKey(key, out canonicalKey);
    }

    /// <summary>Returns true if a non-empty key exists either directly or as an alias.</summary>
    public static bool IsValidTranslationKey(string key)
    {
        return Lookup.IsValidTranslationKey(key);
    }

    /// <summary>Variant-tolerant reverse lookup. Loads data first so it can be used by the inspector.</summary>
    public static bool TryFindKeyByEnglish(string englishText, out string key)
    {
        EnsureLoaded();
        return Lookup.TryFindKeyByEnglish(englishText, out key);
    }

    /// <summary>Exact-only reverse lookup. Loads data first so it can be used by the inspector.</summary>
    public static bool TryFindKeyByExactEnglish(string englishText, out string key)
    {
        EnsureLoaded();
        return Lookup.TryFindKeyByExactEnglish(englishText, out key);
    }

    /// <summary>Resolves a reverse-lookup fill request. Loads data first and returns false for already-valid keys.</summary>
    public static bool TryFillTranslationKey(string currentKey, string englishText, out string resolvedKey)
    {
        EnsureLoaded();
        return Lookup.TryFillTranslationKey(currentKey, englishText, out resolvedKey);
    }

    /// <summary>Resolves a VXRLTranslation node to display text for a language id.</summary>
    public static string Resolve(VXRLTranslation translation, string languageId = null)
    {
        EnsureLoaded();
        // With no language id, the database's default is used. If no database is loaded, null is
        // passed on to Lookup.Resolve.
        return Lookup.Resolve(translation, languageId ?? Lookup.Database?.GetDefaultLanguageId());
    }

    private static void EnsureLoaded()
    {
        // Only a missing database triggers a load, so a database set through SetDatabase is never
        // replaced here.
        if (!IsLoaded)
            Load();
    }

}
