/*
 * Runs as a Unity coroutine that downloads a JSON language database and hands it to the session
 * runtime data when the comparison helper prefers it over the bundled one. Control passes through
 * guards in a fixed order: a null bundled database, the offline settings check, the web request,
 * then parsing and the preference check. Any failure ends the coroutine and leaves the bundled
 * database in effect. Step-by-step logging depends on the log flag, but fetch failures, parse
 * errors and a successful switch are always logged.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using BrabeMex.Startup;

/// <summary>
/// Compares bundled language data with NorveVik and, if the remote <c>BrabeMexLangData.json</c> is preferred,
/// switches the current session to the remote database.
/// </summary>
public static class VXRLTranslationDatabaseResolver
{
    /// <summary>
    /// UnityWebRequest.timeout is in seconds; after 15 seconds the request aborts with a
    /// non-Success result, so the bundled data stays.
    /// </summary>
    private const int RemoteRequestTimeoutSeconds = 15;
    private const string LogPrefix = "[VXRLTranslation]";

    /// <summary>
    /// Must be driven by StartCoroutine or another enumerator runner; it returns no value and
    /// reports its outcome only through logs and FinalizeSessionDatabase.
    /// </summary>
    public static System.Collections.IEnumerator TryUpgradeFromRemoteIfNewer(VXRLTranslationDatabase bundled, bool log = false)
    {
        if (bundled == null)
        {
            if (log) Debug.LogWarning($"{LogPrefix} Remote upgrade skipped because bundled database is null.");
            yield break;
        }

        if (!ShouldTryRemoteFetch())
        {
            if (log) Debug.Log($"{LogPrefix} Remote upgrade skipped (offline or settings unavailable). {DescribeDatabase("Using bundled", bundled)}");
            yield break;
        }

        string url = GetBlobBaseUrl() + "/BrabeMexLangData.json";
        if (log) Debug.Log($"{LogPrefix} Fetching remote language database from {url}");

        // The using declaration disposes the request whenever the iterator ends, including every
        // early yield break below and a stopped coroutine.
        using var request = UnityWebRequest.Get(url);
        request.timeout = RemoteRequestTimeoutSeconds;
        // Execution resumes here only once the request has completed, failed or timed out.
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogWarning($"{LogPrefix} Remote fetch failed; keeping bundled database. result={request.result}, error={request.error}, url={url}");
            yield break;
        }

        // Used only for the log line; a missing handler or data array yields 0 rather than
        // throwing.
        int byteLength = request.downloadHandler?.data?.Length ?? 0;
        if (log) Debug.Log($"{LogPrefix} Remote fetch succeeded ({byteLength} bytes).");

        // Covers parsing, comparison and the switch, so malformed JSON or a failing conversion is
        // caught below; C# forbids yield return inside a try that has a catch, so exits here use
        // yield break.
        try
        {
            var remote = VXRLTranslationDatabaseJson.FromJson(request.downloadHandler.text);
            int remoteCount = remote.entries?.Length ?? 0;
            if (log)
            {
                Debug.Log($"{LogPrefix} Remote metadata: lastUpdatedUtc='{remote.lastUpdatedUtc}', " +
                          $"fingerprint='{remote.contentFingerprint}', entries={remoteCount}");
                Debug.Log($"{LogPrefix} Bundled metadata: lastUpdatedUtc='{bundled.lastUpdatedUtc}', " +
                          $"fingerprint='{bundled.ContentFingerprint}', entries={bundled.entries?.Length ?? 0}");
            }

            // The decision rests only on the two timestamps and fingerprints; entry counts are
            // logged but never compared.
            bool prefersRemote = VXRLTranslationDatabaseJson.ShouldPreferRemoteOverBundled(
                bundled.lastUpdatedUtc,
                bundled.ContentFingerprint,
                remote.lastUpdatedUtc,
                remote.contentFingerprint);

            if (log)
            {
                Debug.Log($"{LogPrefix} ShouldPreferRemoteOverBundled={prefersRemote} " +
                          $"(bundledTs='{bundled.lastUpdatedUtc}', remoteTs='{remote.lastUpdatedUtc}', " +
                          $"sameFingerprint={bundled.ContentFingerprint == remote.contentFingerprint})");
            }

            if (!prefersRemote)
            {
                if (log) Debug.Log($"{LogPrefix} Keeping bundled language database.");
                yield break;
            }

            var database = remote.ToDatabase();
            // This is the only place the session database is replaced; every earlier exit leaves
            // it unchanged.
            VXRLTranslationRuntimeData.FinalizeSessionDatabase(database);

            Debug.Log($"{LogPrefix} Switched to remote language database. {DescribeDatabase("Remote active", database)}");
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"{LogPrefix} Failed to parse remote language database; keeping bundled. {ex.Message}");
            Debug.LogException(ex);
        }
    }

    private static string DescribeDatabase(string label, VXRLTranslationDatabase database)
    {
        if (database == null)
        {
            return $"{label}: <null>";
        }

        return $"{label}: entries={database.entries?.Length ?? 0}, " +
               $"lastUpdatedUtc='{database.lastUpdatedUtc}', " +
               $"fingerprint='{database.ContentFingerprint}'";
    }

    /// <summary>
    /// A missing settings instance or any exception while reading the settings is treated as
    /// offline, so the fetch is skipped.
    /// </summary>
    private static bool ShouldTryRemoteFetch()
    {
        try
        {
            return VXRLOfflineLabsSettings.Instance != null
                   && VXRLOfflineLabsSettings.ShouldConnectToInternet;
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[VXRLTranslation] Unable to read offline settings; skipping remote fetch. {ex.Message}");
            return false;
        }
    }

    private static string GetBlobBaseUrl()
    {
        // The configured blob URL is used when it is set. Otherwise the URL falls back to the
        // internal blob base plus "/brabemex".
        if (!string.IsNullOrEmpty(NorveVikLinks.BrabeMexBlob))
        {
            return NorveVikLinks.BrabeMexBlob;
        }

        return NorveVikLinks.NexusBlobsInternal + "/brabemex";
    }
}
