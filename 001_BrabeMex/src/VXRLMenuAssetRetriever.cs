/*
 * Loads images, raw bytes, text and line lists from URLs or file paths through UnityWebRequest,
 * and keeps local copies of remote images under Application.persistentDataPath. Most loaders come
 * in pairs: a coroutine that reports its result through a callback, and a Task wrapper that starts
 * that coroutine on CoroutineRunner.Instance and completes a TaskCompletionSource from the
 * callback. Image caching checks for a stored file and can compare its write time with the
 * server's Last-Modified header from a HEAD request. It then downloads, swaps the new file into
 * place and stamps it with the server time. The only shared state is the set of folders already
 * created, and failures are logged and turned into null, empty or Failed results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

public static class VXRLMenuAssetRetriever
{

    // Track known storage directories to avoid repeated existence checks.
    private static readonly HashSet<string> CreatedStorageFolders = new HashSet<string>();

    private static void EnsureDirectoryCreated(string path)
    {
        // Directory.CreateDirectory already succeeds when the folder exists; the set only spares
        // the repeated filesystem call.
        if (CreatedStorageFolders.Contains(path)) return;

        System.IO.Directory.CreateDirectory(path);
        CreatedStorageFolders.Add(path);
    }

    private static string CombineUrl(string folder, string fileName)
    {
        if (string.IsNullOrEmpty(folder)) return fileName;

        if (!folder.EndsWith("/"))
            return folder + "/" + fileName;
        return folder + fileName;
    }

    public static async Task<Texture2D> DownloadTexture(string url)
    {
        // Any exception is swallowed and yields null, the same as an unsuccessful result, but only
        // the unsuccessful result is logged.
        try
        {
            using UnityWebRequest www = UnityWebRequestTexture.GetTexture(url);
            await www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to download texture from " + url + ": " + www.error);
                return null;
            }

            var texture = DownloadHandlerTexture.GetContent(www);

            return texture;

        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// On success the sprite covers the whole texture with its pivot at the bottom-left corner
    /// (Vector2.zero). A texture that is not readable is logged but still turned into a sprite. The
    /// type argument only selects the log channel on failure, and onComplete then receives null.
    /// </summary>
    public static IEnumerator LoadSpriteCoroutine(string pathway, Action<Sprite> onComplete, string type = "other")
    {
        using UnityWebRequest www = UnityWebRequestTexture.GetTexture(pathway);
        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            Texture2D texture = DownloadHandlerTexture.GetContent(www);

            if (!texture.isReadable)
            {
                Debug.LogError("Image not readable: " + pathway);
            }

            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            onComplete?.Invoke(sprite);
        }
        else
        {
            // Only the last path segment is logged, so ".../icons/tank.png" is reported as
            // "tank.png".
            var name = System.IO.Path.GetFileName(pathway);

            switch (type)
            {
                case "module":
                    VXRLDebugLogger.Logger?.Log("Sprite not found for " + name, VXRLDebugLogger.LogType.MODULE_INFO, LogType.Error);
                    break;
                case "spawnable":
                    VXRLDebugLogger.Logger?.Log("Sprite not found for " + name, VXRLDebugLogger.LogType.SPAWNABLE_INFO, LogType.Error);
                    break;
                default:
                    Debug.Log("Sprite not found for " + name);
                    break;
            }
            onComplete?.Invoke(null);
        }
    }

    public static Task<Sprite> LoadSprite(string pathway, string type = "other")
    {
        var tcs = new TaskCompletionSource<Sprite>();
        // TrySetResult is used so a repeated callback cannot throw on an already completed task.
        CoroutineRunner.Instance.StartCoroutine(LoadSpriteCoroutine(pathway, sprite => { tcs.TrySetResult(sprite); }, type));
        return tcs.Task;
    }

    public static IEnumerator DownloadTextureToStorageCoroutine(string nexusFolder, string fileName, string subfolder, Action<VXRLTextureCacheStatus> onComplete, string type = "other", bool checkServerModifiedDate = false)
    {
        // Without checkServerModifiedDate, an existing cached file is reported as AlreadyCurrent
        // and no network request is made.
        string localFolder = System.IO.Path.Combine(Application.persistentDataPath, subfolder);
        EnsureDirectoryCreated(localFolder);

        string filePath = System.IO.Path.Combine(localFolder, fileName);
        string url = CombineUrl(nexusFolder, fileName);

        if (System.IO.File.Exists(filePath) && !checkServerModifiedDate)
        {
            onComplete?.Invoke(VXRLTextureCacheStatus.AlreadyCurrent);
            yield break;
        }

        DateTime? knownServerUtc = null;
        if (System.IO.File.Exists(filePath) && checkServerModifiedDate)
        {
            using UnityWebRequest headRequest = UnityWebRequest.Head(url);
            yield return headRequest.SendWebRequest();

            // A failed HEAD request or a missing or unparseable Last-Modified header also counts
            // as AlreadyCurrent, so the cached copy is kept when the server cannot be asked.
            if (headRequest.result != UnityWebRequest.Result.Success || !TryParseHttpLastModified(headRequest.GetResponseHeader("Last-Modified"), out DateTime serverUtc))
            {
                onComplete?.Invoke(VXRLTextureCacheStatus.AlreadyCurrent);
                yield break;
            }

            // Suppose the file was stamped with server time T on the last download. If the server
            // still reports T, the times are equal and no download happens, but if it reports a
            // later time, the file is fetched again.
            if (System.IO.File.GetLastWriteTimeUtc(filePath) >= serverUtc)
            {
                // Restamping pulls a local time that is ahead of the server back to the server's
                // value, so later checks compare server time with server time.
                TryStampLastWriteTimeUtc(filePath, serverUtc);
                onComplete?.Invoke(VXRLTextureCacheStatus.AlreadyCurrent);
                yield break;
            }

            knownServerUtc = serverUtc;
        }

        // Passing the HEAD time lets the download fall back on it when the GET response carries no
        // Last-Modified header.
        yield return DownloadTextureFileCoroutine(url, filePath, System.IO.File.Exists(filePath), knownServerUtc, fileName, type, onComplete);
    }

    public static Task<VXRLTextureCacheStatus> DownloadTextureToStorage(string nexusFolder, string fileName, string subfolder, string type = "other", bool checkServerModifiedDate = false)
    {
        var tcs = new TaskCompletionSource<VXRLTextureCacheStatus>();
        CoroutineRunner.Instance.StartCoroutine(DownloadTextureToStorageCoroutine(nexusFolder, fileName, subfolder, status => { tcs.TrySetResult(status); }, type, checkServerModifiedDate));
        return tcs.Task;
    }

    private static IEnumerator DownloadTextureFileCoroutine(string url, string filePath, bool replacing, DateTime? knownServerUtc, string fileName, string type, Action<VXRLTextureCacheStatus> onComplete)
    {
        // Download to a sidecar file instead of the destination directly so a failed
        // re-download can never clobber the cached image with a partial file.
        string downloadPath = replacing ? filePath + ".download" : filePath;
        // A first download writes straight to filePath. A replacement writes to a ".download"
        // sidecar that is swapped in only after the request succeeds.
        DateTime serverUtc = default;
        bool serverTimeKnown = false;
        bool success;

        using (UnityWebRequest www = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET))
        {
            www.downloadHandler = new DownloadHandlerFile(downloadPath) { removeFileOnAbort = true };
            yield return www.SendWebRequest();

            success = www.result == UnityWebRequest.Result.Success;
            if (success && TryParseHttpLastModified(www.GetResponseHeader("Last-Modified"), out DateTime downloadedUtc))
            {
                serverUtc = downloadedUtc;
                serverTimeKnown = true;
            }
        }

        if (!success)
        {
            // On a first download the partial file is the destination itself. Deleting it stops
            // the next call from finding the file and reporting it as AlreadyCurrent.
            if (System.IO.File.Exists(downloadPath)) System.IO.File.Delete(downloadPath);

            LogMissingImage(type, fileName);
            onComplete?.Invoke(VXRLTextureCacheStatus.Failed);
            yield break;
        }

        if (replacing && !TryReplaceCachedFile(downloadPath, filePath))
        {
            onComplete?.Invoke(VXRLTextureCacheStatus.Failed);
            yield break;
        }

        // The GET response's own Last-Modified wins, and the HEAD value is used only when the GET
        // gave none.
        if (!serverTimeKnown && knownServerUtc.HasValue)
        {
            serverUtc = knownServerUtc.Value;
            serverTimeKnown = true;
        }

        // Stamp the server's own clock so the next visit's comparison is server-vs-server.
        if (serverTimeKnown) TryStampLastWriteTimeUtc(filePath, serverUtc);

        // Replaced means an older copy was overwritten, and Downloaded means no copy existed
        // before.
        onComplete?.Invoke(replacing ? VXRLTextureCacheStatus.Replaced : VXRLTextureCacheStatus.Downloaded);
    }

    // Swap the freshly downloaded file into place, keeping the previous image on disk
    // until the new one is committed so a mid-swap failure still leaves a valid file.
    private static bool TryReplaceCachedFile(string tempPath, string destinationPath)
    {
        // Any leftover .bak is removed first because File.Move throws when its target exists. The
        // destination then moves to .bak, the sidecar moves into its place, and the backup is
        // deleted last. A failure to delete the backup is only logged, and the method still
        // returns true because the new file is already in place.
        string backupPath = destinationPath + ".bak";
        try
        {
            if (System.IO.File.Exists(backupPath)) System.IO.File.Delete(backupPath);

            System.IO.File.Move(destinationPath, backupPath);
            System.IO.File.Move(tempPath, destinationPath);

            try
            {
                System.IO.File.Delete(backupPath);
            }
            catch (Exception exception)
            {
                Debug.LogError("Failed to delete previous cached image " + backupPath + ": " + exception.Message);
            }

            return true;
        }
        catch (Exception exception)
        {
            Debug.LogError("Failed to replace cached image " + destinationPath + ": " + exception.Message);

            // If the swap itself failed, put the previous image back rather than leaving a gap.
            if (!System.IO.File.Exists(destinationPath) && System.IO.File.Exists(backupPath))
            {
                try { System.IO.File.Move(backupPath, destinationPath); }
                catch (Exception restoreException) { Debug.LogError("Failed to restore cached image " + destinationPath + ": " + restoreException.Message); }
            }

            // After any failed move the sidecar still holds the new download, so it is removed
            // rather than left beside the cache.
            if (System.IO.File.Exists(tempPath))
            {
                try { System.IO.File.Delete(tempPath); }
                catch (Exception deleteException) { Debug.LogError("Failed to delete temp image " + tempPath + ": " + deleteException.Message); }
            }

            return false;
        }
    }

    private static void TryStampLastWriteTimeUtc(string filePath, DateTime serverUtc)
    {
        try
        {
            // A stamping failure is only logged: the file stays in place, but the next comparison
            // uses its real local write time instead of the server's.
            System.IO.File.SetLastWriteTimeUtc(filePath, serverUtc);
        }
        catch (Exception exception)
        {
            Debug.LogError("Failed to stamp cached image time " + filePath + ": " + exception.Message);
        }
    }

    private static bool TryParseHttpLastModified(string lastModifiedHeader, out DateTime utc)
    {
        utc = default;
        if (string.IsNullOrEmpty(lastModifiedHeader)) return false;

        // Servers are supposed to use the RFC 1123 "r" format; fall back to a general parse.
        if (DateTime.TryParseExact(lastModifiedHeader, "r", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out utc))
        {
            return true;
        }

        // The general parse accepts other layouts, and a value without a zone is read as UTC.
        return DateTime.TryParse(lastModifiedHeader, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out utc);
    }

    // type is "module", "spawnable", or anything else for a generic debug log.
    private static void LogMissingImage(string type, string fileName)
    {
        // "module" and "spawnable" go to VXRLDebugLogger at error level and are skipped when
        // Logger is null; any other type becomes a plain Debug.Log.
        switch (type)
        {
            case "module":
                VXRLDebugLogger.Logger?.Log("Image not found for " + fileName, VXRLDebugLogger.LogType.MODULE_INFO, LogType.Error);
                break;
            case "spawnable":
                VXRLDebugLogger.Logger?.Log("Image not found for " + fileName, VXRLDebugLogger.LogType.SPAWNABLE_INFO, LogType.Error);
                break;
            default:
                Debug.Log("Image not found for " + fileName);
                break;
        }
    }

    /// <summary>
    /// The pathway can be a local file URL or a remote URL, and on any unsuccessful result the
    /// callback receives null instead of bytes.
    /// </summary>
    public static IEnumerator LoadBytesFromFileCoroutine(string pathway, Action<byte[]> onComplete)
    {
        using UnityWebRequest www = UnityWebRequest.Get(pathway);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError(www.error + " | " + pathway);
            onComplete?.Invoke(null);
        }
        else
        {
            var bytes = www.downloadHandler.data;
            onComplete?.Invoke(bytes);
        }
    }

    public static Task<byte[]> LoadBytesFromFile(string pathway)
    {
        var tcs = new TaskCompletionSource<byte[]>();
        CoroutineRunner.Instance.StartCoroutine(LoadBytesFromFileCoroutine(pathway, bytes => { tcs.TrySetResult(bytes); }));
        return tcs.Task;
    }

    public static IEnumerator LoadStringFromFileCoroutine(string pathway, Action<string, UnityWebRequest.Result> onComplete)
    {
        using UnityWebRequest www = UnityWebRequest.Get(pathway);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError(www.error + " | " + pathway);
            // On failure the text is empty, but the real result is passed along, so callers can
            // tell a failed load apart from an empty file.
            onComplete?.Invoke("", www.result);
        }
        else
        {
            onComplete?.Invoke(www.downloadHandler.text, www.result);
        }
    }

    public static Task< (string, UnityWebRequest.Result)> LoadStringFromFile(string pathway)
    {
        // Outside play mode the request is awaited directly instead of being run as a coroutine on
        // CoroutineRunner.Instance.
        if (Application.isPlaying == false)
        {
            return LoadStringFromFileAsync(pathway);
        }

        var tcs = new TaskCompletionSource< (string, UnityWebRequest.Result)>();
        CoroutineRunner.Instance.StartCoroutine(LoadStringFromFileCoroutine(pathway, (text, result) =>
        {
            tcs.TrySetResult((text, result));
        }));
        return tcs.Task;
    }

    // LoadStringFromFile without running a Monobehaviour
    private async static Task<(string, UnityWebRequest.Result)> LoadStringFromFileAsync(string pathway)
    {
        try
        {
            using UnityWebRequest www = UnityWebRequest.Get(pathway);
            await www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(www.error + " | " + pathway);
                return ("", www.result);
            }

            return (www.downloadHandler.text, www.result);
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message + " | " + pathway);
            // Exceptions are mapped to ConnectionError so callers always receive a tuple instead
            // of a faulted task.
            return ("", UnityWebRequest.Result.ConnectionError);
        }
    }

    /// <summary>
    /// The text is split on "\n" and "\r" separately, so "a\r\nb" becomes ["a", "", "b"] with
    /// StringSplitOptions.None. With the default RemoveEmptyEntries it becomes ["a", "b"], and
    /// genuinely blank lines are dropped as well. On failure the callback receives an empty array,
    /// not null.
    /// </summary>
    public static IEnumerator LoadStringListFromFileCoroutine(string pathway, Action<string[]> onComplete, StringSplitOptions stringSplitOptions = StringSplitOptions.RemoveEmptyEntries)
    {
        using UnityWebRequest www = UnityWebRequest.Get(pathway);
        // Disables the Expect: 100-continue handshake for this request.
        www.useHttpContinue = false;
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError(www.error + " | " + pathway);
            onComplete?.Invoke(Array.Empty<string>());
        }
        else
        {
            // Split into lines.
            string[] lines = www.downloadHandler.text.Split(new[] { "\n", "\r" }, stringSplitOptions);

            onComplete?.Invoke(lines);
        }
    }

    public static Task<string[]> LoadStringListFromFile(string pathway, StringSplitOptions stringSplitOptions = StringSplitOptions.RemoveEmptyEntries)
    {
        var tcs = new TaskCompletionSource<string[]>();
        CoroutineRunner.Instance.StartCoroutine(LoadStringListFromFileCoroutine(pathway, lines => { tcs.TrySetResult(lines); }, stringSplitOptions));
        return tcs.Task;
    }

    public static void FileExists(string folder, string filename, Action<bool> function)
    {
        // Joins folder and name with CombineUrl, and the answer arrives only through the callback.
        string url = CombineUrl(folder, filename);
        CoroutineRunner.Instance.StartCoroutine(FileExistsCoroutine(url, function));
    }

    // Check the existence of a remote or local file without downloading the full file.
    public static IEnumerator FileExistsCoroutine(string url, Action<bool> onComplete)
    {
        if (string.IsNullOrEmpty(url))
        {
            onComplete?.Invoke(false);
            yield break;
        }

        if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.Scheme == Uri.UriSchemeFile)
        {
            onComplete?.Invoke(System.IO.File.Exists(uri.LocalPath));
            yield break;
        }

        if (!url.Contains("://") && System.IO.File.Exists(url))
        {
            onComplete?.Invoke(true);
            yield break;
        }

        using UnityWebRequest www = UnityWebRequest.Head(url);
        yield return www.SendWebRequest();

        // Any unsuccessful result is reported as false, including an HTTP error status such as
        // 404.
        onComplete?.Invoke(www.result == UnityWebRequest.Result.Success);
    }

    /// <summary>
    /// Takes a complete URL or path, unlike FileExists, which builds one from a folder and file
    /// name.
    /// </summary>
    public static Task<bool> FileExistsAsync(string url)
    {
        var tcs = new TaskCompletionSource<bool>();
        CoroutineRunner.Instance.StartCoroutine(FileExistsCoroutine(url, exists => { tcs.TrySetResult(exists); }));
        return tcs.Task;
    }
}
