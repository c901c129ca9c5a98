/*
 * Saves the chosen scene objects to layout files and rebuilds scenes from those files. Save,
 * overwrite and duplicate write files under the official layout directory. The two instanced
 * loaders get bytes from a file or from the Nexus API, upgrade older protocol versions, and pass
 * the bytes to LoadLayout. Encoding and decoding share one binary format: a 16-byte GUID, the
 * protocol version byte, a header, one record per spawnable, then the wire map with bubble view
 * IDs replaced by record indices. _mainCamera, set in Start, supplies the player position in both
 * directions, so Start must run before any save or load.
 */
using System;
using System.IO;
using System.Linq;
using AbxrLib.Runtime.Data.Serialization;
using ExitGames.Client.Photon;
using Pelvotia;
using UnityEngine;
using UnityEngine.Networking;
using BrabeMex;
using BrabeMex.Misc;
using BrabeMex.Startup;
using WebSocketSharp;
using Object = UnityEngine.Object;

namespace CreatorSpace
{
    public class LayoutManager : MonoBehaviour
    {
        /// <summary>
        /// Written as the byte right after the 16-byte GUID; the instanced loaders upgrade files
        /// with any other value, and DecodeFromBytesToScene rejects them.
        /// </summary>
        public const byte ProtocolVersion = 8;

        /// <summary>
        /// Bit flags for the logger filter, so several categories can be combined in the serialized
        /// field below.
        /// </summary>
        [FlagsAttribute]
        private enum LayoutManagerLogSettings
        {
            SAVE = 1,
            LOAD = 1 << 1,
            SERIALIZATION = 1 << 3,
            DESERIALIZATION = 1 << 4
        }

        [Header("Log Settings")]
        [SerializeField] private LayoutManagerLogSettings logSettings;

        /// <summary>
        /// Same directory that OfficialLayoutListHolder uses, so files written here are the ones
        /// that list reads.
        /// </summary>
        private static string DirectoryPath => OfficialLayoutListHolder.DirectoryPath;

        /// <summary>
        /// When set, GetDataToEncode captures bubbles that are not locked.
        /// </summary>
        public bool captureShared;
        /// <summary>
        /// When set, GetDataToEncode also captures locked bubbles, but only those this client both
        /// owns and originally created.
        /// </summary>
        public bool captureLocked;
        /// <summary>
        /// When set, decoding shifts every spawn position by the camera's current position minus
        /// the player position stored in the file.
        /// </summary>
        public bool willLoadRelative;
	    /// <summary>
	    /// Guards both instanced loaders so only one load runs at a time; their finally blocks
	    /// clear it even if loading throws.
	    /// </summary>
	    private bool isLoadingInstancedLayout;

	    private Camera _mainCamera;
        private FilteredLogger<LayoutManagerLogSettings> _logger;

        private void Start()
        {
            // Cached for the player position written on save and the teleport offset applied on
            // load, so those methods must not run before Start.
            _mainCamera = Camera.main;
        }

        /// <summary>
        /// The logger is created on first use, so its filter is taken from logSettings once; later
        /// changes to that field do not reach it.
        /// </summary>
        private FilteredLogger<LayoutManagerLogSettings> MyLog
        {
            get
            {
                if (_logger != null) { return _logger; }
                _logger = new FilteredLogger<LayoutManagerLogSettings>("Layout Manager", this);
                _logger.SetFilter(logSettings);
                return _logger;
            }
        }

        /// <summary>
        /// async void, so callers cannot await it; a second call made while a load is running
        /// returns at once because of the flag.
        /// </summary>
        public async void LoadInstancedLayout(string path)
        {
            if (isLoadingInstancedLayout) return;
	        
            isLoadingInstancedLayout = true;
            
            try
            {
            var bytes = await VXRLMenuAssetRetriever.LoadBytesFromFile(path);

            // If the retriever returns null, nothing is loaded and the finally block still resets
            // the flag.
            if (bytes is not null)
            {
                using MemoryStream stream = new MemoryStream(bytes);
                using BinaryReader reader = new BinaryReader(stream);
                
                // The 16 GUID bytes are read to reach the version byte that follows them.
                var tempGuidBytes = reader.ReadBytes(16);
                var tempGuid = new Guid(tempGuidBytes);
                var version = reader.ReadByte();

                // Older files go through OldLayoutConverter first, so LoadLayout receives bytes in
                // the current ProtocolVersion format.
                if (version != ProtocolVersion)
                {
                    bytes = await OldLayoutConverter.UpgradeLayout(version, bytes);
                }

                // Runs before LoadLayout, which catches and logs its own errors, so this mark does
                // not depend on decoding succeeding.
                NexusAssignmentManager.MarkUserFileComplete(path);
                LoadLayout(bytes);
            }
	        
            }
            finally
            {
            isLoadingInstancedLayout = false;
            }
        }

        /// <summary>
        /// Fetches a library layout from the Nexus API by reference ID and loads it as
        /// LoadInstancedLayout does; if the user is not logged in, the ID is empty, or the download
        /// does not succeed, bytes stays null and nothing is loaded.
        /// </summary>
        public async void LoadInstancedLibraryLayout(string referenceID)
        {
	        if (isLoadingInstancedLayout) return;
	        
            isLoadingInstancedLayout = true;
            
            try
            {
            byte[] bytes = null;
            if (VXRAccount.Instance.IsLoggedIn && !string.IsNullOrEmpty(referenceID))
            {
                var url = $"{NorveVikLinks.NexusApiUrl}/layouts/{referenceID}";
                using(UnityWebRequest nexusRequest = UnityWebRequest.Get(url))
                {
                    nexusRequest.SetRequestHeader("Authorization", $"Bearer {VXRAccount.Instance.apiKey.token}");
                    // With redirects turned off, the API's 307 reply reaches this code, so its
                    // Location header can be read and fetched by a second request.
                    nexusRequest.redirectLimit = 0;

                    var asyncOperation = nexusRequest.SendWebRequest();

                    // Polls once per frame until the request finishes, so the main thread is not
                    // blocked.
                    while (!asyncOperation.isDone)
                    {
                        await Awaitable.NextFrameAsync();
                    }

                    // Only a 307 reply leads to a download; any other status leaves bytes null.
                    if (nexusRequest.responseCode == 307)
                    {
                        var headers = nexusRequest.GetResponseHeaders();
                        if (headers.ContainsKey("Location"))
                        {
                            var azureUrl = headers["Location"];
                            if (!string.IsNullOrEmpty(azureUrl))
                            {
                                using UnityWebRequest azureRequest = UnityWebRequest.Get(azureUrl);
                                // This second request carries no Authorization header; only the
                                // URL from Location is used.
                                var azureAsyncOperation = azureRequest.SendWebRequest();

                                while (!azureAsyncOperation.isDone)
                                {
                                    await Awaitable.NextFrameAsync();
                                }

                                // Any result other than a connection error or protocol error is
                                // accepted as the layout bytes.
                                if (azureRequest.result is not (UnityWebRequest.Result.ConnectionError or UnityWebRequest.Result.ProtocolError))
                                {
                                    bytes = azureRequest.downloadHandler.data;
                                }
                            }
                        }
                    }
                }
            }

            if (bytes is not null)
            {
                using MemoryStream stream = new MemoryStream(bytes);
                using BinaryReader reader = new BinaryReader(stream);
                
                var tempGuidBytes = reader.ReadBytes(16);
                var tempGuid = new Guid(tempGuidBytes);
                var version = reader.ReadByte();

                if (version != ProtocolVersion)
                {
                    bytes = await OldLayoutConverter.UpgradeLayout(version, bytes);
                }
                
                // The reference ID is marked complete before LoadLayout runs, in the same order as
                // the file-based loader.
                NexusAssignmentManager.MarkLibraryLayoutComplete(referenceID);
                LoadLayout(bytes);
            }

            }
            finally
            {
	        isLoadingInstancedLayout = false;
            }
        }

        /// <summary>
        /// Reports whether a layout with this file name already exists at the chosen destination.
        /// With both flags set, it must be on the device and on Nexus; with one flag, only that
        /// place counts. For example, device true and nexus false returns true if any layout with
        /// the same name is on the device. With neither flag, the result is false.
        /// </summary>
        public static bool WillOverwrite(string fileName, bool device = false, bool nexus = false)
        {
            if (!(device || nexus)) return false;

            return OfficialLayoutListHolder.Layouts.Values.Any(info =>
            {
                if (info.FileName == fileName)
                {
                    return device && nexus && info.LocatedOnDevice && info.LocatedOnNexus ||
                           device && !nexus && info.LocatedOnDevice ||
                           nexus && !device && info.LocatedOnNexus;
                }
                return false;
            });
        }

        /// <summary>
        /// Rewrites the on-device file of that name with the current scene and reuses the existing
        /// layout GUID, so the layout keeps its identity.
        /// </summary>
        public void OverwriteLayout(string fileName)
        {
            var oGuid = OfficialLayoutListHolder.Layouts.FirstOrDefault(kvp =>
            {
                return kvp.Value.LocatedOnDevice && kvp.Value.FileName == fileName;
            }).Key;

            // If no on-device layout has the name, FirstOrDefault yields a default pair whose Key
            // is Guid.Empty, and the method returns without writing.
            if (oGuid == Guid.Empty) return;

            if (!Directory.Exists(DirectoryPath))
            {
                MyLog.Log("Creating directory for layouts", LayoutManagerLogSettings.SAVE);
                Directory.CreateDirectory(DirectoryPath);
            }

            // The extension is added here, while DeleteLayout expects the caller to include it.
            var path = Path.Combine(DirectoryPath, fileName + ".vxrl");
            // The old GUID bytes are passed in, so the header keeps that GUID instead of a new
            // random one.
            var bytes = EncodeSpawnableDataToBytes(GetDataToEncode(), _mainCamera.transform.position, false, oGuid.ToByteArray());
            File.WriteAllBytes(path, bytes);

            MyLog.Log("Saved layout to " + path, LayoutManagerLogSettings.SAVE);
        }

        public void SaveLayout(string fileName)
        {
            if (!Directory.Exists(DirectoryPath))
            {
                MyLog.Log("Creating directory for layouts", LayoutManagerLogSettings.SAVE);
                Directory.CreateDirectory(DirectoryPath);
            }

            var path = Path.Combine(DirectoryPath, fileName + ".vxrl");
            // No custom GUID is passed, so the encoder writes a new random one; saving under an
            // existing name replaces the file with a new identity.
            var bytes = EncodeSpawnableDataToBytes(GetDataToEncode(), _mainCamera.transform.position, false);
            File.WriteAllBytes(path, bytes);

            MyLog.Log("Saved layout to " + path, LayoutManagerLogSettings.SAVE);
        }

        public void DeleteLayout(string fileNameAndType)
        {
            // Takes the name with its extension; a missing file is ignored.
            var path = Path.Combine(DirectoryPath, fileNameAndType);
            if (!File.Exists(path)) return;

            File.Delete(path);
            MyLog.Log("Delete layout " + path, LayoutManagerLogSettings.SAVE);
        }

        /// <summary>
        /// Writes a copy of a known layout's stored bytes under a free file name with a new GUID;
        /// unknown IDs are ignored.
        /// </summary>
        public void DuplicateLayout(Guid layoutID)
        {
            if (!OfficialLayoutListHolder.Layouts.TryGetValue(layoutID, out var info)) return;
            var fileName = info.FileName;

            // Only names of layouts on the device count as taken, since the copy is written to the
            // device directory.
            var usedFileNames = OfficialLayoutListHolder.Layouts.Values
                .Where(info => info.LocatedOnDevice)
                .Select(info => info.FileName)
                .ToHashSet();

            // Suffixes are built from the original name, not stacked: if "Room" and "Room (1)" are
            // taken, the loop tries "Room (1)" and then settles on "Room (2)".
            var counter = 1;
            while (usedFileNames.Contains(fileName))
            {
                fileName = $"{info.FileName} ({counter})";
                counter++;
            }

            var path = Path.Combine(DirectoryPath, fileName + ".vxrl");

            // Cloned so the stored data is left unchanged; the first 16 bytes are the header GUID,
            // which the new random GUID overwrites.
            var originalData = (byte[]) info.Data.Clone();
            var oGuid = Guid.NewGuid().ToByteArray();
            Array.Copy(oGuid, 0, originalData, 0, oGuid.Length);

            File.WriteAllBytes(path, originalData);
            MyLog.Log("Duplicated layout to " + path, LayoutManagerLogSettings.SAVE);
        }

        /// <summary>
        /// Entry point for decoding. Any exception from DecodeFromBytesToScene, including
        /// InvalidDataException from ReadLength or a read past the end of the stream, is logged as
        /// an error and not rethrown.
        /// </summary>
        public void LoadLayout(byte[] data)
        {
            try
            {
                DecodeFromBytesToScene(data);
                MyLog.Log("Loaded selected layout", LayoutManagerLogSettings.LOAD);
            }
            catch (Exception e)
            {
                MyLog.Log($"Could not load selected layout, Error: {e}", LayoutManagerLogSettings.LOAD, LogType.Error);
            }
        }

        /// <summary>
        /// Keeps unlocked bubbles when captureShared is set and, when captureLocked is set, locked
        /// bubbles this client owns and created. The filter runs over all bubbles before
        /// ManualSerialize is called on each one, and each bubble is then copied into a
        /// DataToEncode.
        /// </summary>
        private DataToEncode[] GetDataToEncode()
        {
            return SelectionBubble.Registry.GetBubbles()
                .Where(bubble => captureShared && !bubble.IsLocked ||
                                 captureLocked && bubble.IsLocked && bubble.HasOwnership() && bubble.IsOriginalCreator())
                .ToArray()
                .Select(bubble =>
                {
                    bubble.ManualSerialize();
                    return new DataToEncode(bubble);
                })
                .ToArray();
        }

        /// <summary>
        /// Copy of one bubble for encoding; DataTypes and Data are parallel arrays taken from the
        /// bubble's layout data, with one type name per object array.
        /// </summary>
        private class DataToEncode
        {
            public string CombinedID;
            public string CustomName;
            public bool IsLocked;
            public Vector3 Position;
            public Quaternion Rotation;
            public float Scale;
            public string[] DataTypes;
            public object[][] Data;
            public int ViewID;

            public DataToEncode() {}

            public DataToEncode(
                SelectionBubble bubble
            )
            {
                CombinedID = bubble.Info.CombinedID;
                CustomName = bubble.overriddenPrettyName;
                IsLocked = bubble.IsLocked;
                Position = bubble.transform.position;
                Rotation = bubble.transform.rotation;
                // Only the x component is kept, so scale is treated as uniform, and decoding
                // rebuilds it as (s, s, s); the attached spawnable's scale is used when there is
                // one.
                Scale = bubble.Spawnable ? bubble.Spawnable.transform.localScale.x : bubble.transform.localScale.x;
                // Kept so that wire endpoints can be turned into indices of the encoded array.
                ViewID = bubble.photonView.ViewID;
                var kvps = SelectionBubble.Registry[bubble].GetLayoutData().ToArray();
                // Keys become strings through ToString, and decoding turns them back into types
                // with Type.GetType, so each string must be one that method can resolve.
                DataTypes = kvps.Select(kvp => kvp.Key.ToString()).ToArray();
                Data = kvps.Select(kvp => kvp.Value).ToArray();
            }
        }

        /// <summary>
        /// Encodes VXRL file contents into bytes for storage
        /// </summary>
        /// <param name="dataToEncode">All spawnable data to encode</param>
        /// <param name="isVXRtoVXRL">Output VXR to VXRL, if false then will assume VXRL to VXRL scene layout</param>
        /// <returns>Raw bytes ready for storage and/or decoding</returns>
        private byte[] EncodeSpawnableDataToBytes(DataToEncode[] dataToEncode, Vector3 playerPosition, bool isVXRtoVXRL, byte[] customGuid = null)
        {
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    MyLog.Log("Serializing scene bubbles to bytes", LayoutManagerLogSettings.SERIALIZATION);
                    MyLog.Log($"Found {dataToEncode.Length} bubbles to serialize", LayoutManagerLogSettings.SERIALIZATION);

                    // The header boolean is the negation of isVXRtoVXRL; the save paths pass
                    // false, so true is written.
                    var convertedToVXRL = !isVXRtoVXRL;
                    // Falls back to the text NULL when there is no download state or no current
                    // module.
                    var packName = VXRLDownloadState.Instance?.CurrentModule?.ModuleID ?? "NULL";
                    
                    //Write Header
                    var guidBytes = customGuid ?? Guid.NewGuid().ToByteArray();
                    // Header order must match DecodeFromBytesToScene: GUID, version, flag, pack
                    // name, three position floats, device fingerprint, Nexus user ID. Strings pass
                    // through ApplyXor and are length-prefixed by BinaryWriter.
                    writer.Write(guidBytes);
                    writer.Write(ProtocolVersion);

                    writer.Write(convertedToVXRL);
                    writer.Write(packName.ApplyXor());
                    writer.Write(playerPosition.x);
                    writer.Write(playerPosition.y);
                    writer.Write(playerPosition.z);
                    writer.Write(VXRLDeviceManager.DeviceFingerprint.ApplyXor());
                    writer.Write(VXRAccount.NexusUserId.ApplyXor());

                    //Wiring
                    var viewId2IndexMap = new LoopDictionary<int, int>();
                    for (var i = 0; i < dataToEncode.Length; i++)
                    {
                        var viewId = dataToEncode[i].ViewID;
                        viewId2IndexMap[viewId] = i; //Viewid = key, index = value
                    }

                    //Write spawnables
                    writer.Write(dataToEncode.Length);
                    foreach (var data in dataToEncode)
                    {
                        writer.Write(data.CombinedID.ApplyXor());
                        writer.Write(data.CustomName.ApplyXor());
                        // Writes the negation of IsLocked; decoding reads this boolean into its
                        // isLocked variable.
                        writer.Write(!data.IsLocked);

                        // Position, rotation as x, y, z, w, and scale are written in the order the
                        // decoder reads them.
                        writer.Write(data.Position.x);
                        writer.Write(data.Position.y);
                        writer.Write(data.Position.z);

                        writer.Write(data.Rotation.x);
                        writer.Write(data.Rotation.y);
                        writer.Write(data.Rotation.z);
                        writer.Write(data.Rotation.w);

                        writer.Write(data.Scale);

                        MyLog.Log($"Found {data.DataTypes.Length} types for spawnable {data.CombinedID} init data", LayoutManagerLogSettings.SERIALIZATION);

                        var typeStrings = new string[data.DataTypes.Length];
                        for (var i = 0; i < data.DataTypes.Length; i++)
                        {
                            typeStrings[i] = data.DataTypes[i].ApplyXor();
                        }

                        // Each block of variable size is written as an int length followed by the
                        // Photon-serialized bytes, so the reader can check the length and read
                        // exactly that many bytes.
                        var typesSerialized = PhotonSerialization.PhotonSerialize(typeStrings);
                        writer.Write(typesSerialized.Length);
                        writer.Write(typesSerialized);

                        // One block per data array, in the same order as the type names; the
                        // decoder relies on this order to pair each type with its array.
                        foreach (var array in data.Data)
                        {
                            var dataSerialized = PhotonSerialization.PhotonSerialize(array);
                            writer.Write(dataSerialized.Length);
                            writer.Write(dataSerialized);
                            MyLog.Log($"Serialized array of length {array.Length} for spawnable {data.CombinedID}", LayoutManagerLogSettings.SERIALIZATION);
                        }

                        MyLog.Log($"Serialized bubble {data.CombinedID} (pView{data.ViewID})", LayoutManagerLogSettings.SERIALIZATION);
                    }

                    MyLog.Log("Finished serializing scene bubbles", LayoutManagerLogSettings.SERIALIZATION);
                    
                    //Write wires
                    var serializedWires = WireIntMap.Serialize(WiringManager.Connections.Remap((int viewId, out int remappedId) =>
                    {
                        if (!viewId2IndexMap.ContainsKey(viewId))
                        {
                            remappedId = 0;
                            return false;
                        }
                        remappedId = viewId2IndexMap[viewId];
                        return true;
                    }));
                    writer.Write(serializedWires.Length);
                    writer.Write(serializedWires);

                    // ToArray copies the buffer, so the result stays valid after the using blocks
                    // dispose the stream.
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Instantiates scene from encoded bytes generated from EncodeSpawnableDataToBytes()
        /// </summary>
        private void DecodeFromBytesToScene(byte[] bytes)
        {
            using(MemoryStream ms = new MemoryStream(bytes))
            {
                using (var reader = new BinaryReader(ms))
                {
                    MyLog.Log("Deserializing bytes to new spawnables", LayoutManagerLogSettings.DESERIALIZATION);

                    // The GUID is skipped. The loaders have already upgraded older versions, so a
                    // mismatch here logs an error and spawns nothing.
                    reader.ReadBytes(16);
                    var version = reader.ReadByte();
                    
                    if (version != ProtocolVersion)
                    {
                        MyLog.Log(
                            $"Failed to deserialize spawnables, version mismatch (expected version {ProtocolVersion}, got {version})",
                            LayoutManagerLogSettings.DESERIALIZATION, LogType.Error
                        );
                        return;
                    }
                    
                    // Header fields are read in the order EncodeSpawnableDataToBytes writes them.
                    var isVXRtoVXRL = reader.ReadBoolean();
                    var sourcePackName = reader.ReadString().ApplyXor();
                    var sourcePlayerPosition = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    // The camera's current position, used together with the stored player position
                    // for relative placement.
                    var teleportPosition = _mainCamera.transform.position;

                    // The device and Nexus user strings are passed to CreateSpawnable as a pair
                    // for each spawnable.
                    var sourceDevice = reader.ReadString().ApplyXor(); 

                    var sourceNexusUser = reader.ReadString().ApplyXor();

                    // ReadLength throws if the count is negative or larger than the bytes left,
                    // and LoadLayout catches the exception.
                    var spawnablesToLoad = ReadLength(reader);
                    // Indexed like the encoded records, so wire indices can be mapped back to the
                    // new bubbles.
                    var bubbles = new SelectionBubble[spawnablesToLoad];
                    
                    for (var i = 0; i < spawnablesToLoad; i++)
                    {
                        var combinedId = reader.ReadString().ApplyXor();
                        var customName = reader.ReadString().ApplyXor();
                        var isLocked = reader.ReadBoolean();
                        
                        MyLog.Log("Deserializing spawnable " + combinedId, LayoutManagerLogSettings.DESERIALIZATION);
                        //Get spawn position and rotation and load
                        var position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

                        if (willLoadRelative)
                        {
                            // Example: stored player (0, 0, 0), object (2, 0, 1) and camera now at
                            // (10, 0, 5) give (12, 0, 6); rotation is not adjusted.
                            position += teleportPosition - sourcePlayerPosition;
                        }
                        
                        var rotation = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                        var scale = reader.ReadSingle();
                        var scale3 = new Vector3(scale, scale, scale);

                        // If deserializing the type names fails, the error is logged and
                        // initDataTypes stays null, so no data blocks are read for this spawnable.
                        var initDataTypesSize = ReadLength(reader);
                        string[] initDataTypes;
                        try
                        {
                            initDataTypes = PhotonSerialization.PhotonDeserialize(reader.ReadBytes(initDataTypesSize)) as string[];
                        }
                        catch (Exception e)
                        {
                            initDataTypes = null;
                            Debug.Log($"Failed to Deserialize init data types for {combinedId}: {e}");
                        }

                        MyLog.Log($"Found {initDataTypes?.Length ?? 0} types for spawnable {combinedId} init data\n{initDataTypes?.Aggregate("", (current, type) => current + "Type: " + (type.IsNullOrEmpty() ? "NULL" : type.ApplyXor()) + "\n")}", LayoutManagerLogSettings.DESERIALIZATION);

                        var deserializedDataTypes = new Type[initDataTypes?.Length ?? 0];
                        if (initDataTypes is not null)
                        {
                            for (var j = 0; j < deserializedDataTypes.Length; j++)
                            {
                                var dataTypeString = initDataTypes[j].ApplyXor();
                                var dataType = Type.GetType(dataTypeString);
                                // An unresolved type is logged and left null in the array, but its
                                // data block is still read, which keeps the stream aligned for the
                                // next record.
                                if (dataType == null)
                                {
                                    MyLog.Log($"Failed to find valid type {dataTypeString} for spawnable {combinedId}", LayoutManagerLogSettings.DESERIALIZATION, LogType.Error);
                                }
                                deserializedDataTypes[j] = dataType;
                            }
                        }
                        
                        // Reads one length-prefixed block per type and pairs each type with its
                        // object array. The reads happen inside the lazy Select chain, so ToArray
                        // here forces them before the next record is read.
                        var initDataList = deserializedDataTypes
                            .Select(type => new {type, arrayLength = ReadLength(reader)})
                            .Select(a => new { a, array = PhotonSerialization.PhotonDeserialize(reader.ReadBytes(a.arrayLength)) as object[] })
                            .Select(a => (a.a.type, a.array))
                            .ToArray();
                        MyLog.Log($"Deserialized spawnable {combinedId}", LayoutManagerLogSettings.DESERIALIZATION);

                        MyLog.Log("Creating new spawnable with id " + combinedId, LayoutManagerLogSettings.LOAD);

                        // Trace: with the header flag false, spawnedLocked is true; with the flag
                        // true, it equals the stored boolean. The spawner then receives its
                        // negation as overrideSpawnLocked.
                        var spawnedLocked = false;
                        spawnedLocked = !isVXRtoVXRL || isLocked; //if converted from vxr loading, always spawn locked. If isVXRtoVXRL, use serialized lock state

                        var spawnParams = new CreatorRoomObjectSpawner.SpawnParams
                        {
                            overridePosition = position,
                            overrideRotation = rotation,
                            overrideScale = scale3,
                            overrideSpawnLocked = !spawnedLocked,
                            overridePrettyName = customName,
                            spawnedViaLayout = true
                        };

                        // The result is stored even if it is null; later steps test each bubble
                        // before they use it.
                        var spawned = CreatorRoomObjectSpawner.Instance.CreateSpawnable(combinedId, (sourceDevice, sourceNexusUser), spawnParams, initDataList);
                        bubbles[i] = spawned;
                        MyLog.Log("Setting " + combinedId + " transform data", LayoutManagerLogSettings.LOAD);
                    }

                    var wiresToLoad = ReadLength(reader);
                    // Wire endpoints in the file are record indices, and they are mapped back to
                    // the view IDs of the bubbles just spawned.
                    WireIntMap map = (WireIntMap)WireIntMap.Deserialize(reader.ReadBytes(wiresToLoad));
                    //User mapped
                    var userMap = map.Remap((int index, out int viewId) =>
                    {
                        // An index outside the array, or one that points to a spawnable that was
                        // not created, reports false.
                        if (index < 0 || index >= bubbles.Length || !bubbles[index])
                        {
                            viewId = 0;
                            return false;
                        }
                        viewId =  bubbles[index].photonView.ViewID; //index to viewId
                        return true;
                    });
                    
                    // Only bubbles that exist contribute view IDs.
                    int[] viewIds = bubbles.Where(b => b).Select(b => b.photonView.ViewID).ToArray();

                    //Network message to all others
                    WiringManager.MergeMapLocal(userMap);
                    WiringManager.RegisterLayoutInitWireSessionAndNotifyOthers(userMap, viewIds);
                    WiringManager.MergeNewMap(userMap); //zip with original

                    MyLog.Log("Finished deserializing spawnables", LayoutManagerLogSettings.DESERIALIZATION);
                }
            }
        }

        /// <summary>
        /// Reads an int32 length and checks it against the bytes left in the stream; for example, a
        /// length of 200 with 150 bytes remaining throws InvalidDataException instead of causing a
        /// short read.
        /// </summary>
        private static int ReadLength(BinaryReader reader)
        {
            var length = reader.ReadInt32();
            var remaining = reader.BaseStream.Length - reader.BaseStream.Position;
            if (length < 0 || length > remaining)
            {
                throw new InvalidDataException($"Invalid length {length} in layout data");
            }
            return length;
        }
    }
}
