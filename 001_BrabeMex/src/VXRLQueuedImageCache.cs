/*
 * Downloads images by id through a single coroutine run on a host MonoBehaviour, and loads stored
 * image files into textures. Every raw id is first passed through normalizeId. Ids then go either
 * into a FIFO queue through Enqueue or onto a LIFO priority stack through PrioritizeThisImage.
 * ProcessDownloads checks the stack before the queue on every pass and waits for each
 * DownloadImage task one frame at a time. The downloadedImages set and cachedTextures dictionary
 * come from the caller: this class adds ids to the set and creates, replaces and destroys textures
 * in the dictionary. The host's OnEnable and OnDisable must call OnHostEnabled and OnHostDisabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public sealed class VXRLQueuedImageCache
{
    /// <summary>
    /// A single static instance is reused for every one-second idle poll, so waiting on an empty
    /// queue allocates nothing.
    /// </summary>
    private static readonly WaitForSeconds EmptyQueueWait = new WaitForSeconds(1f);

    private readonly MonoBehaviour host;
    /// <summary>
    /// Ids whose stored file was found on disk; this class only ever adds to it.
    /// </summary>
    private readonly HashSet<string> downloadedImages;
    private readonly Dictionary<string, Texture2D> cachedTextures;
    private readonly string logType;
    private readonly Func<string, string> normalizeId;
    private readonly Func<string, VXRLImageDownloadTarget?> tryResolve;
    private readonly VXRLDebugLogger.LogType? prioritizeLogType;

    private readonly Queue<string> downloadQueue = new Queue<string>();
    private readonly Stack<string> priorityStack = new Stack<string>();
    /// <summary>
    /// Ids that are on the stack, in the queue or being downloaded; Enqueue skips them, and each is
    /// removed once processed.
    /// </summary>
    private readonly HashSet<string> pendingIds = new HashSet<string>();
    private readonly HashSet<string> priorityIds = new HashSet<string>();
    private readonly HashSet<string> validatedThisSession = new HashSet<string>();
    /// <summary>
    /// Counts downloads that ended with no stored file; ShouldAttemptDownload refuses an id once
    /// its count reaches 3.
    /// </summary>
    private readonly Dictionary<string, int> failAttempts = new Dictionary<string, int>();
    private Coroutine currentlyRunning;

    public int QueueCount => downloadQueue.Count;
    public int StackCount => priorityStack.Count;
    public int FailCount => failAttempts.Count;

    public VXRLQueuedImageCache(
        MonoBehaviour host,
        HashSet<string> downloadedImages,
        Dictionary<string, Texture2D> cachedTextures,
        string logType,
        Func<string, string> normalizeId,
        Func<string, VXRLImageDownloadTarget?> tryResolve,
        VXRLDebugLogger.LogType? prioritizeLogType = null)
    {
        this.host = host;
        this.downloadedImages = downloadedImages;
        this.cachedTextures = cachedTextures;
        this.logType = logType;
        this.normalizeId = normalizeId;
        this.tryResolve = tryResolve;
        this.prioritizeLogType = prioritizeLogType;
    }

    public void Enqueue(string rawId)
    {
        var id = normalizeId(rawId);
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        if (validatedThisSession.Contains(id) || pendingIds.Contains(id))
        {
            return;
        }

        // An explicit re-enqueue resets the count to zero, so the id gets three fresh attempts
        // while still counted by FailCount.
        if (failAttempts.ContainsKey(id))
        {
            failAttempts[id] = 0;
        }

        // A file already on disk is marked displayable at once, before any server check.
        MarkDisplayableIfCached(id);
        downloadQueue.Enqueue(id);
        pendingIds.Add(id);
        EnsureRunning();
    }

    public void PrioritizeThisImage(string rawId)
    {
        // Avoid a big backlog from frenetic scrolling.
        if (priorityStack.Count > 5)
        {
            return;
        }

        var id = normalizeId(rawId);
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        // This checks priorityIds, not pendingIds, so an id waiting in the normal queue can still
        // be pushed ahead of it.
        if (validatedThisSession.Contains(id) || priorityIds.Contains(id))
        {
            return;
        }

        if (prioritizeLogType.HasValue)
        {
            VXRLDebugLogger.Logger?.Log($"Prioritizing {id}", prioritizeLogType.Value, LogType.Log, null);
        }

        MarkDisplayableIfCached(id);
        priorityStack.Push(id);
        priorityIds.Add(id);
        pendingIds.Add(id);
        EnsureRunning();
    }

    public bool ShouldAttemptDownload(string rawId)
    {
        var id = normalizeId(rawId);
        if (validatedThisSession.Contains(id))
        {
            return false;
        }

        // No entry or fewer than three failures allows a try: 2 gives true, 3 gives false.
        return !failAttempts.TryGetValue(id, out var attempts) || attempts < 3;
    }

    /// <summary>
    /// Reads the stored file synchronously and returns true only if it decodes; the 2x2 size is a
    /// placeholder that LoadImage replaces with the image's own dimensions.
    /// </summary>
    public bool CacheImage(string rawId)
    {
        var id = normalizeId(rawId);
        if (!downloadedImages.Contains(id))
        {
            return false;
        }

        var resolved = tryResolve(id);
        if (!resolved.HasValue)
        {
            return false;
        }

        var target = resolved.Value;
        if (!System.IO.File.Exists(target.StoragePath))
        {
            return false;
        }

        var existing = System.IO.File.ReadAllBytes(target.StoragePath);
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        if (texture.LoadImage(existing))
        {
            cachedTextures[id] = texture;
            return true;
        }

        // A texture that failed to decode is destroyed so it does not stay alive as an unused
        // engine object.
        UnityEngine.Object.Destroy(texture);
        return false;
    }

    public void UnCacheImage(string rawId)
    {
        var id = normalizeId(rawId);
        if (!cachedTextures.TryGetValue(id, out var texture))
        {
            return;
        }

        // The engine texture is destroyed as well as removed, since dropping the dictionary entry
        // alone would not free it.
        UnityEngine.Object.Destroy(texture);
        cachedTextures.Remove(id);
    }

    private void MarkDisplayableIfCached(string id)
    {
        var resolved = tryResolve(id);
        if (resolved.HasValue && System.IO.File.Exists(resolved.Value.StoragePath))
        {
            downloadedImages.Add(id);
        }
    }

    private void EnsureRunning()
    {
        // A non-null handle means the loop is already running, so a second coroutine is never
        // started.
        if (currentlyRunning == null && host != null)
        {
            currentlyRunning = host.StartCoroutine(ProcessDownloads());
        }
    }

    /// <summary>
    /// Called from the host's OnDisable: deactivating the host ends the coroutine without it
    /// clearing currentlyRunning, and a host only disabled would keep it running, so it is
    /// stopped and cleared here.
    /// </summary>
    public void OnHostDisabled()
    {
        if (currentlyRunning != null)
        {
            host.StopCoroutine(currentlyRunning);
            currentlyRunning = null;
        }
    }

    /// <summary>
    /// Called from the host's OnEnable: starts the coroutine again for the ids still waiting.
    /// </summary>
    public void OnHostEnabled()
    {
        if (downloadQueue.Count > 0 || priorityStack.Count > 0)
        {
            EnsureRunning();
        }
    }

    private IEnumerator ProcessDownloads()
    {
        // The loop only ends when the host is destroyed or disabled; with nothing queued it
        // polls once a second instead of stopping, so EnsureRunning starts at most one
        // coroutine per cache.
        while (host != null)
        {
            // Popping from the stack means the most recently prioritized id is downloaded first.
            string currentFile = null;
            if (priorityStack.Count > 0)
            {
                currentFile = priorityStack.Pop();
                priorityIds.Remove(currentFile);
            }
            else if (downloadQueue.Count > 0)
            {
                currentFile = downloadQueue.Dequeue();
            }

            if (!string.IsNullOrEmpty(currentFile))
            {
                // Ids refused here are still removed from pendingIds below, so they can be
                // enqueued again later.
                if (ShouldAttemptDownload(currentFile))
                {
                    var downloadTask = DownloadImage(currentFile);
                    // Polling IsCompleted and yielding null spreads the wait over frames instead
                    // of blocking the frame.
                    while (!downloadTask.IsCompleted)
                    {
                        yield return null;
                    }

                    // A faulted task is logged but not rethrown, so one failed id does not end the
                    // loop.
                    if (downloadTask.IsFaulted)
                    {
                        Debug.LogException(downloadTask.Exception);
                    }
                }

                pendingIds.Remove(currentFile);
            }
            else
            {
                yield return EmptyQueueWait;
            }
        }

        // Reached when the host has been destroyed, clearing the handle so EnsureRunning can start
        // again.
        currentlyRunning = null;
    }

    private async Task DownloadImage(string id)
    {
        var resolved = tryResolve(id);
        if (!resolved.HasValue)
        {
            return;
        }

        var target = resolved.Value;
        // An existing file is marked before the server check so it can be shown while the check
        // runs.
        if (System.IO.File.Exists(target.StoragePath))
        {
            downloadedImages.Add(id);
        }

        var status = await VXRLMenuAssetRetriever
            .DownloadTextureToStorage(target.NexusFolder, target.FileName, target.Subfolder, logType, true);

        switch (status)
        {
            case VXRLTextureCacheStatus.AlreadyCurrent:
            case VXRLTextureCacheStatus.Downloaded:
                downloadedImages.Add(id);
                validatedThisSession.Add(id);
                break;

            // The stored file has changed, so any texture already loaded for this id is rebuilt
            // from it.
            case VXRLTextureCacheStatus.Replaced:
                downloadedImages.Add(id);
                validatedThisSession.Add(id);
                ReplaceCachedTexture(id, target.StoragePath);
                break;

            // For any other status, a file still on disk counts as valid; otherwise the failure
            // count rises: 1 on the first failure, and after the third it reaches 3 and stops
            // retries.
            default:
                if (System.IO.File.Exists(target.StoragePath))
                {
                    downloadedImages.Add(id);
                    validatedThisSession.Add(id);
                }
                else
                {
                    failAttempts[id] = failAttempts.TryGetValue(id, out var attempts) ? attempts + 1 : 1;
                }
                break;
        }
    }

    private void ReplaceCachedTexture(string id, string storagePath)
    {
        // Only textures already loaded are refreshed; ids not in the dictionary wait for
        // CacheImage.
        if (!cachedTextures.ContainsKey(id))
        {
            return;
        }

        if (!System.IO.File.Exists(storagePath))
        {
            return;
        }

        var existing = System.IO.File.ReadAllBytes(storagePath);
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        if (!texture.LoadImage(existing))
        {
            UnityEngine.Object.Destroy(texture);
            return;
        }

        // The new texture goes into the dictionary before the old one is destroyed, so the entry
        // never holds a destroyed texture.
        var previous = cachedTextures[id];
        cachedTextures[id] = texture;
        if (previous != null)
        {
            UnityEngine.Object.Destroy(previous);
        }
    }
}
