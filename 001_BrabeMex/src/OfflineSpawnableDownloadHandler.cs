/*
 * Keeps an on-disk store of spawnables saved for offline use, plus an in-memory index of them
 * keyed by combined id. PopulateOfflineSpawnableList rebuilds the static OfflineSpawnableDownloads
 * from the .bin files in SpawnableDirectory and deletes any file that fails to parse or validate.
 * SaveForOffline writes those files in the same field order and names each one by its version
 * hash. The window methods read the index to list entries and to hold new saves to
 * MaxOfflineItems. SavedManyForOffline saves the selected bubbles one at a time and then
 * refreshes, which re-reads the folder, so new files reach the index only at that refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.Misc;
using BrabeMex.Startup;
using CreatorSpace;

public class OfflineSpawnableDownloadHandler : OfflineDownloadHandlerBase
{
    /// <summary>
    /// Window fields beyond the base: the button that starts a save of the selected bubbles, and a
    /// notice shown when saving stops because the item cap was reached.
    /// </summary>
    [Serializable]
    public class OfflineSpawnableDownloadsWindow : OfflineDownloadsWindow
    {
        public Button downloadButton;
        public GameObject endedEarly;
    }

    [Serializable]
    public class OfflineSpawnableDownload : OfflineDownload{}

    /// <summary>
    /// Shared index of loaded offline saves, keyed by combined id with one entry per id;
    /// PopulateOfflineSpawnableList empties it and is the only code here that fills it.
    /// </summary>
    public static LoopDictionary<string, OfflineSpawnableDownload> OfflineSpawnableDownloads = new LoopDictionary<string, OfflineSpawnableDownload>();

    [SerializeField] Button saveForOfflineButton;
    [SerializeField] OfflineSpawnableDownloadsWindow window;
    protected override OfflineDownloadsWindow Window => window;

    /// <summary>
    /// Cap on stored items: 1000 when ExtendedCheck succeeds, otherwise 50; the date it returns is
    /// ignored.
    /// </summary>
    protected override int LocalMaxOfflineItems()
    {
        if (ExtendedCheck(out DateTime _))
            return 1000;
        return 50;
    }

    public const string SpawnableFolder = "OfflineSpawnables";
    public static string SpawnableDirectory => Path.Combine(Application.persistentDataPath, SpawnableFolder);

    /// <summary>
    /// Returns true only when the id has an entry whose stored hash string parses to a non-default
    /// Hash128; on every false return versionHash stays default.
    /// </summary>
    public static bool TryGetUserSavedVersionHash(string combinedId, out Hash128 versionHash)
    {
        versionHash = default;
        if (string.IsNullOrEmpty(combinedId) || OfflineSpawnableDownloads == null)
            return false;

        if (!OfflineSpawnableDownloads.TryGetValue(combinedId, out OfflineSpawnableDownload download))
            return false;

        if (string.IsNullOrEmpty(download.versionHash))
            return false;

        versionHash = Hash128.Parse(download.versionHash);
        return versionHash != default;
    }

    /// <summary>
    /// True only when the remote flag asks to prefer the user's saved cache and a usable saved hash
    /// exists for this id.
    /// </summary>
    public static bool ShouldPreferUserSavedCacheFirst(string combinedId)
    {
        return MessageFromNexus.ShouldPreferUserSavedCacheWhenOutOfDate &&
               TryGetUserSavedVersionHash(combinedId, out _);
    }

    void Start()
    {
        saveForOfflineButton.gameObject.SetActive(VXRLOfflineLabsSettings.ShouldConnectToInternet);
    }

    /// <summary>
    /// Reads each top-level .bin file in the order SaveForOffline writes it: a format byte that
    /// must be 1, four strings passed through ApplyXor (game version, id, name, version hash), an
    /// Int32 thumbnail length and that many bytes, then the issued, expires and lastSeen ticks. A
    /// file is dropped when its format or game version doesn't match, it has expired, lastSeen is
    /// in the future or before issued, or reading throws, for example when a truncated file ends
    /// the stream early.
    /// </summary>
    public static void PopulateOfflineSpawnableList()
    {
        OfflineSpawnableDownloads.Clear();

        // Created first so GetFiles does not throw on a missing folder.
        Directory.CreateDirectory(SpawnableDirectory);
        List<string> files = Directory.GetFiles(SpawnableDirectory, "*.bin", SearchOption.TopDirectoryOnly).ToList();
        List<string> filesToDelete = new List<string>();

        const byte versionOffline = 1;
        foreach (string filePath in files)
        {
            try
            {
                byte[] fileData = File.ReadAllBytes(filePath);
                using var ms = new MemoryStream(fileData);
                using var br = new BinaryReader(ms);

                var download = new OfflineSpawnableDownload();
                byte version = br.ReadByte();
                if (version != versionOffline)
                {
                    Debug.LogWarning($"Unknown offline spawnable format version {version} in {filePath}, skipping.");
                    filesToDelete.Add(filePath);
                    continue;
                }

                string gameVersion = br.ReadString().ApplyXor();
                download.filePath = filePath;
                download.id = br.ReadString().ApplyXor();
                download.name = br.ReadString().ApplyXor();
                download.versionHash = br.ReadString().ApplyXor();
                int imageLen = br.ReadInt32();
                download.thumbnailImage = br.ReadBytes(imageLen);
                download.issuedUtcTicks = br.ReadInt64();
                download.expiresUtcTicks = br.ReadInt64();
                download.lastSeenUtcTicks = br.ReadInt64();

                long nowUtc = DateTime.UtcNow.Ticks;
                if (VXRLReload.VersionCheck(gameVersion) != 0)
                {
                    Debug.Log("Offline spawnable was made in a different version");
                    filesToDelete.Add(filePath);
                    continue;
                }
                if (download.expiresUtcTicks < nowUtc)
                {
                    Debug.Log($"Offline spawnable expired: {filePath}");
                    filesToDelete.Add(filePath);
                    continue;
                }
                if (download.lastSeenUtcTicks > nowUtc)
                {
                    Debug.Log($"Offline spawnable has invalid lastSeen (future timestamp): {filePath}");
                    filesToDelete.Add(filePath);
                    continue;
                }
                if (download.lastSeenUtcTicks < download.issuedUtcTicks)
                {
                    Debug.Log($"Offline spawnable has invalid lastSeen (before issued time): {filePath}");
                    filesToDelete.Add(filePath);
                    continue;
                }

                // When two files share an id, the larger issued time wins. An older file is
                // dropped here, while an equal or newer one overwrites the earlier entry and that
                // earlier file stays on disk.
                if (OfflineSpawnableDownloads.TryGetValue(download.id, out var existing) &&
                    existing?.issuedUtcTicks > download.issuedUtcTicks)
                {
                    Debug.Log($"Offline spawnables list already has a newer {download.id}");
                    filesToDelete.Add(filePath);
                    continue;
                }

                OfflineSpawnableDownloads[download.id] = download;
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to read offline spawnable file {filePath}: {ex.Message}");
                filesToDelete.Add(filePath);
            }
        }

        // Deletion waits until every file has been read, so the folder does not change while its
        // file list is walked. A failed delete is only logged, and that file is met again on the
        // next populate.
        foreach (string file in filesToDelete)
        {
            try
            {
                File.Delete(file);
                Debug.Log($"Deleted invalid/expired offline spawnable: {file}");
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to delete offline spawnable file {file}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Rebuilds the list UI from the in-memory index without re-reading disk, and does nothing when
    /// the settings forbid connecting.
    /// </summary>
    public void OpenOfflineDownloadsWindow()
    {
        if (!VXRLOfflineLabsSettings.ShouldConnectToInternet)
            return;

        window.downloadButton.gameObject.SetActive(false);
        ClearListItems();

        VXRLTranslationHandler.TranslateImmediate(window.counter, "vxrlmenu_offline_count",
            OfflineSpawnableDownloads.Count.ToString(), MaxOfflineItems.ToString());
        // The download button shows only while there is room under the cap; for example, 50 stored
        // with a cap of 50 keeps it hidden.
        bool downloadButtonEnabled = OfflineSpawnableDownloads.Count < MaxOfflineItems;

        // The info line shows only when nothing is stored. Its day count is the expiry minus now,
        // rounded: with no extended expiration that is now plus 14 days, giving "14", and an
        // extended expiration 3.6 days away gives "4".
        window.info.gameObject.SetActive(OfflineSpawnableDownloads.Count == 0);
        VXRLTranslationHandler.TranslateImmediate(window.info, "vxrlmenu_offline_spawnable_info",
            Mathf.Round(
                (float)((new
                    DateTime(ExtendedExpiration == DateTime.MinValue ? DateTime.UtcNow.AddDays(14).Ticks : ExtendedExpiration.Ticks, DateTimeKind.Utc) -
                 DateTime.UtcNow).TotalDays)).ToString());
        // Each index entry gets a clone of the template under the template's parent, activated and
        // set up with name, formatted expiry and file path.
        Transform parent = window.templateItem.transform.parent;
        foreach (KeyValuePair<string, OfflineSpawnableDownload> downloadPair in OfflineSpawnableDownloads)
        {
            var obj = Instantiate(window.templateItem, parent);
            obj.gameObject.SetActive(true);
            obj.Setup(downloadPair.Value.name, FormatExpiration(downloadPair.Value.expiresUtcTicks), downloadPair.Value.filePath, this);
        }

        if (downloadButtonEnabled)
            window.downloadButton.gameObject.SetActive(true);

        window.gameObject.SetActive(true);
    }

    public void ClickedDownloadButton()
    {
        // Takes the selected bubbles that are unlocked, and locked ones only when HasOwnership and
        // IsOriginalCreator both hold.
        VXRLSpawnableInfo[] recentSelectedBubbles = SelectionBubble.Registry.GetBubbles().Where(bubble =>
                !bubble.IsLocked || (bubble.HasOwnership() && bubble.IsOriginalCreator()))
            .Select(bubble => bubble.Info).ToArray();

        SavedManyForOffline(recentSelectedBubbles);
    }

    public void CloseOfflineDownloadsWindow()
    {
        ClearListItems();
        window.downloadButton.gameObject.SetActive(false);

        window.gameObject.SetActive(false);
    }

    /// <summary>
    /// Always reloads the index from disk, but rebuilds the window only if it is currently active.
    /// </summary>
    public override void RefreshOfflineDownloadsWindow()
    {
        PopulateOfflineSpawnableList();
        if (!window.gameObject.activeSelf)
            return;

        OpenOfflineDownloadsWindow();
    }

    /// <summary>
    /// async void, so the caller does not wait. The finally hides the progress window and refreshes
    /// even when the cap check returns early or a save throws.
    /// </summary>
    async void SavedManyForOffline(VXRLSpawnableInfo[] spawnables)
    {
        try
        {
            asyncDownloadWindow.SetActive(true);
            int numSaved = 0;
            int numAttempts = 0;
            foreach (VXRLSpawnableInfo spawnable in spawnables)
            {
                // Uses the index as last loaded plus the saves made in this run: with 48 stored
                // and a cap of 50, the first two save and the third shows the early-end notice.
                if (numSaved + OfflineSpawnableDownloads.Count >= MaxOfflineItems)
                {
                    window.endedEarly.SetActive(true);
                    return;
                }

                // A file of this same version is set aside and written back if the save fails, so
                // saving again renews its expiry without losing the copy.
                string sameVersionFile = $"{spawnable.NexusVersionHash}.bin";
                // Removing it first lets SaveForOffline, which refuses an existing path, write a
                // fresh file with new timestamps.
                string sameVersionPath = Path.Combine(SpawnableDirectory, sameVersionFile);
                byte[] sameVersionData = File.Exists(sameVersionPath) ? File.ReadAllBytes(sameVersionPath) : null;
                if (sameVersionData != null)
                    File.Delete(sameVersionPath);

                bool saved = SaveForOffline(spawnable);
                if (saved)
                    numSaved++;
                else if (sameVersionData != null)
                    File.WriteAllBytes(sameVersionPath, sameVersionData);

                // An item saved before under the same id has its old file removed once the new
                // version is saved, so only one file per id remains.
                foreach (KeyValuePair<string, OfflineSpawnableDownload> existing in OfflineSpawnableDownloads)
                {
                    // The index holds at most one entry per id, so the loop breaks after the first
                    // match. A file named after this same version is skipped because it is the one
                    // just written; the index is the one loaded before this run.
                    if (saved && existing.Value.id == spawnable.CombinedID &&
                        Path.GetFileName(existing.Value.filePath) != sameVersionFile)
                    {
                        try
                        {
                            File.Delete(existing.Value.filePath);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError($"Failed to delete offline spawnable file {existing.Value.filePath}: {ex.Message}");
                        }

                        break;
                    }
                }

                // Yields a frame after every tenth attempt (10, 20, 30…) so a long selection is
                // not done in a single frame.
                if (++numAttempts % 10 == 0)
                    await Awaitable.NextFrameAsync();
            }
        }
        finally
        {
            asyncDownloadWindow.SetActive(false);
            RefreshOfflineDownloadsWindow();
        }
    }

    /// <summary>
    /// Returns true only when a new file was written. It returns false for a null or locked
    /// spawnable, a bundle missing from Unity's cache for this hash, an existing file for the same
    /// hash, or any exception, which is swallowed.
    /// </summary>
    bool SaveForOffline(VXRLSpawnableInfo spawnable)
    {
        try
        {
            if (spawnable == null || !spawnable.Collection.Unlocked)
            {
                Debug.LogError("Cannot save offline: module invalid or locked.");
                return false;
            }

            Hash128 versionHash = spawnable.NexusVersionHash;
            if (!Caching.IsVersionCached(spawnable.DownloadBundleLocationForHash(versionHash), versionHash))
            {
                Debug.LogError("Cannot save offline: bundle not cached.");
                return false;
            }

            long nowUtc = DateTime.UtcNow.Ticks;
            // Absolute expiry in UTC ticks: ExtendedExpiration when set, otherwise 14 days from
            // now.
            long minutesExpiration = ExtendedExpiration == DateTime.MinValue
                ? DateTime.UtcNow.AddDays(14).Ticks
                : ExtendedExpiration.Ticks;

            using var ms = new MemoryStream();
            using var bw = new BinaryWriter(ms);

            // Format version 1 matches the check in PopulateOfflineSpawnableList, and the field
            // order here must match the reads there.
            bw.Write((byte)1);
            bw.Write(Application.version.ApplyXor());
            bw.Write(spawnable.CombinedID.ApplyXor());
            bw.Write(spawnable.SpawnableName.ApplyXor());
            bw.Write(versionHash.ToString().ApplyXor());

            // Thumbnail PNG bytes
            byte[] imageBytes = spawnable.SpawnableImage.EncodeToPNG();
            bw.Write(imageBytes.Length);
            bw.Write(imageBytes);

            // Timestamps in UTC DateTime ticks: issued, expires, lastSeen
            bw.Write(nowUtc);
            bw.Write(minutesExpiration);
            // lastSeen equals issued, which passes the load check that lastSeen is not earlier
            // than issued.
            bw.Write(nowUtc);
            byte[] data = ms.ToArray();

            Directory.CreateDirectory(SpawnableDirectory);
            // Named by version hash, so two saves of the same version share one path;
            // SavedManyForOffline relies on this when it sets a same-version file aside.
            string fileName = $"{versionHash}.bin";
            string path = Path.Combine(SpawnableDirectory, fileName);

            if (File.Exists(path))
            {
                Debug.Log("Offline spawnable already saved.");
                return false;
            }

            File.WriteAllBytes(path, data);
            Debug.Log($"Saved spawnable for offline use: {versionHash}");
            return true;
        }
        catch
        {
            return false;
        }
    }
}
