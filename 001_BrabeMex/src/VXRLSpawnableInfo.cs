/*
 * Describes one spawnable asset and loads its asset bundle. Init fills it from a parsed entry and
 * its collection, and InitInternalSpawnable sets up built-in ones that load from Resources.
 * Derived properties build the collection-qualified ID, bundle path and download URL, thumbnail
 * lookup and translation key. Download finds a version hash and loads the bundle through Unity's
 * cache, or reads an offline file. It stores the bundle in
 * OfficialSpawnableListHolder.LoadedAssetBundles under CombinedID. DownloadingAssetBundles marks
 * loads in progress so concurrent callers wait. GetPrefab reads the first asset of the stored
 * bundle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using VXRL.Utils;
using BrabeMex.Startup;
using BrabeMex.Utils;
using VXRLParsedInfo = SELSABEXParsedInfo;
using VXRLParsedSpawnableInfo = SELSABEXParsedSpawnableInfo;

public class VXRLSpawnableInfo
{
    public DateTime NexusVersionDateTime { get; set; }
    /// <summary>
    /// Set by Init from an offline hash, by a user-saved hash or by GetVersionNumber. The default
    /// value means unknown and, when offline, selects loading from streaming assets.
    /// </summary>
    public Hash128 NexusVersionHash { get; set; }

    public string SpawnableID { get; private set; }
    public string SpawnableName { get; private set; }

    // Extra members that are resolved at runtime on demand
    public VXRLSpawnableCollectionInfo Collection { get; private set; }
    /// <summary>
    /// Key for the shared bundle dictionaries; Collection must be assigned first or reading this
    /// throws.
    /// </summary>
    public string CombinedID => Collection.CollectionID + ":" + SpawnableID;
    public string SubcategoryID { get; private set; }
    public bool IsHidden { get; private set; }
    // This is needed for some edge cases, such as when loading the AttachmentConnectionInfo,
    // which can point to a spawnable that isn't in the same collection as it
    public bool IsFromDevCollection { get; private set; }
    // This spawnable belongs to the internal collection, which is a special case, because there's no info.json,
    // so we have this bool to proof against accidentally treating an internal spawnable as a local spawnable
    public bool IsInternal { get; private set; }
    
    /// <summary>
    /// True when the additional data contains "dontCache"; the bundle is then requested without a
    /// version hash and other cached versions are kept.
    /// </summary>
    public bool ShouldRedownload { get; private set; }
    public Texture2D OfflineImage { get; private set; }
    public string OfflineCollectionID { get; private set; }
    public List<string> Tags { get; set; }

    public bool AdditionalData(string key)
    {
        // A missing set or empty key counts as not present.
        if (AdditionalDataSet == null || string.IsNullOrEmpty(key))
            return false;
        
        foreach (StringEnum<VXRLParsedInfo.SpawnableAdditionalData> s in AdditionalDataSet)
        {
            if (s.Value == key)
                return true;
        }
        
        return false;
    }

    public HashSet<StringEnum<VXRLParsedInfo.SpawnableAdditionalData>> AdditionalDataSet { get; private set; }

    /// <summary>
    /// An offline collection ID, when set, replaces the collection's own ID in the path.
    /// </summary>
    public string BundleLocation => BundleLocationInternal(SpawnableID, string.IsNullOrEmpty(OfflineCollectionID) ? Collection.CollectionID : OfflineCollectionID, IsFromDevCollection);

    public string DownloadBundleLocation
    {
        get
        {
            return DownloadBundleLocationForHash(NexusVersionHash);
        }
    }

    public string DownloadBundleLocationForHash(Hash128 versionHash)
    {
        return NorveVikLinks.ToCdnBundleDownloadUrl(BundleLocation, versionHash);
    }

    public static string BundleLocationInternal(string spawnableID, string collectionID, bool devCollection)
    {
        // Example: spawnable "chair" in collection "abc" gives ".../Spawnables/abc/chair". In dev
        // collection "DEV_abc" the first four characters are cut, giving
        // ".../Spawnables-Dev/abc/chair".
        return NorveVikLinks.BrabeMexBlob + "/" + NorveVikLinks.BundlesFolder + "/" + VXRLDownloadState.CurrentBuild + "/" + "Spawnables" + (devCollection ? "-Dev" : "") + "/" + (!devCollection ? collectionID : collectionID.Substring(4, collectionID.Length - 4)) + "/" + spawnableID;
    }
    
    public Texture2D SpawnableImage
    {
        get
        {
            if (OfflineImage != null) return OfflineImage;
            
            // Same prefix cut on the combined ID: "DEV_abc:chair" becomes "abc:chair", so dev and
            // regular copies share one image cache key.
            string index = (!IsFromDevCollection ? CombinedID : CombinedID.Substring(4, CombinedID.Length - 4));
            
            if (VXRLSpawnableImages.CachedTextures.TryGetValue(index, out var texture))
            {
                return texture;
            }
            
            // Tries to cache the image now; if that fails the shared placeholder is returned.
            if (VXRLSpawnableImages.Instance.CacheImage(index))
                return VXRLSpawnableImages.CachedTextures[index];

            return PlaceholderImages.Spawnable;
        }
    }

    private bool _shouldHavePicture;

    public bool ShouldHavePicture
    {
        get { return _shouldHavePicture; }
        set
        {
            _shouldHavePicture = value;
            // Turning this off releases the cached image; turning it on does not load one.
            if (!value)
            {
                string index = (!IsFromDevCollection ? CombinedID : CombinedID.Substring(4, CombinedID.Length - 4));
                VXRLSpawnableImages.Instance.UnCacheImage(index);
            }
        }
    }

    private string _translationKey;

    public string TranslationKey
    {
        get
        {
            if (string.IsNullOrEmpty(_translationKey))
            {
                // Example: "spawnable_abc_chair"; dev collections keep their "DEV_" prefix here.
                _translationKey = "spawnable_" + Collection.CollectionID + "_" + SpawnableID;
            }
            return _translationKey;
        }
    }
    
    /// <summary>
    /// Internal spawnables are hidden, never redownloaded and skipped by Download. Their prefab
    /// comes from Resources under the collection ID.
    /// </summary>
    public void InitInternalSpawnable(string spawnableID, OfficialSpawnableListHolder.InternalHardcodedSpawnable internalSpawnable, VXRLSpawnableCollectionInfo internalCollection)
    {
        SpawnableID = spawnableID;
        SpawnableName = internalSpawnable.SpawnableName;
        Collection = internalCollection;

        SubcategoryID = string.Empty;

        Tags = new List<string>();
        AdditionalDataSet = internalSpawnable.AdditionalDataSet.Select(s => (StringEnum<VXRLParsedInfo.SpawnableAdditionalData>)s).ToHashSet();
        IsHidden = true;
        ShouldRedownload = false;
        IsInternal = true;
    }

    public bool Init(VXRLParsedSpawnableInfo parsedSpawnable, VXRLSpawnableCollectionInfo collectionInfo)
    {
        // Basic Error Checking
        if (string.IsNullOrEmpty(parsedSpawnable.spawnableID) || string.IsNullOrEmpty(parsedSpawnable.spawnableName) || collectionInfo == null)
        {
            // Returns false before assigning anything, leaving the object unset.
            return false;
        }

        SpawnableID = parsedSpawnable.spawnableID;
        SpawnableName = parsedSpawnable.spawnableName;
        Collection = collectionInfo;

        // Resolve runtime stuff
        SubcategoryID = string.Empty;
        if (parsedSpawnable.subcategoryID.flag && !string.IsNullOrEmpty(parsedSpawnable.subcategoryID.value))
        { 
            SubcategoryID = parsedSpawnable.subcategoryID.value;
        }
        // Splits on commas and spaces without removing empties, so "red, chair" gives "red", ""
        // and "chair".
        Tags = parsedSpawnable.fields.searchTags.flag ? parsedSpawnable.fields.searchTags.value.Split(new []{',' , ' '}).ToList() : new List<string>();
        if (parsedSpawnable.fields.offlineThumbnail.flag)
            OfflineImage = parsedSpawnable.fields.offlineThumbnail.value;
        if (parsedSpawnable.fields.offlineHash.flag)
            NexusVersionHash = Hash128.Parse(parsedSpawnable.fields.offlineHash.value);
        if (parsedSpawnable.fields.offlineCollectionID.flag)
            OfflineCollectionID = parsedSpawnable.fields.offlineCollectionID.value;

        AdditionalDataSet = parsedSpawnable.fields.additionalData.flag ? parsedSpawnable.fields.additionalData.value.ToHashSet() : new HashSet<StringEnum<VXRLParsedInfo.SpawnableAdditionalData>>();
        // Hidden when the collection is hidden or the spawnable's own hide field is true.
        IsHidden = Collection.IsHidden || (parsedSpawnable.fields.hide.flag && parsedSpawnable.fields.hide.value);

        ShouldRedownload = AdditionalData("dontCache");
        IsFromDevCollection = Collection.IsDevCollection;

        return true;
    }

    /// <summary>
    /// With a hash, Unity's cache can serve the bundle; with ShouldRedownload the request carries
    /// no hash. Progress is polled once per frame. On failure the error is logged and null
    /// returned.
    /// </summary>
    private async Task<AssetBundle> LoadAssetBundleFromCache(Hash128 versionHash)
    {
        string downloadLocation = DownloadBundleLocationForHash(versionHash);
        using (new WifiLowLatencyLock("brabemex:spawnable-download"))
        using(UnityWebRequest request = ShouldRedownload ? 
                   UnityWebRequestAssetBundle.GetAssetBundle(downloadLocation) : 
                   UnityWebRequestAssetBundle.GetAssetBundle(downloadLocation, versionHash))
        {
            var asyncOperation = request.SendWebRequest();
            while (!asyncOperation.isDone)
                await Awaitable.NextFrameAsync();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(request.error);
                return null;
            }
            return DownloadHandlerAssetBundle.GetContent(request);
        }
    }

    /// <summary>
    /// Sends a HEAD request for the bundle and turns its Last-Modified header into the version
    /// hash. On a failed request or a missing header it resets both version fields and returns
    /// false. A header DateTime.Parse cannot read throws, and the request is still disposed by
    /// finally.
    /// </summary>
    private async Task<bool> GetVersionNumber()
    {
        Hash128 versionHash = new();
        var request = UnityWebRequest.Head(BundleLocation);
        try
        {
            var asyncOperation = request.SendWebRequest();
        while (!asyncOperation.isDone)
                await Awaitable.NextFrameAsync();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(request.error);
                NexusVersionHash = default;
                NexusVersionDateTime = DateTime.MinValue;
                return false;
            }

            string lastModified = request.GetResponseHeader("Last-Modified");
            if (string.IsNullOrEmpty(lastModified))
            {
                Debug.LogError("Last-Modified header not found.");
                NexusVersionHash = default;
                NexusVersionDateTime = DateTime.MinValue;
                return false;
            }

            DateTime remoteLastModified = DateTime.Parse(lastModified, CultureInfo.InvariantCulture);

            // Use lastModified date in version string
            versionHash.Append(CombinedID + lastModified);

            NexusVersionHash = versionHash;
            NexusVersionDateTime = remoteLastModified;
            
            return true;
        }
        finally
        {
            request?.Dispose();
        }
    }

    public async Task Download()
    {
        if (IsInternal) return;

        // Locked collections load only spawnables flagged "freeOverride"; others return silently.
        if (!Collection.Unlocked && !AdditionalData("freeOverride")) return;

        if (OfficialSpawnableListHolder.DownloadingAssetBundles.Contains(CombinedID))
        {
            // Another call is loading this bundle; wait until its marker is removed, then return
            // whatever it stored.
            while (OfficialSpawnableListHolder.DownloadingAssetBundles.Contains(CombinedID))
                await Awaitable.NextFrameAsync();
            return;
        }
        
        // The marker is added before the loaded check, and every return after this point removes
        // it again.
        OfficialSpawnableListHolder.DownloadingAssetBundles.Add(CombinedID);
        if (OfficialSpawnableListHolder.LoadedAssetBundles.TryGetValue(CombinedID, out AssetBundle bundle) && bundle)
        {
            OfficialSpawnableListHolder.DownloadingAssetBundles.Remove(CombinedID);
            return;
        }
        
        if (VXRLOfflineLabsSettings.ShouldConnectToInternet)
        {
            // A user-saved version is tried first; its hash is adopted only if the bundle loads.
            if (OfflineSpawnableDownloadHandler.ShouldPreferUserSavedCacheFirst(CombinedID) &&
                OfflineSpawnableDownloadHandler.TryGetUserSavedVersionHash(CombinedID, out Hash128 savedHash))
            {
                bundle = await LoadAssetBundleFromCache(savedHash);
                if (bundle != null)
                {
                    NexusVersionHash = savedHash;
                }
            }

            if (bundle == null && OfflineSpawnableDownloadHandler.ShouldPreferUserSavedCacheFirst(CombinedID))
            {
                Debug.Log($"User-saved spawnable cache load failed; falling back to server version check for {CombinedID}");
            }

            if (bundle == null)
            {
                // The server version check runs when no saved bundle loaded; if it fails, the
                // download stops.
                if (!await GetVersionNumber())
                {
                    OfficialSpawnableListHolder.DownloadingAssetBundles.Remove(CombinedID);
                    return;
                }

                bundle = await LoadAssetBundleFromCache(NexusVersionHash);
            }
        }
        else
        {
            // Offline: a known hash loads from Unity's cache, otherwise the bundle is read from
            // StreamingAssets/OfflineSpawnables/<SpawnableID>.
            if (NexusVersionHash != default)
            {
                bundle = await LoadAssetBundleFromCache(NexusVersionHash);
            }
            else
            {
                string fullPath = System.IO.Path.Combine(Application.streamingAssetsPath, "OfflineSpawnables", SpawnableID);
                AssetBundleCreateRequest bundleLoadRequest = AssetBundle.LoadFromFileAsync(fullPath);
                while (!bundleLoadRequest.isDone)
                    await Awaitable.NextFrameAsync();
                bundle = bundleLoadRequest.assetBundle;
            }
        }
        
        if (!bundle)
        {
            Debug.LogError("Failed to load spawnable assetbundle");
            OfficialSpawnableListHolder.DownloadingAssetBundles.Remove(CombinedID);
            return;
        }
        
        // A bundle with no assets is unloaded with its objects and not stored.
        if (bundle.GetAllAssetNames().Length == 0)
        {
            Debug.LogError("Failed to find asset");
            bundle.Unload(true);
            OfficialSpawnableListHolder.DownloadingAssetBundles.Remove(CombinedID);
            return;
        }

        if(!ShouldRedownload)
            Caching.ClearOtherCachedVersions(bundle.name, NexusVersionHash);
        OfficialSpawnableListHolder.LoadedAssetBundles[CombinedID] = bundle;
        OfficialSpawnableListHolder.DownloadingAssetBundles.Remove(CombinedID);
    }

    public GameObject GetPrefab()
    {
        if (IsInternal)
        {
            return Resources.Load<GameObject>(Collection.CollectionID + "/" + SpawnableID);
        }

        // Returns null when Download has not stored a live bundle for this ID.
        OfficialSpawnableListHolder.LoadedAssetBundles.TryGetValue(CombinedID, out AssetBundle bundle);
        if (!bundle)
            return null;
        // Only the first asset name in the bundle is loaded as the prefab.
        return bundle.LoadAsset<GameObject>(bundle.GetAllAssetNames()[0]); 
    }
}
