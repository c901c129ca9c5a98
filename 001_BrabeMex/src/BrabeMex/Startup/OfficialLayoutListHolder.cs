/*
 * Builds one list of layout files, keyed by layout ID, from two sources: the account's online user
 * files and the .vxrl files in a local folder. Only the header of each file is read. A load starts
 * when user files are fetched, replaces the list, and a flag stops overlapping loads. Download and
 * upload look entries up in that list, so they depend on a completed load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using BrabeMex.Misc;
namespace BrabeMex.Startup
{
    public class OfficialLayoutListHolder : VXRLCallbacks
    {
        /// <summary>
        /// Set by the first Awake. The static Layouts and LoadingLayouts properties dereference it,
        /// so they need that Awake to have run.
        /// </summary>
        public static OfficialLayoutListHolder Instance;
        public const string FileType = ".vxrl";
        public const string SpawnableLayoutsFolder = "SpawnableLayouts";

        /// <summary>
        /// Keyed by LayoutID, so a later file with the same ID overwrites an earlier entry.
        /// </summary>
        LoopDictionary<Guid, VXRLLayoutInfo> layouts = new LoopDictionary<Guid, VXRLLayoutInfo>();
        bool loadingLayouts;

        void Awake()
        {
            if (!Instance)
            {
                Instance = this;
                return;
            }
            Destroy(gameObject);
        }

        public static string DirectoryPath =>
            Path.Combine(Application.persistentDataPath, SpawnableLayoutsFolder);

        public static LoopDictionary<Guid, VXRLLayoutInfo> Layouts => Instance.layouts;

        public static bool LoadingLayouts => Instance.loadingLayouts;

        public override void OnUserFilesFetched()
        {
            // The task is discarded, so any exception from the load is not observed here.
            _ = LoadLayoutList();
        }

        public async Task LoadLayoutList()
        {
            // A call made while a load is running returns at once, without waiting for that load
            // to finish.
            if (loadingLayouts) { return; }
            if (!Directory.Exists(DirectoryPath))
            {
                Directory.CreateDirectory(DirectoryPath);
            }
            loadingLayouts = true;
            try
            {
                // The list is replaced at the start and filled across awaits, so readers during a
                // load see a partial list until LoadingLayouts turns false.
                layouts = new LoopDictionary<Guid, VXRLLayoutInfo>();
                var nexusTimestamps = new LoopDictionary<Guid, DateTime?>();

                // Layouts stored in the user's online files
                List<VXRUserFile> userFiles = VXRAccount.Instance.UserFiles;
                foreach (VXRUserFile file in userFiles)
                {
                    if (!file.name.EndsWith(FileType)) { continue; }

                    byte[] data = await file.GetFile();
                    // Only the last extension is removed, e.g. "a.b.vxrl" becomes "a.b". A name
                    // with no dot is kept as it is.
                    string fileName = file.name.Contains(".")
                        ? file.name.Substring(0, file.name.LastIndexOf('.'))
                        : file.name;
                    VXRLLayoutInfo info = ParseLayoutFromBytes(data, fileName);
                    info.LocatedOnNexus = true;
                    info.DataFromDevice = false;
                    nexusTimestamps[info.LayoutID] = GetNexusFileTimestamp(file);
                    layouts[info.LayoutID] = info;
                }

                // Layouts stored on this device; the newer copy wins
                foreach (string path in Directory.GetFiles(DirectoryPath, "*.vxrl"))
                {
                    byte[] data = File.ReadAllBytes(path);
                    DateTime localTime = File.GetLastWriteTimeUtc(path);
                    VXRLLayoutInfo local = ParseLayoutFromBytes(data, Path.GetFileNameWithoutExtension(path));
                    local.LocatedOnDevice = true;

                    // If both copies exist, the newer one supplies the entry and the other copy
                    // only sets the location and sync flags.
                    if (layouts.TryGetValue(local.LayoutID, out var remote))
                    {
                        bool inSync = BytesEqual(data, remote.Data);
                        // A missing or null online time becomes DateTime.MaxValue, which the local
                        // time can never exceed, so the online copy wins. Example: local 10:00 and
                        // online 09:00 keeps the local copy. Equal times keep the online copy.
                        DateTime nexusTime = nexusTimestamps.TryGetValue(local.LayoutID, out var stamp)
                            ? stamp ?? DateTime.MaxValue
                            : DateTime.MaxValue;
                        if (localTime > nexusTime)
                        {
                            local.LocatedOnNexus = true;
                            local.IsInSync = inSync;
                            local.DataFromDevice = true;
                            layouts[local.LayoutID] = local;
                        }
                        else
                        {
                            // Changes the online entry that is already stored in the list.
                            remote.LocatedOnDevice = true;
                            remote.IsInSync = inSync;
                            remote.DataFromDevice = false;
                        }
                    }
                    else
                    {
                        local.DataFromDevice = true;
                        layouts[local.LayoutID] = local;
                    }
                }
            }
            finally
            {
                loadingLayouts = false;
            }
        }

        /// <summary>
        /// Uses LastModifiedUtc if it has a value. Otherwise it parses the modified string in
        /// invariant culture, treats a value with no zone as UTC and returns it in UTC. If both
        /// fail, it returns null.
        /// </summary>
        static DateTime? GetNexusFileTimestamp(VXRUserFile file)
        {
            if (file.LastModifiedUtc.HasValue)
            {
                return file.LastModifiedUtc;
            }
            if (!string.IsNullOrEmpty(file.modified) &&
                DateTime.TryParse(file.modified, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var parsed))
            {
                return parsed;
            }
            return null;
        }

        static bool BytesEqual(byte[] a, byte[] b)
        {
            // Null on either side counts as different, even when both are null.
            if (a == null || b == null) { return false; }
            if (a.Length != b.Length) { return false; }
            return a.AsSpan().SequenceEqual(b);
        }

        /// <summary>
        /// Reads the header in this order: a 16-byte GUID, a version byte, a flag from version 5, a
        /// module string, three floats, two creator strings from version 6, and an Int32 count. The
        /// rest of the bytes are not read, but Data keeps the whole buffer. A truncated buffer
        /// makes BinaryReader throw, and that ends the load.
        /// </summary>
        static VXRLLayoutInfo ParseLayoutFromBytes(byte[] data, string fileName)
        {
            using (var stream = new MemoryStream(data))
            using (var reader = new BinaryReader(stream))
            {
                var layoutId = new Guid(reader.ReadBytes(16));
                byte version = reader.ReadByte();
                // The && short-circuits, so files below version 5 use up no byte here.
                bool containsLockOrShareInfo = version >= 5 && reader.ReadBoolean();
                string moduleId = version >= 6 ? reader.ReadString().ApplyXor(90) : reader.ReadString();
                // These three floats are read only to move the stream past them.
                _ = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                string creatorFingerprint = version >= 6 ? reader.ReadString().ApplyXor(90) : "";
                string creatorUserId = version >= 6 ? reader.ReadString().ApplyXor(90) : "";
                int spawnableCount = reader.ReadInt32();
                return new VXRLLayoutInfo
                {
                    Version = version,
                    ContainsLockOrShareInfo = containsLockOrShareInfo,
                    LayoutID = layoutId,
                    ModuleID = moduleId,
                    FileName = fileName,
                    LayoutCreatorFingerprint = creatorFingerprint,
                    LayoutCreatorUserID = creatorUserId,
                    SpawnableCount = spawnableCount,
                    Data = data
                };
            }
        }

        /// <summary>
        /// Overwrites any existing local file. It writes the bytes the entry holds, and those are
        /// the device bytes when the device copy was newer.
        /// </summary>
        public async Task<bool> DownloadFromNexusToDevice(Guid layoutID)
        {
            if (!layouts.TryGetValue(layoutID, out var info) || !info.LocatedOnNexus)
            {
                return false;
            }
            if (!TryGetLayoutPath(info.FileName, out string targetPath))
            {
                return false;
            }
            await File.WriteAllBytesAsync(targetPath, info.Data);
            return true;
        }

        /// <summary>
        /// Resolves the name inside the layout folder and refuses any result outside it, e.g.
        /// "../x" gives false. The trailing separator on the prefix stops a sibling folder such as
        /// "SpawnableLayoutsOld" from matching.
        /// </summary>
        static bool TryGetLayoutPath(string fileName, out string path)
        {
            path = null;
            if (string.IsNullOrEmpty(fileName)) { return false; }
            string baseDir = Path.GetFullPath(DirectoryPath);
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? baseDir
                : baseDir + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(baseDir, fileName + FileType));
            if (!full.StartsWith(prefix, StringComparison.Ordinal)) { return false; }
            path = full;
            return true;
        }

        /// <summary>
        /// Posts the device bytes as a multipart form with the account token. It returns true only
        /// for a successful request, and the layout list is not updated afterwards.
        /// </summary>
        public async Task<bool> UploadToNexusFromDevice(Guid layoutID)
        {
            if (!VXRAccount.Instance.IsLoggedIn || VXRAccount.Instance.IsLoggedInDemoAccount)
            {
                return false;
            }
            if (!layouts.TryGetValue(layoutID, out var info) || !info.LocatedOnDevice)
            {
                return false;
            }

            var form = new WWWForm();
            string url = NorveVikLinks.NexusApiUrl + "/files/create";
            form.AddField("mime", "application/octet-stream");
            form.AddField("name", info.FileName + FileType);
            form.AddField("path", SpawnableLayoutsFolder);
            form.AddBinaryData("data", info.Data, info.FileName + FileType, "application/octet-stream");

            using (UnityWebRequest request = UnityWebRequest.Post(url, form))
            {
                request.SetRequestHeader("Authorization", "Bearer " + VXRAccount.Instance.apiKey.token);
                UnityWebRequestAsyncOperation operation = request.SendWebRequest();
                // Checks once per frame until the request completes.
                while (!operation.isDone)
                {
                    await Awaitable.NextFrameAsync();
                }
                return request.result == UnityWebRequest.Result.Success;
            }
        }
    }
}
