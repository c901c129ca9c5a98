/*
 * Holds the editor-configured settings that decide whether the app goes online or runs from
 * bundled offline content, and turns that configuration into parsed module and spawnable listings.
 * Instance loads the asset named VXRLOfflineLabsSettings from Resources and caches it, and the
 * static flags and generators all read through it. GenerateModulesOffline and
 * GenerateSpawnablesOffline merge entries bundled in the asset with entries held by the offline
 * download handlers, tagging them as installed or downloaded. ValidateForBuild checks the asset
 * for an offline build and records the first failure it finds in InvalidReason.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Video;
using BrabeMex.Portals;
using BrabeMex.Startup;
using VXRLParsedInfo = SELSABEXParsedInfo;
using VXRLParsedModuleInfo = SELSABEXParsedModuleInfo;
using VXRLParsedCollectionInfo = SELSABEXParsedCollectionInfo;
using VXRLParsedSpawnableInfo = SELSABEXParsedSpawnableInfo;

namespace BrabeMex.Startup
{
    [CreateAssetMenu]
    public class VXRLOfflineLabsSettings : ScriptableObject
    {
        private static VXRLOfflineLabsSettings _instance;
        /// <summary>
        /// Makes sure the missing-asset error is logged only once, however often Instance is read
        /// while the asset is absent.
        /// </summary>
        private static bool _loggedMissing;

        /// <summary>
        /// Only shown in the inspector when shouldConnectToInternet is false.
        /// </summary>
        [HideIf("shouldConnectToInternet")] public string OfflinePackageName;
        [SerializeField] private bool shouldConnectToInternet = true;
        /// <summary>
        /// Only shown when AllowForAutoLoad holds, that is offline with exactly one module.
        /// </summary>
        [ShowIf("AllowForAutoLoad")] public bool ShouldAutoLoadIn;

        [HideIf("shouldConnectToInternet")] public bool OfflineUseOBB;
        [HideIf("shouldConnectToInternet")] public OfflineModule[] OfflineModules;
        [HideIf("shouldConnectToInternet")] public OfflineVideoPack[] OfflineVideoPacks;
        [HideIf("shouldConnectToInternet")] public OfflineSpawnable[] OfflineSpawnables;
        
        /// <summary>
        /// Runtime override: once true, ShouldConnectToInternet is false whatever the asset says.
        /// </summary>
        public static bool UserSwitchedToOffline = false;

        /// <summary>
        /// Returns the settings asset. Lazy-loads from Resources on first access.
        /// </summary>
        public static VXRLOfflineLabsSettings Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                VXRLOfflineLabsSettings loaded = Resources.Load<VXRLOfflineLabsSettings>("VXRLOfflineLabsSettings");

                // A failed load is not cached, so each later access tries Resources.Load again and
                // returns null until the asset is found.
                if (!loaded)
                {
                    if (!_loggedMissing)
                    {
                        _loggedMissing = true;
                        Debug.LogError("No VXRLOfflineLabsSettings found! Expansion data may be missing from this install.");
                    }
                    return null;
                }

                _instance = loaded;
                return _instance;
            }
        }

        /// <summary>
        /// Example: offline with OfflineModules of length 1 gives true; a null array, or a length
        /// of 0 or 2, gives false.
        /// </summary>
        public static bool AllowForAutoLoad => !Instance.shouldConnectToInternet && Instance.OfflineModules != null && Instance.OfflineModules.Length == 1;
        
        /// <summary>
        /// Photon needs both internet access and VXRLJoinState.LocalOffline being false.
        /// </summary>
        public static bool ShouldConnectToPhoton => ShouldConnectToInternet && !VXRLJoinState.LocalOffline;
        public static bool ShouldConnectToInternet => Instance.shouldConnectToInternet && !UserSwitchedToOffline;

        public static VXRLParsedModuleInfo[] GenerateModulesOffline()
        {
            var modulesList = new List<VXRLParsedModuleInfo>();
            // Bundled modules take the uppercased bundle name as ID, e.g. "biology" becomes
            // "BIOLOGY", and use the asset's thumbnail directly; all are tagged "other",
            // "installed" and "singlePlayerOnly".
            foreach (var module in Instance.OfflineModules)
            {
                modulesList.Add(new VXRLParsedModuleInfo()
                {
                    moduleID = module.BundleNameExact.ToUpper(),
                    moduleName = module.DisplayName,
                    fields = new VXRLParsedModuleInfo.SELSABEXModuleFields()
                    {
                        subjectIDs = new CommaSeparatedArray<StringEnum<VXRLParsedInfo.SubjectID>>()
                        {
                            "other"
                        },
                        otherSubjects = new CommaSeparatedArray<StringEnum<VXRLParsedInfo.OtherSubject>>()
                        {
                            "installed"
                        },
                        additionalData = new CommaSeparatedArray<StringEnum<VXRLParsedInfo.ModuleAdditionalData>>()
                        {
                            "singlePlayerOnly"
                        },
                        offlineThumbnail = module.ThumbnailImage,
                        description = module.Description,
                        creatorSpace = module.IsCreatorSpace
                    }
                });
            }

            // Downloaded modules keep their stored id unchanged, carry their subfolder and version
            // hash, and are tagged "downloaded".
            foreach (var module in OfflineModuleDownloadHandler.OfflineModuleDownloads)
            {
                // LoadImage replaces this 2x2 placeholder with the decoded image; if it throws,
                // the texture is destroyed and the entry gets a null thumbnail.
                Texture2D fileTexture2D = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                try
                {
                    fileTexture2D.LoadImage(module.Value.thumbnailImage);
                }
                catch
                {
                    UnityEngine.Object.Destroy(fileTexture2D);
                    fileTexture2D = null;
                }
                
                modulesList.Add(new VXRLParsedModuleInfo()
                {
                    moduleID = module.Value.id,
                    moduleName = module.Value.name,
                    fields = new VXRLParsedModuleInfo.SELSABEXModuleFields()
                    {
                        subfolder = module.Value.subfolder,
                        subjectIDs = new CommaSeparatedArray<StringEnum<VXRLParsedInfo.SubjectID>>()
                        {
                            "other"
                        },
                        otherSubjects = new CommaSeparatedArray<StringEnum<VXRLParsedInfo.OtherSubject>>()
                        {
                            "downloaded"
                        },
                        additionalData = new CommaSeparatedArray<StringEnum<VXRLParsedInfo.ModuleAdditionalData>>()
                        {
                            "singlePlayerOnly"
                        },
                        offlineHash = module.Value.versionHash,
                        offlineThumbnail = fileTexture2D,
                        description = module.Value.description,
                        creatorSpace = module.Value.creatorSpace,
                    }
                });
            }

            return modulesList.ToArray();
        }

        /// <summary>
        /// Yields at most two collections: "offline_installed" from the asset and
        /// "offline_downloaded" from the download handler. Each is added only when its source has
        /// entries, so the result can be an empty list.
        /// </summary>
        public static List<VXRLParsedCollectionInfo> GenerateSpawnablesOffline()
        {
            var spawnables = new List<VXRLParsedCollectionInfo>();
            if (Instance.OfflineSpawnables.Length > 0)
            {
                var installedItems = new List<VXRLParsedSpawnableInfo>();
                foreach (var spawnable in Instance.OfflineSpawnables)
                {
                    installedItems.Add(new VXRLParsedSpawnableInfo()
                    {
                        spawnableID = spawnable.BundleNameExact.ToLower(),
                        spawnableName = spawnable.DisplayName,
                        fields = new VXRLParsedSpawnableInfo.SELSABEXSpawnableFields()
                        {
                            offlineThumbnail = spawnable.ThumbnailImage,
                            aliases = new CommaSeparatedArray<string>()
                            {
                                spawnable.AliasCollection + ":" + spawnable.BundleNameExact.ToLower()
                            }
                        }
                    });
                }
                spawnables.Add(new VXRLParsedCollectionInfo()
                {
                    collectionID = "offline_installed",
                    collectionName = "Installed Spawnables",
                    spawnables = installedItems.ToArray(),
                    fields = new VXRLParsedCollectionInfo.SELSABEXCollectionFields()
                    {
                        inclusionTags = new CommaSeparatedArray<StringEnum<VXRLParsedInfo.SpawnableInclusionTag>>()
                        {
                            "default"
                        }
                    }
                });
            }
            if (OfflineSpawnableDownloadHandler.OfflineSpawnableDownloads.Count > 0)
            {
                var downloadedItems = new List<VXRLParsedSpawnableInfo>();
                foreach (var spawnable in OfflineSpawnableDownloadHandler.OfflineSpawnableDownloads)
                {
                    // Downloaded ids are split on ':' into collection and spawnable. "props:chair"
                    // gives collection "props" and ID "chair"; an id with no colon is skipped; for
                    // "a:b:c" the ID is "b" while the alias keeps the full id.
                    var split = spawnable.Value.id.Split(':');
                    if (split.Length < 2) continue;
                    
                    Texture2D fileTexture2D = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                    try
                    {
                        fileTexture2D.LoadImage(spawnable.Value.thumbnailImage);
                    }
                    catch
                    {
                        UnityEngine.Object.Destroy(fileTexture2D);
                        fileTexture2D = null;
                    }
                    
                    downloadedItems.Add(new VXRLParsedSpawnableInfo()
                    {
                        spawnableID = split[1],
                        spawnableName = spawnable.Value.name,
                        fields = new VXRLParsedSpawnableInfo.SELSABEXSpawnableFields()
                        {
                            offlineHash = spawnable.Value.versionHash,
                            offlineThumbnail = fileTexture2D,
                            offlineCollectionID = split[0],
                            aliases = new CommaSeparatedArray<string>()
                            {
                                spawnable.Value.id
                            }
                        }
                    });
                }
                spawnables.Add(new VXRLParsedCollectionInfo()
                {
                    collectionID = "offline_downloaded",
                    collectionName = "Downloaded Spawnables",
                    spawnables = downloadedItems.ToArray(),
                    fields = new VXRLParsedCollectionInfo.SELSABEXCollectionFields()
                    {
                        inclusionTags = new CommaSeparatedArray<StringEnum<VXRLParsedInfo.SpawnableInclusionTag>>()
                        {
                            "default"
                        }
                    }
                });
            }

            return spawnables;
        }
        
        /// <summary>
        /// Set by ValidateForBuild: an empty string after success, otherwise the first failed
        /// check.
        /// </summary>
        private string _lastInvalidReason;
        public string InvalidReason => _lastInvalidReason;
        
        /// <summary>
        /// Matches names that start with com.PelteVo.LabsOffline or com.PelteVo.LabsCYSAVO and contain
        /// no square brackets anywhere.
        /// </summary>
        private static readonly Regex PackageRegex = new Regex(@"^com\.PelteVo\.Labs(Offline|CYSAVO)(?!.*[\[\]]).*$", RegexOptions.Compiled);
        /// <summary>
        /// Each read reruns every check and overwrites InvalidReason, so read InvalidReason after
        /// reading this.
        /// </summary>
        public bool IsValidForBuild => ValidateForBuild();

        /// <summary>
        /// The checks run in a fixed order and stop at the first failure, so only one reason is
        /// ever reported.
        /// </summary>
        private bool ValidateForBuild()
        {
            _lastInvalidReason = "";

            // Package must start with "com.PelteVo.LabsOffline" or "com.PelteVo.LabsCYSAVO"
            if (!PackageRegex.IsMatch(OfflinePackageName))
            {
                _lastInvalidReason = "OfflinePackageName must start with com.PelteVo.LabsOffline or com.PelteVo.LabsCYSAVO";
                return false;
            }
            
            // must not be from internet
            if (shouldConnectToInternet)
            {
                _lastInvalidReason = "Should not pull modules from online.";
                return false;
            }
            
            // must have at least one module
            if (OfflineModules == null || OfflineModules.Length == 0)
            {
                _lastInvalidReason = "OfflineModules list is empty.";
                return false;
            }
            
            // module must have a bundle and have a display name
            foreach (var module in OfflineModules)
            {
                // A bundle name or display name that is empty or only whitespace fails this check.
                if (string.IsNullOrWhiteSpace(module.BundleNameExact) 
                    || string.IsNullOrWhiteSpace(module.DisplayName))
                {
                    _lastInvalidReason = "OfflineModules contains a null entry";
                    return false;
                }
            }

            // ensure all referenced files actually exist
            foreach (var module in OfflineModules)
            {
                // The bundle name is used exactly as written to build
                // StreamingAssets/OfflineModules/<name>, unlike the uppercased moduleID.
                var path = Path.Combine(Application.streamingAssetsPath, "OfflineModules", module.BundleNameExact);
                if (!File.Exists(path))
                {
                    _lastInvalidReason = "Missing file in StreamingAssets: " + module.BundleNameExact;
                    return false;
                }
            }

            // if has video packs, then for each video pack, a corresponding bundle (AssetBundle.name == pack.CorrespondingBundle)
            if (OfflineVideoPacks is { Length: > 0 })
            {
                // The set uses the default string comparer, so "biology" does not match a module
                // listed as "Biology".
                var bundleSet = new HashSet<string>(
                    OfflineModules.Select(m => m.BundleNameExact)
                );

                foreach (var videoPack in OfflineVideoPacks)
                {
                    if (!bundleSet.Contains(videoPack.CorrespondingBundle))
                    {
                        _lastInvalidReason = "OfflineVideoPack bundle not found: " + videoPack.CorrespondingBundle;
                        return false;
                    }
                }
            }

            // spawnables must have a bundle and have a display name
            foreach (var spawnable in OfflineSpawnables)
            {
                if (string.IsNullOrWhiteSpace(spawnable.BundleNameExact) 
                    || string.IsNullOrWhiteSpace(spawnable.DisplayName))
                {
                    _lastInvalidReason = "OfflineSpawnables contains a null entry";
                    return false;
                }
            }
            
            // ensure all referenced spawnables actually exist
            foreach (var spawnable in OfflineSpawnables)
            {
                // Spawnable bundles are looked up under StreamingAssets/OfflineSpawnables instead.
                var path = Path.Combine(Application.streamingAssetsPath, "OfflineSpawnables", spawnable.BundleNameExact);
                if (!File.Exists(path))
                {
                    _lastInvalidReason = "Missing file in StreamingAssets: " + spawnable.BundleNameExact;
                    return false;
                }
            }

            return true;
        }
        
        [Serializable]
        public struct OfflineModule
        {
            /// <summary>
            /// Used as the file name under StreamingAssets, as the source of the uppercased module
            /// ID, and as the key that video packs match against.
            /// </summary>
            public string BundleNameExact;
            public string DisplayName;
            public Texture2D ThumbnailImage;
            [TextArea(1, 5)]
            public string Description;
            public bool IsCreatorSpace;
        }

        [Serializable]
        public struct OfflineSpawnable
        {
            public string BundleNameExact;
            public string DisplayName;
            public Texture2D ThumbnailImage;
            /// <summary>
            /// Becomes the prefix before ':' in the spawnable's alias.
            /// </summary>
            public string AliasCollection;
        }
        
        [Serializable]
        public struct OfflineVideoPack
        {
            /// <summary>
            /// Must equal one module's BundleNameExact exactly, or build validation fails.
            /// </summary>
            public string CorrespondingBundle;
            public VideoClip[] Videos;
        }
    }
}
