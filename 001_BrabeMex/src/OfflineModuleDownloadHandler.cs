/*
 * Keeps offline copies of modules as small metadata files named after each module's version hash,
 * stored under the app's persistent data folder. PopulateOfflineModuleList reads every file into
 * the shared static dictionary keyed by module ID. While reading, it deletes files that fail to
 * parse, come from another app version, have expired, carry inconsistent timestamps, or are older
 * duplicates. SaveForOffline writes a new file for the current module once its bundle is cached,
 * then downloads media. The finally block always calls RefreshOfflineDownloadsWindow, which
 * rescans the disk and redraws the save buttons and the list window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.Startup;
using BrabeMex.Misc;

public class OfflineModuleDownloadHandler : OfflineDownloadHandlerBase
{
    /// <summary>
    /// The rescan fills this static map and replaces its contents each time.
    /// TryGetUserSavedVersionHash, ShowButton and the downloads window all read it.
    /// </summary>
    public static LoopDictionary<string, OfflineModuleDownload> OfflineModuleDownloads = new LoopDictionary<string, OfflineModuleDownload>();

    /// <summary>
    /// SaveForOffline and PopulateOfflineModuleList pass every string field through ApplyXor with
    /// this same key. Both sides must keep using the same value.
    /// </summary>
    private const int XorKey = 90;

    [Serializable]
    public class OfflineModuleDownloadsWindow : OfflineDownloadsWindow
    {
        /// <summary>
        /// downloadThis is offered when there is room and the current module is not saved.
        /// redownloadThis appears instead when the current module is already listed, and
        /// redownloadPath holds that entry's file path.
        /// </summary>
        public Button downloadThis;
        public Button redownloadThis;
        public string redownloadPath;
    }

    [SerializeField]
    private Button saveForOfflineButton;

    [SerializeField]
    private Button alreadySavedForOfflineButton;

    [SerializeField]
    private OfflineModuleDownloadsWindow window;

    protected override OfflineDownloadsWindow Window
    {
        get { return window; }
    }

    protected override int LocalMaxOfflineItems()
    {
        DateTime expiration;
        bool extended = ExtendedCheck(out expiration);

        // Accounts with an extended-offline purchase may keep 500 items and others 10. The base
        // class caches this result until a login or logout.
        return extended ? 500 : 10;
    }

    public const string ModuleFolder = "OfflineModules";

    [Serializable]
    public class OfflineModuleDownload : OfflineDownload
    {
        public string subfolder;
        public string description;
        public bool creatorSpace;
    }

    /// <summary>
    /// Recomputed on every read from Application.persistentDataPath.
    /// </summary>
    public static string ModuleDirectory
    {
        get
        {
            return System.IO.Path.Combine(
                Application.persistentDataPath,
                ModuleFolder
            );
        }
    }

    /// <summary>
    /// The user's own stored version hash for a module, parsed from offline download metadata.
    /// </summary>
    public static bool TryGetUserSavedVersionHash(string moduleId, out Hash128 versionHash)
    {
        versionHash = default;

        if (string.IsNullOrEmpty(moduleId) || OfflineModuleDownloads == null)
            return false;

        if (!OfflineModuleDownloads.TryGetValue(moduleId, out OfflineModuleDownload dl) || string.IsNullOrEmpty(dl.versionHash))
            return false;

        // A parse that gives the default hash is also reported as not found.
        versionHash = Hash128.Parse(dl.versionHash);

        return versionHash != default;
    }

    /// <summary>
    /// True when out-of-date handling should load the user's saved cached bundle first.
    /// Only for the active module's ID; no-op if nothing valid was saved.
    /// </summary>
    public static bool ShouldPreferUserSavedCacheFirst(string moduleId) => MessageFromNexus.ShouldPreferUserSavedCacheWhenOutOfDate
        && TryGetUserSavedVersionHash(moduleId, out _);

    /// <summary>
    /// Each step has its own try block, so a failure deleting the bin file still lets the media be
    /// deleted. Errors are only logged. The media key is the file name without its extension, which
    /// is the version hash string SaveForOffline used as the file name.
    /// </summary>
    private static void DeleteOfflineModuleArtifacts(string binPath)
    {
        try
        {
            if (!string.IsNullOrEmpty(binPath) && File.Exists(binPath))
                File.Delete(binPath);
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to delete offline module bin {binPath}: {ex.Message}");
        }

        try
        {
            string fileName = Path.GetFileNameWithoutExtension(binPath);
            if (!string.IsNullOrEmpty(fileName))
                OfflineModuleMediaCache.DeleteModuleMedia(fileName);
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to delete offline module media for {binPath}: {ex.Message}");
        }
    }

    public static void PopulateOfflineModuleList()
    {
        // The map is cleared first, so each call rebuilds it from disk alone.
        OfflineModuleDownloads.Clear();

        // Creating the folder first keeps GetFiles from throwing on a fresh install.
        Directory.CreateDirectory(ModuleDirectory);

        var binFiles = Directory.GetFiles(ModuleDirectory, "*.bin").ToList();
        var invalidBinFiles = new List<string>();

        foreach (string binFile in binFiles)
        {
            try
            {
                byte[] data = File.ReadAllBytes(binFile);
                using var ms = new MemoryStream(data);
                using var reader = new BinaryReader(ms);

                var download = new OfflineModuleDownload();

                // The read order must match SaveForOffline's write order exactly. The order is: a
                // format byte, then the app version, ID, name, subfolder and description strings,
                // a creatorSpace flag, the hash string, an Int32 image length with the image
                // bytes, and finally the issued, expires and last-seen Int64 ticks. A truncated
                // file makes a later read throw, and the catch below marks it invalid.
                byte formatVersion = reader.ReadByte();
                if (formatVersion != 1)
                {
                    Debug.LogWarning($"Unknown offline module format version {formatVersion} in {binFile}, skipping.");
                    invalidBinFiles.Add(binFile);
                    continue;
                }

                string version = reader.ReadString().ApplyXor(XorKey);
                download.filePath = binFile;

                download.id = reader.ReadString().ApplyXor(XorKey);
                download.name = reader.ReadString().ApplyXor(XorKey);
                download.subfolder = reader.ReadString().ApplyXor(XorKey);
                download.description = reader.ReadString().ApplyXor(XorKey);
                download.creatorSpace = reader.ReadBoolean();
                download.versionHash = reader.ReadString().ApplyXor(XorKey);
                int imgLength = reader.ReadInt32();
                download.thumbnailImage = reader.ReadBytes(imgLength);

                download.issuedUtcTicks = reader.ReadInt64();
                download.expiresUtcTicks = reader.ReadInt64();
                download.lastSeenUtcTicks = reader.ReadInt64();

                long nowTicks = DateTime.UtcNow.Ticks;

                // Any non-zero result from VXRLReload.VersionCheck discards the file.
                if (VXRLReload.VersionCheck(version) != 0)
                {
                    Debug.Log("Offline module was made in a different version");
                    invalidBinFiles.Add(binFile);
                    continue;
                }
                if (download.expiresUtcTicks < nowTicks)
                {
                    Debug.Log("Offline module expired: " + binFile);
                    invalidBinFiles.Add(binFile);
                    continue;
                }
                // A saved last-seen time ahead of the current clock is rejected. For example, if
                // lastSeen is 1,000 ticks and the clock now reads 900, the file is rejected.
                if (download.lastSeenUtcTicks > nowTicks)
                {
                    Debug.Log("Offline module has invalid lastSeen (future timestamp): " + binFile);
                    invalidBinFiles.Add(binFile);
                    continue;
                }
                // A file passes only when issued is at or before lastSeen, and lastSeen is at or
                // before now. Expiry must also be at or after now.
                if (download.lastSeenUtcTicks < download.issuedUtcTicks)
                {
                    Debug.Log("Offline module has invalid lastSeen (before issued time): " + binFile);
                    invalidBinFiles.Add(binFile);
                    continue;
                }

                // If duplicates of the same module were saved, only keep the most recent.
                if (OfflineModuleDownloads.TryGetValue(download.id, out OfflineModuleDownload existing) &&
                    existing?.issuedUtcTicks > download.issuedUtcTicks)
                {
                    Debug.Log("Offline modules list already has a newer " + download.id);
                    invalidBinFiles.Add(binFile);
                    continue;
                }

                // Module similarities overwrite older module listings.
                OfflineModuleDownloads[download.id] = download;
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to read offline module file {binFile}: {ex.Message}");
                invalidBinFiles.Add(binFile);
            }
        }

        // Deletions wait until every file has been read. Each one removes the bin file and its
        // media.
        foreach (string invalidBin in invalidBinFiles)
        {
            DeleteOfflineModuleArtifacts(invalidBin);
            Debug.Log($"Deleted invalid/expired offline module (bin + media): {invalidBin}");
        }
    }


    public void ShowButton()
    {
        // Does nothing when offline settings block internet use, or when no module is current.
        // Otherwise exactly one of the two buttons is shown.
        if (!VXRLOfflineLabsSettings.ShouldConnectToInternet)
        {
            return;
        }

        if (VXRLDownloadState.Instance == null || VXRLDownloadState.Instance.CurrentStoredModule == null)
            return;

        bool alreadySaved = OfflineModuleDownloads != null &&
                            OfflineModuleDownloads.ContainsKey(VXRLDownloadState.Instance.CurrentStoredModule.ModuleID);

        if (saveForOfflineButton)
            saveForOfflineButton.gameObject.SetActive(!alreadySaved);

        if (alreadySavedForOfflineButton)
            alreadySavedForOfflineButton.gameObject.SetActive(alreadySaved);
    }

    public void HideButton()
    {
        if (saveForOfflineButton)
            saveForOfflineButton.gameObject.SetActive(false);

        if (alreadySavedForOfflineButton)
            alreadySavedForOfflineButton.gameObject.SetActive(false);
    }


    public void OpenOfflineDownloadsWindow()
    {
        if (!VXRLOfflineLabsSettings.ShouldConnectToInternet)
        {
            return;
        }

        // The redownload state is reset before rebuilding, so a module that is no longer listed
        // leaves no stale path behind. This method expects
        // VXRLDownloadState.Instance.CurrentStoredModule to be set.
        window.downloadThis.gameObject.SetActive(false);
        window.redownloadThis.gameObject.SetActive(false);
        window.redownloadPath = null;

        string currentModuleId = VXRLDownloadState.Instance.CurrentStoredModule.ModuleID;

        ClearListItems();

        VXRLTranslationHandler.TranslateImmediate(window.counter, "vxrlmenu_offline_count",
            OfflineModuleDownloads.Count.ToString(), MaxOfflineItems.ToString());

        bool canDownload = OfflineModuleDownloads.Count < MaxOfflineItems;

        // The info line appears only when nothing is saved.
        window.info.gameObject.SetActive(OfflineModuleDownloads.Count == 0);

        // The days shown come from the extended purchase date if there is one, and otherwise from
        // now plus ExpirationDays. So an account without an extension always shows 14, and an
        // extension ending 3.6 days from now rounds to 4.
        long expirationTicks = ExtendedExpiration != DateTime.MinValue ? ExtendedExpiration.Ticks : DateTime.UtcNow.AddDays(ExpirationDays).Ticks;
        DateTime expirationDate = new DateTime(expirationTicks, DateTimeKind.Utc);
        DateTime nowUtc = DateTime.UtcNow;
        TimeSpan timeLeft = expirationDate - nowUtc;
        VXRLTranslationHandler.TranslateImmediate(window.info, "vxrlmenu_offline_module_info", Mathf.Round((float)timeLeft.TotalDays).ToString());

        Transform parent = window.templateItem.transform.parent;

        foreach (var pair in OfflineModuleDownloads)
        {
            // Spawn a new item for each offline download.
            OfflineDownloadItem spawned = Instantiate(window.templateItem, parent);
            spawned.gameObject.SetActive(true);
            spawned.Setup(pair.Value.name, FormatExpiration(pair.Value.expiresUtcTicks), pair.Value.filePath, this);

            if (pair.Value.id == currentModuleId)
            {
                // If the current module is already saved, its row's path is kept so that saving
                // again replaces that file.
                window.redownloadThis.gameObject.SetActive(true);
                window.redownloadPath = pair.Value.filePath;
            }
        }

        // At the limit, for example 10 of 10 saved, the fresh download button stays hidden.
        // Redownloading an already listed module is still allowed.
        if (canDownload && !window.redownloadThis.gameObject.activeSelf)
        {
            window.downloadThis.gameObject.SetActive(true);
        }

        window.gameObject.SetActive(true);
    }

    public void ClickedDownloadButton()
    {
        // If already downloaded this exact listed module version, clean up the older build's files once the new save can go ahead.
        SaveForOffline(window.redownloadPath);
    }

    public void CloseOfflineDownloadsWindow()
    {
        // Rows are removed, and the buttons and path are reset, so the next open starts clean.
        ClearListItems();

        window.downloadThis.gameObject.SetActive(false);
        window.redownloadThis.gameObject.SetActive(false);
        window.redownloadPath = null;

        window.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called by VXRLStudio after going through existing downloaded modules.
    /// </summary>
    public override void RefreshOfflineDownloadsWindow()
    {
        PopulateOfflineModuleList();

        // The buttons are updated even when the window is closed, but the list is redrawn only if
        // the window is already open.
        ShowButton();

        if (!window.gameObject.activeSelf)
        {
            return;
        }

        OpenOfflineDownloadsWindow();
    }


    /// <summary>
    /// Runs as async void, so nothing awaits it. The finally block always hides the progress UI and
    /// triggers a rescan, even after an early return or an exception.
    /// </summary>
    private async void SaveForOffline(string redownloadPath)
    {
        try
        {
            asyncDownloadWindow.SetActive(true);

            if (asyncDownloadSlider)
            {
                asyncDownloadSlider.gameObject.SetActive(true);
                asyncDownloadSlider.minValue = 0f;
                asyncDownloadSlider.maxValue = 1f;
                asyncDownloadSlider.value = 0f;
            }

            // Polls once per frame until downloads finish. Any state other than DownloadingModule
            // or DownloadsComplete ends the save.
            while (VXRLDownloadState.CurrentState != "DownloadsComplete")
            {
                if (VXRLDownloadState.CurrentState != "DownloadingModule")
                {
                    Debug.LogError("Cannot save offline: not downloading.");
                    return;
                }

                await Awaitable.NextFrameAsync();
            }

            VXRLModuleInfo currentModuleInfo = VXRLDownloadState.Instance.CurrentStoredModule;
            if (currentModuleInfo == null || !currentModuleInfo.Unlocked)
            {
                Debug.LogError("Cannot save offline: module invalid or locked.");
                return;
            }

            Hash128 moduleVersionHash = currentModuleInfo.NexusVersionHash;
            // An offline copy is written only when the bundle for this exact version hash is
            // already in Unity's cache.
            if (!Caching.IsVersionCached(currentModuleInfo.DownloadBundleLocationForHash(moduleVersionHash), moduleVersionHash))
            {
                Debug.LogError("Cannot save offline: bundle not cached.");
                return;
            }

            // The old artifacts are deleted before the existence check. So redownloading the same
            // hash removes its file, and a fresh one is written after.
            if (!string.IsNullOrEmpty(redownloadPath))
                DeleteOfflineModuleArtifacts(redownloadPath);

            long nowTicks = DateTime.UtcNow.Ticks;
            // This uses the same expiry rule as the info line in OpenOfflineDownloadsWindow.
            long expirationTicks = ExtendedExpiration != DateTime.MinValue ? ExtendedExpiration.Ticks : DateTime.UtcNow.AddDays(ExpirationDays).Ticks;

            using MemoryStream ms = new MemoryStream();
            using BinaryWriter writer = new BinaryWriter(ms);

            // PopulateOfflineModuleList skips any file whose first byte is not 1.
            writer.Write((byte)1); // Version number.
            writer.Write(Application.version.ApplyXor(XorKey));
            writer.Write(currentModuleInfo.ModuleID.ApplyXor(XorKey));
            writer.Write(currentModuleInfo.ModuleName.ApplyXor(XorKey));
            writer.Write(currentModuleInfo.NexusSubfolder.ApplyXor(XorKey));
            writer.Write(currentModuleInfo.Description.ApplyXor(XorKey));
            writer.Write(currentModuleInfo.IsCreatorSpaceExternally);
            writer.Write(moduleVersionHash.ToString().ApplyXor(XorKey));

            byte[] imgData = currentModuleInfo.ModuleImage.EncodeToPNG();
            writer.Write(imgData.Length);
            writer.Write(imgData);

            // Snapshot expiration.
            writer.Write(nowTicks);
            writer.Write(expirationTicks);
            // Last seen starts equal to issued, so the rescan's lastSeen-before-issued check
            // passes.
            writer.Write(nowTicks); // Last Seen.

            byte[] data = ms.ToArray();

            Directory.CreateDirectory(ModuleDirectory);
            string path = System.IO.Path.Combine(ModuleDirectory, $"{moduleVersionHash}.bin");
            // An existing file with this hash is never overwritten. The save stops here without
            // fetching media.
            if (File.Exists(path))
            {
                Debug.Log("Offline module already saved.");
                return;
            }

            File.WriteAllBytes(path, data);

            if (asyncDownloadSlider)
                asyncDownloadSlider.value = 0.15f;

            Debug.Log($"Saved module for offline use: {moduleVersionHash}");

            // Download media to cache here.
            try
            {
                if (currentModuleInfo.MediaUrls.flag && currentModuleInfo.MediaUrls.value != null && currentModuleInfo.MediaUrls.value.Length > 0)
                {
                    await OfflineModuleMediaCache.DownloadAndEncryptModuleMediaAsync(
                        moduleVersionHash.ToString(),
                        currentModuleInfo.MediaUrls.value,
                        (progress01, _) =>
                        {
                            if (asyncDownloadSlider)
                                asyncDownloadSlider.value = Mathf.Lerp(0.15f, 1f, Mathf.Clamp01(progress01));
                        }
                    );
                }
                else
                {
                    if (asyncDownloadSlider)
                        asyncDownloadSlider.value = 1f;
                }
            }
            catch (Exception ex)
            {
                // A media failure keeps the saved bin file, so the module stays listed without
                // media.
                Debug.LogWarning($"Offline module media caching failed; saving module without media. Error: {ex.Message}");
            }
        }
        finally
        {
            if (asyncDownloadSlider)
            {
                asyncDownloadSlider.value = 0;
                asyncDownloadSlider.gameObject.SetActive(false);
            }

            asyncDownloadWindow.SetActive(false);
            RefreshOfflineDownloadsWindow();
        }
    }

    public override void DeleteOfflineArtifact(string filePath)
    {
        // The base call removes the bin file. The media folder is then keyed by that file name
        // without its extension, which is the same key DeleteOfflineModuleArtifacts uses. Media
        // errors are only logged.
        base.DeleteOfflineArtifact(filePath);
        try
        {
            // Delete media cache directory
            string moduleKey = Path.GetFileNameWithoutExtension(filePath);
            if (!string.IsNullOrEmpty(moduleKey))
                OfflineModuleMediaCache.DeleteModuleMedia(moduleKey);
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to delete offline module media dir for {filePath}: {ex.Message}");
        }
    }
}
