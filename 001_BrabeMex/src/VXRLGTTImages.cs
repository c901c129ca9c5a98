using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Global Traveler image cache, backed by the shared <see cref="VXRLQueuedImageCache"/>.
///
/// File-ID convention: <c>"&lt;urlFolder&gt;/&lt;fileId&gt;"</c> — e.g.
/// <c>"2D-Video-Thumbnails-Low/3d_art_gallery"</c>. The resolver splits at the first slash;
/// everything after uses the file-id (without extension) as the request-queue key and the
/// PNG name on disk.
/// </summary>
public class VXRLGTTImages : MonoBehaviour {
    public HashSet<string> DownloadedImages = new HashSet<string>();
    public Dictionary<string, Texture2D> CachedTextures = new Dictionary<string, Texture2D>();

    public Texture2D noImageFound;

    [NaughtyAttributes.ShowNativePropertyAttribute] public int queueLength => Cache.QueueCount;
    [NaughtyAttributes.ShowNativePropertyAttribute] public int stackLength => Cache.StackCount;
    [NaughtyAttributes.ShowNativePropertyAttribute] public int successLength => DownloadedImages.Count;
    [NaughtyAttributes.ShowNativePropertyAttribute] public int failLength => Cache.FailCount;

    private VXRLQueuedImageCache cache;
    private VXRLQueuedImageCache Cache {
        // Created lazily so the shared cache wraps this component's own sets and the resolver
        // below.
        get => cache ??= new VXRLQueuedImageCache(
            this,
            DownloadedImages,
            CachedTextures,
            "other",
            NormalizeId,
            TryResolve
        );
    }

    // Deactivating this object ends the cache's download coroutine; it starts again on enable.
    private void OnEnable() => cache?.OnHostEnabled();
    private void OnDisable() => cache?.OnHostDisabled();

    /// <summary>Queue an image for download/cache by "urlFolder/fileId" identifier.</summary>
    public void AddToQueue(string fileNameAndFolder) {
        Cache.Enqueue(fileNameAndFolder);
    }

    /// <summary>Bypass the FIFO queue and start downloading this image immediately.</summary>
    public void PrioritizeThisImage(string fileNameAndFolder) {
        Cache.PrioritizeThisImage(fileNameAndFolder);
    }

    /// <summary>True if the caller should kick off a download — i.e. it's not cached and not already queued.</summary>
    public bool ShouldAttemptDownload(string fileNameAndFolder) {
        return Cache.ShouldAttemptDownload(fileNameAndFolder);
    }

    /// <summary>Mark for retention in texture cache. Returns true if already cached or just promoted.</summary>
    public bool CacheImage(string fileNameAndFolder) {
        return Cache.CacheImage(fileNameAndFolder);
    }

    /// <summary>Stop retaining a cached texture (e.g. ScrollRect recycled, item off-screen).</summary>
    public void UnCacheImage(string fileNameAndFolder) {
        Cache.UnCacheImage(fileNameAndFolder);
    }

    private static string NormalizeId(string fileNameAndFolder) {
        return fileNameAndFolder;
    }

    /// <summary>
    /// Turns "folder/id" into a download target: URL folder, "id.png" file, and a local
    /// GlobalTraveler subfolder. Anything after a second slash is dropped.
    /// </summary>
    private static VXRLImageDownloadTarget? TryResolve(string fileNameAndFolder) {
        if (string.IsNullOrEmpty(fileNameAndFolder)) return null;
        int firstSlash = fileNameAndFolder.IndexOf('/');
        // Rejects keys with no folder or nothing after the slash, e.g. "/x" or "folder/".
        if (firstSlash <= 0 || firstSlash >= fileNameAndFolder.Length - 1) return null;

        string urlFolder = fileNameAndFolder.Substring(0, firstSlash);
        string afterFolder = fileNameAndFolder.Substring(firstSlash + 1);

        int secondSlash = afterFolder.IndexOf('/');
        string fileId = secondSlash >= 0 ? afterFolder.Substring(0, secondSlash) : afterFolder;
        if (string.IsNullOrEmpty(fileId)) return null;

        return new VXRLImageDownloadTarget(
            $"{NorveVikLinks.MediaBlob}/{urlFolder}/",
            $"{fileId}.png",
            $"GlobalTraveler/{urlFolder}"
        );
    }
}
