using UnityEngine;
using System.Threading.Tasks;
using uLipSync;
using UnityEngine.Events;
using UnityEngine.Networking;
using System;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using NaughtyAttributes;

namespace BRATAREL
{
    /// <summary>
    /// Main class for loading and managing avatars in the VALVIVEL AI SDK
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class AvatarLoader
    {

        [IconEnum(256, 64, -2)]

        [SerializeField] bool customBundlePath = false;

        [SerializeField, ShowIf("customBundlePath")] const string PLATFORM = "Standalone";
        [SerializeField, ShowIf("customBundlePath")] string BUNDLES_URL = "https://cdn.example/avatar-bundles/Bundles";
        /// <summary>
        /// Determines if an avatar is currently loaded
        /// </summary>
        public bool IsAvatarLoaded { get; private set; } = false;

        [Foldout("Events")]
        public UnityEvent OnAvatarLoaded = new UnityEvent();

        private Agent agent;
        private AssetBundle currentBundle;
        private string currentBundleUrl;
        private bool isLoading = false;
        private static Dictionary<string, (AssetBundle bundle, int refCount)> loadedBundles = new Dictionary<string, (AssetBundle, int)>();

        private struct AssetBundleDownloadInfo
        {
            public bool wasSuccesful;
            public Hash128 hash;
            public System.DateTime dateTime;
        }

        private string FormatAvatarVariant(AvatarVariantNames variant)
        {
            return "avatar_" + variant.ToString().ToLower();
        }

        /// <summary>
        /// Loads an avatar using the specified variant
        /// </summary>
        /// <param name="agent">The agent to load the avatar into</param>
        /// <param name="avatarVariant">The avatar variant to load</param>
        public async Task LoadAvatar(Agent agent, AvatarVariantNames avatarVariant)
        {
            if (avatarVariant.ToString().Equals("Null"))
            {
                return;
            }

            string formattedVariant = FormatAvatarVariant(avatarVariant);
            string url = $"{BUNDLES_URL}/{PLATFORM}/Avatars/{formattedVariant}";
            string bundleName = formattedVariant;

            // First get the asset bundle info to check if we need to reload
            var bundleInfoTask = GetAssetBundleInfoFromNexus(url);
            // The HEAD request runs before the isLoading check, so a second call still pays for a
            // request before it is dropped.
            await bundleInfoTask;
            var bundleInfo = bundleInfoTask.Result;
            Hash128 newHash = bundleInfo.hash;

            // A call that arrives while another load is in progress is dropped rather than queued,
            // so only the first request wins.
            if (isLoading)
            {
                return; // Already loading another avatar
            }

            isLoading = true;

            try
            {
                // A missing or disabled agent ends the load here; isLoading is reset by hand
                // because this exit is outside the inner finally.
                if (agent == null || !agent.enabled)
                {
                    isLoading = false;
                    return;
                }

                AssetBundle bundle = null;
                
                try
                {
                    // Load new bundle with version hash
                    bundle = await FetchBundle(url, newHash);
                    // A null bundle leaves the current avatar in place and logs; the finally below
                    // still clears isLoading.
                    if (bundle == null)
                    {
                        Debug.LogError($"Failed to load avatar bundle: {bundleName}");
                        return;
                    }

                    currentBundle = bundle;
                    currentBundleUrl = url;

                    // Load and instantiate the avatar
                    string processedName = RemoveTypeFromID(bundleName);
                    // The prefab name is the bundle name without its "avatar_" prefix, e.g.
                    // "avatar_robot" becomes "robot".
                    GameObject avatarPrefab = bundle.LoadAsset<GameObject>(processedName);
                    if (avatarPrefab == null)
                    {
                        Debug.LogError($"Failed to load prefab: {processedName} from bundle");
                        bundle.Unload(false);
                        return;
                    }

                    // Instantiate new avatar first
                    var instance = UnityEngine.Object.Instantiate(avatarPrefab, agent.avatarRoot);
                    instance.name = avatarVariant.ToString();
                    
                    // Reset transform
                    instance.transform.localPosition = Vector3.zero;
                    instance.transform.localRotation = Quaternion.identity;
                    instance.transform.localScale = Vector3.one;

                    // Force shader refresh on materials
                    RefreshMaterials(instance);

                    // Reinitialize animator
                    var animator = instance.GetComponentInChildren<Animator>(true);
                    agent.SetAnimator(animator);

                    // Update state and trigger events
                    OnAvatarLoaded.Invoke();
                    IsAvatarLoaded = true;

                    // Clean up old avatar after new one is ready
                    if (agent.avatarRoot.childCount > 0)
                    {
                        var childrenToDestroy = new List<GameObject>();
                        // Children are collected first and destroyed afterwards so the transform
                        // list is not changed while it is iterated.
                        foreach (Transform child in agent.avatarRoot)
                        {
                            if (child.gameObject != instance)
                            {
                                childrenToDestroy.Add(child.gameObject);
                            }
                        }
                        foreach (var child in childrenToDestroy)
                        {
                            UnityEngine.Object.Destroy(child);
                        }
                        // Frees assets that only the destroyed avatars used.
                        Resources.UnloadUnusedAssets();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error loading avatar: {e.Message}");
                }
                finally
                {
                    isLoading = false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error in LoadAvatar: {e.Message}");
                isLoading = false;
            }
        }
            
        /// <summary>
        /// Changes the shared materials, so every renderer using the same material is affected, not
        /// just this instance.
        /// </summary>
        private void RefreshMaterials(GameObject targetObject)
        {
            var renderers = targetObject.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                var materials = renderer.sharedMaterials;
                foreach (var material in materials)
                {
                    if (material != null && material.shader != null)
                    {
                        string shaderName = material.shader.name;
                        Shader newShader = Shader.Find(shaderName);
                        if (newShader != null)
                        {
                            material.shader = newShader;
                        }
                        else
                        {
                            Debug.LogWarning($"Could not find shader: {shaderName} when trying to refresh materials.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps everything after the first underscore; a name without one comes back unchanged.
        /// </summary>
        private string RemoveTypeFromID(string input)
        {
            if (!input.Contains("_"))
            {
                return input;
            }
            else
            {
                return input.Substring(input.IndexOf('_') + 1);
            }
        }


        /// <summary>
        /// Downloads and loads an asset bundle from a URL
        /// </summary>
        /// <param name="url">URL of the asset bundle</param>
        /// <param name="versionHash">Hash128 version identifier for the bundle (optional, will be fetched if default)</param>
        /// <returns>The loaded asset bundle, or null if loading failed</returns>
        private async Task<AssetBundle> FetchBundle(string url, Hash128 versionHash = default)
        {
            // If no version hash provided, fetch it
            if (versionHash == default(Hash128))
            {
                var bundleInfoTask = GetAssetBundleInfoFromNexus(url);
                await bundleInfoTask;
                var fetchedInfo = bundleInfoTask.Result;
                versionHash = fetchedInfo.hash;
            }

            string bundleName = Path.GetFileName(url);
            // Drops cached copies of this bundle whose hash differs from the current one, so an
            // outdated download is not kept.
            PruneCachedBundleVersions(bundleName, versionHash);
            
            // First check our reference count dictionary
            if (loadedBundles.TryGetValue(bundleName, out var bundleInfo))
            {
                // Increment reference count and return the bundle
                loadedBundles[bundleName] = (bundleInfo.bundle, bundleInfo.refCount + 1);
                currentBundle = bundleInfo.bundle;
                currentBundleUrl = url;
                return bundleInfo.bundle;
            }

            // If not in our dictionary, check if Unity has it loaded (shouldn't normally happen with our ref counting)
            var loadedBundlesArray = AssetBundle.GetAllLoadedAssetBundles().ToArray();
            foreach (var bundle in loadedBundlesArray)
            {
                if (bundle.name == bundleName)
                {
                    // Add it to our dictionary
                    loadedBundles[bundleName] = (bundle, 1);
                    currentBundle = bundle;
                    currentBundleUrl = url;
                    return bundle;
                }
            }

            // Unload previous bundle if exists
            if (currentBundle != null)
            {
                CleanupBundles();
            }

            // Double-check that the bundle hasn't been loaded since the last check
            // This can happen with async operations
            try
            {
                loadedBundlesArray = AssetBundle.GetAllLoadedAssetBundles().ToArray();
                foreach (var bundle in loadedBundlesArray)
                {
                    if (bundle.name == bundleName)
                    {
                        // Add it to our dictionary
                        loadedBundles[bundleName] = (bundle, 1);
                        currentBundle = bundle;
                        currentBundleUrl = url;
                        return bundle;
                    }
                }

                // The version hash lets Unity's cache serve a stored copy when the date has not
                // changed and download again when it has.
                using (UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(url, versionHash))
                {
                    Debug.Log("Requesting asset bundle with request: " + request.ToString());
                    var operation = request.SendWebRequest();

                    // Polled once per frame so the download does not block the main thread.
                    while (!operation.isDone)
                    {
                        await Awaitable.NextFrameAsync();
                    }

                    if (request.result == UnityWebRequest.Result.Success)
                    {
                        // CRITICAL: Check if bundle is still loaded before trying to load assets
                        // This prevents the "It's not allowed to call LoadFromFile on the same bundle multiple times" error
                        loadedBundlesArray = AssetBundle.GetAllLoadedAssetBundles().ToArray();
                        // Unity refuses to load a bundle that is already loaded, so one loaded
                        // during the download is reused instead.
                        foreach (var bundle in loadedBundlesArray)
                        {
                            if (bundle.name == bundleName)
                            {
                                // Bundle was loaded by another process while we were downloading
                                // Add to tracking and return it instead of trying to extract from request
                                loadedBundles[bundleName] = (bundle, 1);
                                currentBundle = bundle;
                                currentBundleUrl = url;
                                return bundle;
                            }
                        }

                        // Safe to extract from request
                        try
                        {
                            currentBundle = DownloadHandlerAssetBundle.GetContent(request);
                            if (currentBundle != null)
                            {
                                currentBundleUrl = url;
                                // Add to our reference counting dictionary
                                loadedBundles[bundleName] = (currentBundle, 1);
                                return currentBundle;
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"Error getting bundle content: {e.Message}");
                            Debug.LogError(e.StackTrace);
                            
                            // Maybe the bundle was loaded while we were processing the download
                            // Check again one more time
                            loadedBundlesArray = AssetBundle.GetAllLoadedAssetBundles().ToArray();
                            foreach (var bundle in loadedBundlesArray)
                            {
                                if (bundle.name == bundleName)
                                {
                                    // Add it to our dictionary
                                    loadedBundles[bundleName] = (bundle, 1);
                                    currentBundle = bundle;
                                    currentBundleUrl = url;
                                    return bundle;
                                }
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError($"Failed to load bundle: {request.error}");
                    }

                    // Reached on a failed request or a null result from GetContent; callers treat
                    // null as failure.
                    return null;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error fetching bundle: {e.Message}");
                Debug.LogError(e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Gets metadata about an asset bundle from a URL
        /// </summary>
        private async Task<AssetBundleDownloadInfo> GetAssetBundleInfoFromNexus(string path)
        {
            var info = new AssetBundleDownloadInfo { wasSuccesful = false, hash = new Hash128(), dateTime = DateTime.MinValue };

            using (UnityWebRequest request = UnityWebRequest.Head(path))
            {
                var asyncOperation = request.SendWebRequest();
                while (!asyncOperation.isDone)
                {
                    await Awaitable.NextFrameAsync();
                }

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError(request.error);
                    info.wasSuccesful = false;
                    info.dateTime = DateTime.MinValue;
                    info.hash = new Hash128();
                    return info;
                }

                string header = request.GetResponseHeader("Last-Modified");
                if (string.IsNullOrEmpty(header))
                {
                    Debug.LogError("Last-Modified header not found.");
                    info.wasSuccesful = false;
                    info.dateTime = DateTime.MinValue;
                    info.hash = new Hash128();
                    return info;
                }

                DateTime dateTime;
                // "r" is the RFC 1123 layout, e.g. "Tue, 01 Jan 2030 00:00:00 GMT"; other layouts
                // fall to a general parse that can throw.
                if (!DateTime.TryParseExact(header, "r", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dateTime))
                {
                    dateTime = DateTime.Parse(header, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                }

                info.wasSuccesful = true;
                info.dateTime = dateTime;
                info.hash = new Hash128();
                // The hash depends only on the date, so the same Last-Modified always yields the
                // same cache version.
                info.hash.Append(dateTime.ToUniversalTime().ToString("R", CultureInfo.InvariantCulture));
                return info;
            }
        }

        /// <summary>
        /// Unloads every tracked bundle with its loaded assets, whatever its count; the static
        /// table is shared by all loaders.
        /// </summary>
        private void OnApplicationQuit()
        {
            // Force unload all bundles on application quit
            foreach (var bundleInfo in loadedBundles.Values)
            {
                bundleInfo.bundle.Unload(true);
            }
            loadedBundles.Clear();
            
            CleanupBundles();
        }

        /// <summary>
        /// Cleans up loaded asset bundles
        /// </summary>
        private void CleanupBundles()
        {
            // Releases one reference; the bundle is unloaded only when the count reaches zero.
            if (currentBundle != null && currentBundleUrl != null)
            {
                string bundleName = Path.GetFileName(currentBundleUrl);
                
                // Decrement reference count instead of unloading
                if (loadedBundles.TryGetValue(bundleName, out var bundleInfo))
                {
                    int newRefCount = bundleInfo.refCount - 1;
                    if (newRefCount <= 0)
                    {
                        // No more references, safe to unload
                        bundleInfo.bundle.Unload(false); // Only unload the bundle, not the assets
                        loadedBundles.Remove(bundleName);
                    }
                    else
                    {
                        // Still has references, just update the count
                        loadedBundles[bundleName] = (bundleInfo.bundle, newRefCount);
                    }
                }
                
                currentBundle = null;
                currentBundleUrl = null;
            }
        }

        /// <summary>
        /// Failures are only warned about, so a cache problem never stops a load.
        /// </summary>
        private static void PruneCachedBundleVersions(string bundleName, Hash128 versionHash)
        {
            try
            {
                Caching.ClearOtherCachedVersions(bundleName, versionHash);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Failed to prune cached versions for {bundleName}: {e.Message}");
            }
        }
    }
}
