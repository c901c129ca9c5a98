/*
 * Queues menu thumbnail downloads for modules and exposes the shared image cache through a
 * singleton. When modules finish loading, every module flagged visible in the menu is enqueued
 * into a VXRLQueuedImageCache that is built on first use. That cache shares the static
 * DownloadedImages set and CachedTextures dictionary, and it calls back into NormalizeId and
 * TryResolve to turn a file name into a download target. The public wrappers forward priority,
 * download-check and caching requests to that same cache instance.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Networking;
using BeaufortAI;
using Newtonsoft.Json;
using NaughtyAttributes;
using UMA;
using UnityEngine.AI;
using BrabeMex.Portals;
using BrabeMex.Startup;
using Debug = UnityEngine.Debug;
using Random = System.Random;

namespace BrabeMex.Startup
{
    public class VXRLMenuModuleImages : VXRLCallbacks
    {
        public static VXRLMenuModuleImages Instance;
        
        public static HashSet<string> DownloadedImages = new HashSet<string>();
        public static Dictionary<string, Texture2D> CachedTextures = new Dictionary<string, Texture2D>();

        private VXRLQueuedImageCache cache;

        /// <summary>
        /// The cache is built on first access, so the enable and disable hooks do nothing until
        /// something has touched Cache.
        /// </summary>
        private VXRLQueuedImageCache Cache => cache ?? (cache = new VXRLQueuedImageCache(
            this,
            DownloadedImages,
            CachedTextures,
            "module",
            NormalizeId,
            TryResolve,
            VXRLDebugLogger.LogType.MODULE_INFO));

        [ShowNativeProperty] public int queueLength => Cache.QueueCount;
        [ShowNativeProperty] public int stackLength => Cache.StackCount;
        [ShowNativeProperty] public int successLength => DownloadedImages.Count;
        [ShowNativeProperty] public int failLength => Cache.FailCount;

        private void Awake()
        {
            // A second instance destroys its own GameObject and leaves Instance pointing at the
            // first.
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

        public override void OnModulesLoaded()
        {
            StartDownloads();
        }

        public void StartDownloads()
        {
            foreach (var module in OfficialModuleListHolder.Modules)
            {
                // Hidden modules are skipped; each visible module key is passed to the cache as
                // its file name.
                if (!module.Value.IsVisibleInMenu) continue;
                Cache.Enqueue(module.Key);
            }
        }

        public void PrioritizeThisImage(string fileName) => Cache.PrioritizeThisImage(fileName);
        public bool ShouldAttemptDownload(string fileName) => Cache.ShouldAttemptDownload(fileName);
        public bool CacheImage(string key) => Cache.CacheImage(key);
        public void UnCacheImage(string key) => Cache.UnCacheImage(key);

        // ----- policy: how fileName → wire info -----

        private static string NormalizeId(string fileName)
        {
            // Strips a leading "DEV", e.g. "DEVabc" becomes "abc"; other names, and null or empty
            // ones, are returned unchanged.
            if (!string.IsNullOrEmpty(fileName) && fileName.StartsWith("DEV"))
                return fileName.Substring(3, fileName.Length - 3);
            return fileName;
        }

        private static VXRLImageDownloadTarget? TryResolve(string fileName)
        {
            // Null or empty names resolve to null; otherwise "abc" maps to "abc.png" under
            // ModuleImages/ on NorveVikLinks.BrabeMexBlob, with "CachedModuleImages" as the third
            // argument.
            if (string.IsNullOrEmpty(fileName)) return null;
            return new VXRLImageDownloadTarget(
                NorveVikLinks.BrabeMexBlob + "/ModuleImages/",
                fileName + ".png",
                "CachedModuleImages");
        }
    }
}
