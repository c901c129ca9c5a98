/*
 * Queues every non-hidden spawnable's image for download once spawnables are loaded, and delegates
 * queueing, caching and priority to a lazily created VXRLQueuedImageCache. The downloaded-ID set
 * and texture dictionary are static, so they outlive this component and are shared with the cache.
 * IDs are normalized by stripping a DEV_ prefix, then resolved into a remote folder, a PNG file
 * name and a local cache subfolder.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace BrabeMex.Startup
{
    public class VXRLSpawnableImages : VXRLCallbacks
    {
        /// <summary>
        /// The first instance to wake keeps this; any later one destroys its whole GameObject.
        /// </summary>
        public static VXRLSpawnableImages Instance;

        public static HashSet<string> DownloadedImages = new HashSet<string>();
        public static Dictionary<string, Texture2D> CachedTextures = new Dictionary<string, Texture2D>();

        private VXRLQueuedImageCache cache;
        /// <summary>
        /// The cache is created on first access, so the enable hook below finds it still null on
        /// the first OnEnable and does nothing.
        /// </summary>
        private VXRLQueuedImageCache Cache => cache ??= new VXRLQueuedImageCache(
            this,
            DownloadedImages,
            CachedTextures,
            "spawnable",
            NormalizeId,
            TryResolve,
            VXRLDebugLogger.LogType.SPAWNABLE_INFO);

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        // Deactivating this object ends the cache's download coroutine; it starts again on enable.
        private void OnEnable() => cache?.OnHostEnabled();
        private void OnDisable() => cache?.OnHostDisabled();

        [ShowNativeProperty]
        public int queueLength => Cache.QueueCount;
        [ShowNativeProperty]
        public int stackLength => Cache.StackCount;
        [ShowNativeProperty]
        public int successLength => DownloadedImages.Count;
        [ShowNativeProperty]
        public int failLength => Cache.FailCount;

        public override void OnSpawnablesLoaded()
        {
            StartDownloads();
        }

        public void StartDownloads()
        {
            foreach (KeyValuePair<string, VXRLSpawnableInfo> kvp in OfficialSpawnableListHolder.Spawnables)
            {
                if (!kvp.Value.IsHidden)
                    Cache.Enqueue(kvp.Key);
            }
        }

        public void PrioritizeThisImage(string combinedID)
        {
            Cache.PrioritizeThisImage(combinedID);
        }

        public bool ShouldAttemptDownload(string combinedID) => Cache.ShouldAttemptDownload(combinedID);

        public bool CacheImage(string combinedID) => Cache.CacheImage(combinedID);

        public void UnCacheImage(string combinedID)
        {
            Cache.UnCacheImage(combinedID);
        }

        private static string NormalizeId(string combinedID)
        {
            // For example, DEV_AB:cat becomes AB:cat; IDs without the prefix pass through
            // unchanged.
            if (!string.IsNullOrEmpty(combinedID) && combinedID.StartsWith("DEV_"))
                return combinedID[4..];
            return combinedID;
        }

        //SpawnableImages are split over subfolders in SpawnableImages folder.
        //CombinedID is prefixed with subfolder (e.g. XX:YYY). Resolve to containing folder (XX).
        private static VXRLImageDownloadTarget? TryResolve(string combinedID)
        {
            if (string.IsNullOrEmpty(combinedID))
                return null;
            int colon = combinedID.IndexOf(':');
            // Requires a colon that is neither first nor last, so :cat and AB: resolve to null.
            // Only the first colon splits, so AB:c:d gives folder AB and file c:d.png. AB:cat
            // gives folder AB under SpawnableImages at the blob base, file cat.png, and local
            // folder CachedSpawnableImages/AB.
            if (colon <= 0 || colon >= combinedID.Length - 1)
                return null;
            var subFolder = combinedID[..colon];
            var filename = combinedID[(colon + 1)..];
            var dirURL = NorveVikLinks.BrabeMexBlob + "/SpawnableImages/" + subFolder + "/";
            var fileNameOnly = filename + ".png";
            var localSubFolder = "CachedSpawnableImages/" + subFolder;
            return new VXRLImageDownloadTarget(dirURL, fileNameOnly, localSubFolder);
        }
    }
}
