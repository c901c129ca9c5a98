using UnityEngine;

/// <summary>
/// Global runtime translation lookup and parameter binding (dictionary, not JSON).
/// </summary>
public static class VXRLTranslationRuntimeData
{
    private static readonly VXRLTranslationLookup Lookup = new VXRLTranslationLookup();
    /// <summary>
    /// Stays true after Unload only until Unload resets it; FinalizeSessionDatabase sets it even
    /// for a null database.
    /// </summary>
    private static bool _sessionDatabaseResolved;

    /// <summary>True when a translation database is loaded.</summary>
    public static bool IsLoaded => Lookup.IsLoaded;

    /// <summary>
    /// True once the session database has been finalized; false after unload.
    /// </summary>
    public static bool SessionDatabaseResolved => _sessionDatabaseResolved;

    /// <summary>Entry count in the loaded database (0 when unloaded).</summary>
    public static int EntryCount => Lookup.Database?.entries?.Length ?? 0;

    public static bool TryGetEntry(string key, out VXRLTranslationDatabase.Entry entry) =>
        Lookup.TryGetEntry(key, out entry);

    /// <summary>Replace the session database and rebuild lookups.</summary>
    public static void FinalizeSessionDatabase(VXRLTranslationDatabase database)
    {
        // Passing the current database again rebuilds the lookup without normalizing it again.
        Lookup.SetDatabase(database);
        _sessionDatabaseResolved = true;
    }

    public static void Unload()
    {
        Lookup.Unload();
        _sessionDatabaseResolved = false;
    }

    public static void RebuildLookup() => Lookup.RebuildLookup();

    public static VXRLTranslationDatabase Database => Lookup.Database;

    public static VXRLTranslationDatabase.LanguageDefinition GetLanguageDefinition(string languageId) =>
        Lookup.Database?.GetLanguageDefinition(languageId);

    public static string Resolve(VXRLTranslation translation, string languageId) =>
        Lookup.Resolve(translation, languageId);
}
