/*
 * Fetches Unity asset bundles and lesson media, caching bundles in a static dictionary keyed by
 * their full URL. DownloadSingleBundle builds the URL from VXRAPI settings, reuses a live cached
 * bundle or downloads and caches a new one, and the two unload methods release entries from that
 * same cache. The audio, image and video methods each resolve a lesson resource ID in two hops.
 * First they ask the lessons API, through RestUtility with the Nexus token set just before, for a
 * JSON object carrying a "url". Then they download that URL, except for video. Every result goes
 * to a callback, which receives null when anything fails.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Photon.Pun;
using System;
using BrabeMex.Startup;
using Newtonsoft.Json.Linq;
using VXR;

namespace AIPlayer
{
    /// <summary>
    /// This script is used to download bundles from the PelteVo Bundles API.
    /// It supports both Labs and Objects bundles.
    /// </summary>
    public class ExperienceAssetDownloader : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake by the first component to wake; later components leave it unchanged.
        /// </summary>
        public static ExperienceAssetDownloader Instance { get; private set; }

        public string environmentBundleOverride = "";

        /// <summary>
        /// Static, so every instance shares it and it outlives this component. The key is the full
        /// URL, so the same bundle name under two bundle types makes two separate entries.
        /// </summary>
        private static readonly Dictionary<string, AssetBundle> _bundleCache = new Dictionary<string, AssetBundle>();

        public ExperienceAssetDownloader() { }

        void Awake()
        {
            if (Instance != null && Instance != this)
            {
                // Destroy(this) removes only the duplicate component, not its GameObject.
                Destroy(this);
            }
            else
            {
                Instance = this;
            }
        }


        /// <summary>
        /// There are two path layouts. Only the exact, case-sensitive type "Objects" puts platform
        /// and version before the internal objects folder. Any other type puts the labs folder
        /// first. For example, type "Labs" with name "x" gives base + "Labs/" + labsSubdirectory +
        /// "/" + platform + "/" + version + "/x".
        /// </summary>
        private string BuildBundleURL(string bundleName, string bundleType)
        {
            if(bundleType == "Objects")
            {
                string url = VXRAPI.bundlesBaseURL + bundleType + "/" + VXRAPI.platform + "/" + VXRAPI.bundlesVersion + "/" + VXRAPI.internalObjectsSubdirectory + "/" + bundleName;
                Debug.Log("BuildBundleURL: " + url);
                return url;
            }
            else
            {
                string url = VXRAPI.bundlesBaseURL + bundleType + "/" + VXRAPI.labsSubdirectory + "/" + VXRAPI.platform + "/" + VXRAPI.bundlesVersion + "/" + bundleName;
                Debug.Log("BuildBundleURL: " + url);
                return url;
            }
        }
        /// <summary>
        /// This is a coroutine, so it must be run through StartCoroutine. The callback receives the
        /// bundle, or null on a failed download, and a failure is not cached, so the next call
        /// downloads again.
        /// </summary>
        public IEnumerator DownloadSingleBundle(string bundleName, string bundleType, Action<AssetBundle> onCompleted)
        {
            string bundleURL = BuildBundleURL(bundleName, bundleType);
            // The null check catches a cached bundle that now compares equal to null, as a
            // destroyed Unity object does after Unload elsewhere. That entry falls through to a
            // fresh download.
            if (_bundleCache.TryGetValue(bundleURL, out AssetBundle cachedBundle) && cachedBundle != null)
            {
                Debug.Log("[AssetBundleCache] Reusing cached bundle: " + bundleName);
                onCompleted?.Invoke(cachedBundle);
                yield break;
            }

            // Stale reference — drop it before redownloading
            _bundleCache.Remove(bundleURL);

            using (UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(bundleURL))
            {
                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    AssetBundle loaded = DownloadHandlerAssetBundle.GetContent(request);
                    // Indexer assignment replaces any entry stored under this URL while the
                    // request was in flight, instead of throwing.
                    _bundleCache[bundleURL] = loaded;
                    onCompleted?.Invoke(loaded);
                }
                else
                {
                    Debug.LogError("Failed to download bundle: " + bundleURL + ", Error: " + request.error);
                    onCompleted?.Invoke(null);
                }
            }
        }

        /// <summary>
        /// The entry is removed even when it was missing or already null. The flag is passed to
        /// AssetBundle.Unload, where true also destroys objects already loaded from the bundle.
        /// </summary>
        public void UnloadCachedBundle(string bundleName, string bundleType, bool unloadAllLoadedObjects = true)
        {
            string bundleURL = BuildBundleURL(bundleName, bundleType);
            if (_bundleCache.TryGetValue(bundleURL, out AssetBundle bundle) && bundle != null)
            {
                bundle.Unload(unloadAllLoadedObjects);
            }
            _bundleCache.Remove(bundleURL);
        }

        /// <summary>
        /// Unloads inside the loop and clears only after it, so the dictionary is never changed
        /// during enumeration.
        /// </summary>
        public static void UnloadAllCachedBundles(bool unloadAllLoadedObjects = true)
        {
            foreach (KeyValuePair<string, AssetBundle> entry in _bundleCache)
            {
                if (entry.Value != null)
                {
                    entry.Value.Unload(unloadAllLoadedObjects);
                }
            }
            _bundleCache.Clear();
        }

        //Audios only exist on the server as links. This fetches the link and downloads the clip.
        public void RequestAudioClip(string audioID, string lessonID, Action<AudioClip> onCompleted)
        {
            // Wraps the two-argument overload and drops its failure flag, so callers of this one
            // see only a clip or null.
            RequestAudioClip(audioID, lessonID, (clip, failed) => onCompleted?.Invoke(clip));
        }

        /// <summary>
        /// Because this is async void, callers cannot await it and learn the outcome only through
        /// the callback: (clip, false) on success or (null, true) on failure. Setting the Nexus
        /// token first matters, because DispatchRequest uses it for the Authorization header when
        /// use_nexus_token is true and the token is non-empty.
        /// </summary>
        public async void RequestAudioClip(string audioID, string lessonID, Action<AudioClip, bool> onCompleted)
        {

            string requestURL = VXRAPI.baseURL + "lessons/" + lessonID + "/resources/" + audioID;
            RestUtility.SetNexusToken(VXRAccount.Instance.apiKey.token);
            try
            {
                object result = await RestUtility.DispatchRequest(
                    "GET", requestURL, null, null, null, false, false, true, null, null, null,
                    removeHeaders: true, allowUnauthorizedRetry: true, use_nexus_token: true);

                string audioURL = null;

                // Only a JSON object counts. An array, a bare value or a null result leaves
                // audioURL null and ends in the error branch below.
                if (result is Newtonsoft.Json.Linq.JObject jsonArrayTrimmed)
                {
                    if (jsonArrayTrimmed.TryGetValue("url", out var urlToken))
                    {
                        audioURL = urlToken.ToString();
                    }
                }

                if (string.IsNullOrEmpty(audioURL))
                {
                    Debug.LogError("AudioURLRequestError: Could not parse 'url' from JSON response.");
                    onCompleted?.Invoke(null, true);
                    return;
                }

                // Now download the audio with retry logic
                bool audioFailed = true;
                int attemptCount = 0;
                // Allows at most five attempts, with a 3-second wait after each failure except the
                // last. That adds at most 12 seconds of waiting on top of the request time.
                while (audioFailed && attemptCount < 5)
                {
                    using (UnityWebRequest audioRequest = UnityWebRequest.Get(audioURL))
                    {

                        // The clip is always decoded as MPEG, whatever format the resolved URL
                        // serves.
                        audioRequest.downloadHandler = new DownloadHandlerAudioClip(audioURL, AudioType.MPEG);

                        UnityWebRequestAsyncOperation operation = audioRequest.SendWebRequest();
                        // The method is async rather than a coroutine, so it polls the operation
                        // once per frame instead of yielding it.
                        while (!operation.isDone)
                        {
                            await Awaitable.NextFrameAsync();
                        }

                        if (audioRequest.result == UnityWebRequest.Result.Success)
                        {
                            AudioClip clip = DownloadHandlerAudioClip.GetContent(audioRequest);
                            onCompleted?.Invoke(clip, false);
                            audioFailed = false;
                            return;
                        }
                        else
                        {
                            Debug.LogError($"AudioRequestError: {audioRequest.error} for {audioID}");
                            attemptCount++;
                            if (attemptCount < 5)
                            {
                                await Awaitable.WaitForSecondsAsync(3f);
                            }
                        }
                    }
                }

                // This is reached only after all five attempts fail, because a success returns
                // from inside the loop.
                if (audioFailed)
                {
                    Debug.LogError($"Failed to load audio after 5 attempts: {audioID}");
                    onCompleted?.Invoke(null, true);
                }
            }
            catch (Exception ex)
            {
                // DispatchRequest throws on a non-success status, an HTML error page or unparsable
                // JSON, and all of these land here as a failure.
                Debug.LogError($"AudioURLRequestError: {ex.Message} for {audioID}");
                onCompleted?.Invoke(null, true);
            }
        }


        //same thing as above but with Images
        public async void RequestImage(string imageID, string lessonID, Action<Texture2D> onCompleted)
        {


            // Resolves the URL the same way as audio, but makes a single download attempt with no
            // retry, and the callback gets only a texture or null.
            string requestURL = VXRAPI.baseURL + "lessons/" + lessonID + "/resources/" + imageID;
            RestUtility.SetNexusToken(VXRAccount.Instance.apiKey.token);
            try
            {
                object result = await RestUtility.DispatchRequest(
                    "GET", requestURL, null, null, null, false, false, true, null, null, null,
                    removeHeaders: true, allowUnauthorizedRetry: true, use_nexus_token: true);
                string imageURL = null;

                if (result is Newtonsoft.Json.Linq.JObject jsonArrayTrimmed)
                {
                    if (jsonArrayTrimmed.TryGetValue("url", out var urlToken))
                    {
                        imageURL = urlToken.ToString();
                    }
                }

                if (string.IsNullOrEmpty(imageURL))
                {
                    Debug.LogError("ImageURLRequestError: No 'url' key in JSON.");
                    onCompleted?.Invoke(null);
                    return;
                }
                // GetTexture attaches a texture download handler, so GetContent below returns a
                // decoded Texture2D.
                using (UnityWebRequest imageRequest = UnityWebRequestTexture.GetTexture(imageURL))
                {
                    UnityWebRequestAsyncOperation operation = imageRequest.SendWebRequest();
                    while (!operation.isDone)
                    {
                        await Awaitable.NextFrameAsync();
                    }

                    if (imageRequest.result == UnityWebRequest.Result.Success)
                    {
                        Texture2D texture = DownloadHandlerTexture.GetContent(imageRequest);
                        onCompleted?.Invoke(texture);
                    }
                    else
                    {
                        Debug.LogError($"ImageRequestError: {imageRequest.error} for {imageID}");
                        onCompleted?.Invoke(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"ImageURLRequestError: {ex.Message} for {imageID}");
                onCompleted?.Invoke(null);
            }

        }

        /// <summary>
        /// Resolves a video resource ID (UUID) to a presigned CDN URL.
        /// Same pattern as RequestAudioClip/RequestImage — two-hop resolution.
        /// </summary>
        public async void RequestVideoURL(string videoID, string lessonID, Action<string> onCompleted)
        {
            // Performs only the first hop and hands back the resolved URL string without
            // downloading the video.
            string requestURL = VXRAPI.baseURL + "lessons/" + lessonID + "/resources/" + videoID;
            RestUtility.SetNexusToken(VXRAccount.Instance.apiKey.token);

            try
            {
                object result = await RestUtility.DispatchRequest(
                    "GET", requestURL, null, null, null, false, false, true, null, null, null,
                    removeHeaders: true, allowUnauthorizedRetry: true, use_nexus_token: true);

                string videoURL = null;
                // Only a JSON object with a "url" key yields a URL. Any other result shape is
                // reported as a missing key.
                if (result is JObject jsonObj && jsonObj.TryGetValue("url", out var urlToken))
                {
                    videoURL = urlToken.ToString();
                }

                if (string.IsNullOrEmpty(videoURL))
                {
                    Debug.LogError($"VideoRequestError: No 'url' key in JSON for {videoID}");
                    onCompleted?.Invoke(null);
                    return;
                }

                onCompleted?.Invoke(videoURL);
            }
            catch (Exception ex)
            {
                Debug.LogError($"VideoRequestError: {ex.Message} for {videoID}");
                onCompleted?.Invoke(null);
            }
        }

    }
}
