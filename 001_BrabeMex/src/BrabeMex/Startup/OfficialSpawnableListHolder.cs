/*
 * Builds the registry of spawnable objects, collections and aliases, and exposes it through a
 * scene singleton. The data comes from a remote JSON file, plus a dev JSON file when dev
 * collections are included, or from an offline generator. RetrieveSpawnables first turns the
 * hardcoded table into an internal collection. It then converts the remote or offline collections
 * into temporary dictionaries, skipping entries whose ID is empty, whose release version check is
 * negative, whose Init fails or that carry "deprecated". After one frame it merges the internal
 * entries in, swaps the three live dictionaries and fires OnSpawnablesLoaded. The static accessors
 * read through Instance, so Awake must have run before they are used.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NaughtyAttributes;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using VXRLParsedInfo = SELSABEXParsedInfo;
using VXRLParsedCollectionInfo = SELSABEXParsedCollectionInfo;

namespace BrabeMex.Startup
{
    /// <summary>
    /// Manages the retrieval and organization of spawnable objects and collections
    /// from remote sources and provides centralized access to them.
    /// </summary>
    /// <remarks>
    /// The <c>OfficialSpawnableListHolder</c> class is responsible for fetching
    /// spawnable data, creating and maintaining collections of spawnables, and
    /// providing query utilities for working with the retrieved data. It ensures that
    /// the data is parsed, validated, and available globally.
    /// </remarks>
    public class OfficialSpawnableListHolder : MonoBehaviour
    {
        // Singleton
        public static OfficialSpawnableListHolder Instance;
        /// <summary>
        /// Keyed by CollectionID. RetrieveSpawnables replaces this reference rather than filling
        /// it, so readers see either the old set or the complete new one.
        /// </summary>
        private Dictionary<string, VXRLSpawnableCollectionInfo> collections = new();
        /// <summary>
        /// Keyed by CombinedID, the key every lookup and duplicate check in RetrieveSpawnables
        /// uses.
        /// </summary>
        private Dictionary<string, VXRLSpawnableInfo> spawnables = new();
        /// <summary>
        /// Maps an alias to a spawnable CombinedID. When two spawnables claim the same alias, the
        /// first one parsed keeps it.
        /// </summary>
        private Dictionary<string, string> aliases = new();

        // Define all spawnables that exist internally.
        readonly Dictionary<string, InternalHardcodedSpawnable>
            internalSpawnables = new()
            {
                { "internal_unknown_spawnable", new InternalHardcodedSpawnable("Unknown Object") },

                {
                    "internal_drawing",
                    new InternalHardcodedSpawnable("3D Drawing",
                        new HashSet<string>
                        {
                            "bypassPermissions",
                            "identityRot"
                        })
                },

                { "internal_files_audio", new InternalHardcodedSpawnable("Audio File") },

                {
                    "internal_files_image",
                    new InternalHardcodedSpawnable("Image File",
                        new HashSet<string>
                        {
                            "autoFace"
                        })
                },

                {
                    "internal_files_gif",
                    new InternalHardcodedSpawnable("Image File",
                        new HashSet<string>
                        {
                            "autoFace"
                        })
                },

                { "internal_files_model", new InternalHardcodedSpawnable("Model File") },

                {
                    "internal_files_pdf",
                    new InternalHardcodedSpawnable("PDF File",
                        new HashSet<string>
                        {
                            "autoFace"
                        })
                },

                {
                    "internal_files_video",
                    new InternalHardcodedSpawnable("Video File",
                        new HashSet<string>
                        {
                            "autoFace"
                        })
                },

                {
                    "internal_files_quiz",
                    new InternalHardcodedSpawnable("Quiz File",
                        new HashSet<string>
                        {
                            "autoFace"
                        })
                }
            };

        /// <summary>
        /// A display name plus a set of flag strings for one built-in spawnable. Each one is
        /// passed, together with its dictionary key, to InitInternalSpawnable.
        /// </summary>
        public readonly struct InternalHardcodedSpawnable
        {
            public string SpawnableName { get; }
            public HashSet<string> AdditionalDataSet { get; }

            public InternalHardcodedSpawnable(string spawnableName, HashSet<string> additionalDataSet = null)
            {
                SpawnableName = spawnableName;
                // A null set becomes an empty one, so callers can query the flags without null
                // checks.
                AdditionalDataSet = additionalDataSet ?? new HashSet<string>();
            }
        }

        /// <summary>
        /// Keyed by string and exposed through the static LoadedAssetBundles accessor. This class
        /// itself only creates the dictionary.
        /// </summary>
        private readonly Dictionary<string, AssetBundle> loadedAssetBundles = new();

        private readonly HashSet<string> downloadingAssetBundles = new();

        /// <summary>
        /// True if any one of three checks holds. Each Instance test short-circuits, so a missing
        /// download or join state counts as false rather than throwing. Example: a release build
        /// with no dev module, but a join state of "InDevRoom", still returns true.
        /// </summary>
        public static bool IncludeDevCollections
        {
            // Include dev collections if we're on a Dev Build, if this is a dev bundle, or if we're on the internal dev room
            get => VXRLDevBuild.IsDevBuild ||
                   (VXRLDownloadState.Instance && VXRLDownloadState.Instance.CurrentModule != null &&
                    VXRLDownloadState.Instance.CurrentModule.IsDevBundle) ||
                   (VXRLJoinState.Instance && (VXRLJoinState.CurrentState == "PreInDevRoom" ||
                                               VXRLJoinState.CurrentState == "InDevRoom"));
        }

        /// <summary>
        /// Awake is called when the script instance is being loaded, and ensures that a singleton instance
        /// of the OfficialSpawnableListHolder class is initialized. If an existing instance is already present,
        /// the new instance is destroyed to maintain a single instance across the application.
        /// </summary>
        private void Awake()
        {
            // Unity's bool conversion treats a destroyed object as false, so a holder whose
            // previous Instance was destroyed takes over the slot.
            if (!Instance)
            {
                Instance = this;
            }
            else
            {
                // Destroys the whole GameObject, not just this component.
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Gets the dictionary containing retrieved spawnable objects.
        /// </summary>
        public static Dictionary<string, VXRLSpawnableInfo> Spawnables => Instance.spawnables;

        /// <summary>
        /// Gets the dictionary containing retrieved collections of spawnables.
        /// </summary>
        public static Dictionary<string, VXRLSpawnableCollectionInfo> Collections => Instance.collections;

        /// <summary>
        /// Gets the dictionary containing aliases mapped to spawnable IDs.
        /// </summary>
        public static Dictionary<string, string> Aliases => Instance.aliases;

        /// <summary>
        /// Like the accessors above, this dereferences Instance. Calling it before any Awake has
        /// run throws NullReferenceException.
        /// </summary>
        public static Dictionary<string, AssetBundle> LoadedAssetBundles => Instance.loadedAssetBundles;

        public static HashSet<string> DownloadingAssetBundles => Instance.downloadingAssetBundles;

        /// <summary>
        /// Retrieves spawnables from a JSON source and organizes them into collections and individual spawnable objects.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task RetrieveSpawnables()
        {
            // Retrieve the VXRLParsedInfo from the spawnable JSON (which should contain all the Spawnables, stored as Collections)
            List<VXRLParsedCollectionInfo> parsedCollections = new();

            // Built before any network access so that the empty-response fallback below can
            // install it on its own.
            var internalCollection = new VXRLSpawnableCollectionInfo();
            var internalSpawnableList = new Dictionary<string, VXRLSpawnableInfo>();

            internalCollection.InitInternalCollection();

            foreach (var kvp in internalSpawnables)
            {
                VXRLSpawnableInfo spawnable = new();
                spawnable.InitInternalSpawnable(kvp.Key, kvp.Value, internalCollection);

                // Keyed by the CombinedID that InitInternalSpawnable produces, not by the raw
                // table key. The merge step later compares against these keys.
                internalSpawnableList[spawnable.CombinedID] = spawnable;
            }

            // First lets try to connect to internet, else read offline file
            if (VXRLOfflineLabsSettings.ShouldConnectToInternet)
            {
                (string jsonData,
                    UnityWebRequest.Result _) = await VXRLMenuAssetRetriever.LoadStringFromFile(NorveVikLinks.BrabeMexBlob +
                    "/BrabeMexSpawnableData.json");

                // A cancellation returns here and leaves the previously installed dictionaries and
                // aliases untouched, with no callback.
                if (VXRLReload.ShouldCancelAsap)
                    return;

                // With an empty response, only the internal collection and spawnables are
                // installed and the aliases are cleared. This path returns before
                // OnSpawnablesLoaded is triggered.
                if (string.IsNullOrEmpty(jsonData))
                {
                    VXRLDebugLogger.Logger?.NexusLog("BrabeMexSpawnableData.json returned empty",
                        VXRLDebugLogger.LogType.RELOAD, UnityEngine.LogType.Error);

                    collections = new Dictionary<string, VXRLSpawnableCollectionInfo>
                    {
                        { internalCollection.CollectionID, internalCollection }
                    };
                    spawnables = internalSpawnableList;
                    aliases = new Dictionary<string, string>();

                    return;
                }

                // Nothing here catches deserialization errors, so malformed JSON faults the
                // returned task and nothing is installed.
                parsedCollections = JsonConvert.DeserializeObject<List<VXRLParsedCollectionInfo>>(jsonData,
                    VXRLParsedInfo.GetJsonSettings());

                // The dev file is requested only after the main file returned data. Offline mode
                // never loads it.
                if (IncludeDevCollections)
                {
                    (string devJsonData,
                        UnityWebRequest.Result _) = await VXRLMenuAssetRetriever.LoadStringFromFile(NorveVikLinks
                        .BrabeMexBlob +
                        "/BrabeMexSpawnableDataDev.json");

                    if (VXRLReload.ShouldCancelAsap)
                        return;

                    // If the dev file comes back empty, this is only logged; the main collections
                    // are still processed.
                    if (string.IsNullOrEmpty(devJsonData))
                    {
                        VXRLDebugLogger.Logger?.NexusLog("BrabeMexSpawnableDataDev.json returned empty",
                            VXRLDebugLogger.LogType.RELOAD, UnityEngine.LogType.Error);
                    }
                    else
                    {
                        List<VXRLParsedCollectionInfo> devParsedCollections = JsonConvert
                            .DeserializeObject<List<VXRLParsedCollectionInfo>>(devJsonData,
                                VXRLParsedInfo.GetJsonSettings());

                        // Set all dev collections to be treated as dev
                        foreach (VXRLParsedCollectionInfo collection in devParsedCollections)
                        {
                            // Marked on the parsed data, so dev status comes from which file an
                            // entry was read from.
                            collection.devCollection = true;
                        }

                        // Appended after the official collections, so official entries are
                        // processed first and win every first-come duplicate check below.
                        parsedCollections.AddRange(devParsedCollections);
                    }
                }
            }
            else
            {
                // No internet, try to get cached spawnable
                parsedCollections = VXRLOfflineLabsSettings.GenerateSpawnablesOffline();
            }

            // This count covers every parsed collection, including ones skipped by the filters
            // that follow.
            VXRLDebugLogger.Logger?.NexusLog(
                $"Parsed {parsedCollections.Count} spawnable collections", VXRLDebugLogger.LogType.RELOAD,
                UnityEngine.LogType.Log);

            // Results are built in local dictionaries and assigned to the fields only once
            // everything is done.
            Dictionary<string, VXRLSpawnableCollectionInfo> temporaryCollections = new();
            Dictionary<string, VXRLSpawnableInfo> temporarySpawnables = new();
            Dictionary<string, string> temporaryAliases = new();
            foreach (var collection in parsedCollections)
            {
                if (string.IsNullOrEmpty(collection.collectionID))
                {
                    continue;
                }

                // A release version is enforced only when its flag is set. A negative VersionCheck
                // result drops the whole collection, spawnables included.
                if (collection.fields.releaseVersion.flag &&
                    VXRLReload.VersionCheck(collection.fields.releaseVersion.value) < 0)
                {
                    continue;
                }

                var parsedCollection = new VXRLSpawnableCollectionInfo();
                if (!parsedCollection.Init(collection))
                {
                    Debug.LogError($"Failed to create Collection: {parsedCollection.CollectionID}");
                    continue;
                }

                // Checked after Init because the flag is read from the initialised object. The
                // continue also skips every spawnable in a deprecated collection.
                if (parsedCollection.AdditionalData("deprecated"))
                {
                    continue;
                }

                // This uses Add rather than TryAdd, so CollectionIDs must be unique across the
                // main and dev files. A repeat throws ArgumentException and ends the retrieval.
                temporaryCollections.Add(parsedCollection.CollectionID, parsedCollection);

                // Collects distinct subcategory IDs, and only from spawnables that survive every
                // check below.
                HashSet<string> subcategoryIDs = new();
                foreach (var spawnable in collection.spawnables)
                {
                    if (string.IsNullOrEmpty(spawnable.spawnableID))
                    {
                        continue;
                    }

                    if (spawnable.fields.releaseVersion.flag &&
                        VXRLReload.VersionCheck(spawnable.fields.releaseVersion.value) < 0)
                    {
                        continue;
                    }

                    var parsedSpawnable = new VXRLSpawnableInfo();
                    // Receives the owning collection, linking each spawnable to the collection it
                    // was listed under.
                    if (!parsedSpawnable.Init(spawnable, parsedCollection))
                    {
                        Debug.LogError($"Failed to create Spawnable: {parsedSpawnable.CombinedID}");
                        continue;
                    }

                    if (parsedSpawnable.AdditionalData("deprecated"))
                    {
                        continue;
                    }

                    // The first occurrence of a CombinedID wins. A later duplicate is logged and
                    // skipped before its subcategory or aliases are recorded.
                    if (!temporarySpawnables.TryAdd(parsedSpawnable.CombinedID, parsedSpawnable))
                    {
                        Debug.LogError($"Duplicate spawnable ID detected: {parsedSpawnable.CombinedID}");
                        continue;
                    }

                    if (spawnable.subcategoryID.flag && !string.IsNullOrEmpty(spawnable.subcategoryID.value))
                    {
                        subcategoryIDs.Add(spawnable.subcategoryID.value);
                    }

                    // A spawnable with no aliases, or with the flag unset, moves straight on to
                    // the next one.
                    if (!spawnable.fields.aliases.flag || spawnable.fields.aliases.value.Length <= 0)
                    {
                        continue;
                    }

                    foreach (var alias in spawnable.fields.aliases.value)
                    {
                        // Example: spawnables A and B both list "cube". A registers it, B logs an
                        // error, and "cube" keeps pointing to A.
                        if (!temporaryAliases.ContainsKey(alias))
                        {
                            temporaryAliases.Add(alias, parsedSpawnable.CombinedID);
                        }
                        else
                        {
                            Debug.LogError($"Duplicate alias detected: {alias}");
                        }
                    }
                }

                // When no subcategories were found, SubcategoryIDs keeps whatever value Init left
                // it with.
                if (subcategoryIDs.Count > 0)
                {
                    parsedCollection.SubcategoryIDs = subcategoryIDs;
                }
            }

            // Just to delay just one frame, and if we have a new connection, to hopefully get them hooked up first before our internal ones
            await Awaitable.NextFrameAsync();

            // A second cancellation point, because the frame wait gives a reload a chance to
            // start.
            if (VXRLReload.ShouldCancelAsap)
                return;

            // The indexer overwrites any remote collection that shares the internal CollectionID.
            temporaryCollections[internalCollection.CollectionID] = internalCollection;

            foreach (var kvp in internalSpawnableList)
            {
                // A remote spawnable with the same CombinedID as an internal one is kept, and the
                // internal one is dropped with a warning.
                if (!temporarySpawnables.ContainsKey(kvp.Key))
                {
                    temporarySpawnables[kvp.Key] = kvp.Value;
                }
                else
                {
                    Debug.LogWarning($"Duplicate key detected: {kvp.Key}. Consider merging or resolving conflicts.");
                }
            }

            // Once done retrieving and parsing complete, we finally are filled out
            collections = temporaryCollections;
            // The three fields are swapped in consecutive statements. Code already holding a
            // reference to an old dictionary keeps seeing the old data.
            spawnables = temporarySpawnables;
            // Only this full success path reaches the OnSpawnablesLoaded trigger below; the
            // empty-data and cancellation returns skip it.
            aliases = temporaryAliases;

            // Should be retrieved, immediately trigger
            VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnSpawnablesLoaded,
                vxrlListener => vxrlListener.OnSpawnablesLoaded());
        }

        /// <summary>
        /// NaughtyAttributes shows this method as a button in the inspector, for logging the
        /// current state by hand.
        /// </summary>
        [Button]
        private void ListSpawnables()
        {
            // Builds one log message listing the collection keys, a blank line, then the spawnable
            // keys.
            string debug = "";
            foreach (var kvp in collections)
            {
                // Each key gets its markers appended, for example "mycollection (dev) (hidden)"
                // for a hidden dev collection.
                debug += $"{kvp.Key}{(kvp.Value.IsDevCollection ? " (dev)" : "")}{(kvp.Value.IsHidden ? " (hidden)" : "")}\n";
            }

            debug += "\n";
            foreach (var kvp in spawnables)
            {
                debug += $"{kvp.Key}{(kvp.Value.IsFromDevCollection ? " (dev)" : "")}{(kvp.Value.IsHidden ? " (hidden)" : "")}\n";
            }

            Debug.Log(debug);
        }
    }
}
