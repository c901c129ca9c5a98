/*
 * Defines the serializable data model for modules, for collections holding spawnables, and for
 * spawnables. Most fields are wrapped in Flaggable, and label code reads a value only after
 * checking its flag. Nested string-enum structs list the allowed strings for comma-separated
 * fields, and GetJsonSettings supplies the converters and resolver used to read and write these
 * shapes as JSON. Each info class has a Validate method that returns readable failure messages
 * instead of throwing. Modules and collections also derive display labels for visibility, module
 * type and inclusion by checking their flagged fields in a fixed priority order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class SELSABEXParsedInfo
{
    #region Interface

    /// <summary>
    /// Wraps an array of parsed modules in a ScriptableObject so it can exist as a Unity object;
    /// SpawnableDataContainer does the same for collections.
    /// </summary>
    [Serializable]
    public class ModuleDataContainer : ScriptableObject
    {
        public SELSABEXParsedModuleInfo[] modules;
    }

    [Serializable]
    public class SpawnableDataContainer : ScriptableObject
    {
        public SELSABEXParsedCollectionInfo[] collections;
    }

    /// <summary>
    /// The Json settings used to serialize this data.
    /// </summary>
    public static JsonSerializerSettings GetJsonSettings()
    {
        // Builds a new settings object on each call, so a caller can change its copy without
        // affecting others; Formatting.None writes the JSON without indentation.
        JsonSerializerSettings settings = new()
        {
            Converters =
            {
                new FlaggableJsonConverter(),
                new CommaSeparatedArrayJsonConverter(),
                new StringEnumJsonConverter(),
                new IGuidReferenceJsonConverter()
            },
            ContractResolver = new FlaggableContractResolver(),
            Formatting = Formatting.None
        };

        return settings;
    }

    #endregion Interface

    #region Enums

    /// <summary>
    /// Each nested struct acts as a type tag for StringEnum, and its static GetOptions returns the
    /// strings allowed for that tag.
    /// </summary>
    public readonly struct ProductID : IStringEnum
    {
        public static string[] GetOptions() => _options;

        /// <summary>
        /// Built from a plain string, as here; the visibility labels compare productIDs entries
        /// against VXRSub.
        /// </summary>
        public static readonly StringEnum<SELSABEXParsedInfo.ProductID> VXRSub = "vxrsub";

        private static readonly string[] _options = new[]
        {
            "vxrsub",
            "cysavo.health",
            "cysavo.tech",
            "cysavo.trades",
            "cysavo.lifesci",
            "cysavo.hvac",
            "addon.velretor",
            "addon.diss",
            "addon.logistics-island",
            "addon.financial-literacy",
            "addon.ancient-jerusalem",
            "vxrglobaltraveler",
            "renvazo",
            "peldalin",
            "cbio.fsci",
        };
    }

    public readonly struct SubjectID : IStringEnum
    {
        /// <summary>
        /// Uses the official subject list whenever it has any ids, and otherwise the single
        /// fallback "other", so the returned list is not empty.
        /// </summary>
        public static string[] GetOptions()
        {
            // If official subject list isn't available, fallback
            return BrabeMex.Startup.OfficialSubjectListHolder.AllItemIds.Length == 0
                ? _fallbackOptions
                : BrabeMex.Startup.OfficialSubjectListHolder.AllItemIds;
        }

        private static readonly string[] _fallbackOptions = new[]
        {
            "other"
        };
    }

    public readonly struct OtherSubject : IStringEnum
    {
        public static string[] GetOptions() => _options;

        public static readonly StringEnum<SELSABEXParsedInfo.OtherSubject> All = "all";
        public static readonly StringEnum<SELSABEXParsedInfo.OtherSubject> GlobalTraveler = "gt";

        private static readonly string[] _options = new[]
        {
            "all",
            "gt",
        };
    }

    public readonly struct ModuleTab : IStringEnum
    {
        public static string[] GetOptions() => _options;

        private static readonly string[] _options = new[]
        {
            "sim",
            "sim-private",
            "cspace",
            "twin",
            "rebrand",
            "dev",
        };
    }

    public readonly struct SpawnableInclusionTag : IStringEnum
    {
        public static string[] GetOptions() => _options;

        /// <summary>
        /// Matches the "default" string that GetInclusionLabel tests for.
        /// </summary>
        public static readonly StringEnum<SELSABEXParsedInfo.SpawnableInclusionTag> Default = "default";

        private static readonly string[] _options = new[]
        {
            "default",
            "tutorial",
            "swappers",
            "none",
        };
    }

    public readonly struct ModuleAdditionalData : IStringEnum
    {
        public static string[] GetOptions() => _options;

        /// <summary>
        /// Entries starting with "!" are negations that GetModuleTypeLabel uses to overrule
        /// "creatorspace" or "simulation".
        /// </summary>
        private static readonly string[] _options = new[]
        {
            "devBundleOnly",
            "singlePlayerOnly",
            "vrOnly",
            "graphic",
            "mixedReality",
            "quizAssignments",
            "museum",
            "noCreatorMenu",
            "noMediaTablet",
            "simulation",
            "creatorspace",
            "!creatorspace",
            "!simulation",
            "2dVideo",
            "360Video",
            "ai",
            "assessment",
            "digitalTwin",
            "rebrand",
            "renvaZoStem",
            "betaCategory",
            "betaWarning",
            "uncategorized",
            "deprecated",
        };
    }

    public readonly struct CollectionAdditionalData : IStringEnum
    {
        public static string[] GetOptions() => _options;

        private static readonly string[] _options = new[]
        {
            "subcategoriesAreLast",
            "deprecated",
        };
    }

    public readonly struct SpawnableAdditionalData : IStringEnum
    {
        public static string[] GetOptions() => _options;

        private static readonly string[] _options = new[]
        {
            "freeOverride",
            "autoFace",
            "identityRot",
            "highFidelity",
            "floorSwapper",
            "skybox",
            "useAiBubble",
            "deprecated",
        };
    }

    #endregion Enums
}

[Serializable]
public class SELSABEXParsedModuleInfo
{
    #region Sub-Containers

    [Serializable]
    public class SELSABEXModuleFields
    {
        /// <summary>
        /// Each entry pairs a flag with a value; the methods below ignore a field whose flag is
        /// unset, whatever its value.
        /// </summary>
        public Flaggable<CommaSeparatedArray<StringEnum<SELSABEXParsedInfo.ProductID>>> productIDs;
        public Flaggable<CommaSeparatedArray<StringEnum<SELSABEXParsedInfo.SubjectID>>> subjectIDs;
        public Flaggable<CommaSeparatedArray<StringEnum<SELSABEXParsedInfo.OtherSubject>>> otherSubjects;
        public Flaggable<string> subfolder;
        public Flaggable<bool> creatorSpace;
        public Flaggable<CommaSeparatedArray<StringEnum<SELSABEXParsedInfo.SpawnableInclusionTag>>> spawnableInclusionTags;
        public Flaggable<CommaSeparatedArray<StringEnum<SELSABEXParsedInfo.ModuleAdditionalData>>> additionalData;
        [TextExpandable]
        public Flaggable<string> description;
        public Flaggable<string> searchTags;
        public Flaggable<bool> hide;
        public Flaggable<CommaSeparatedArray<string>> unhideOrganization;
        public Flaggable<CommaSeparatedArray<StringEnum<SELSABEXParsedInfo.ProductID>>> unhideProduct;
        public Flaggable<CommaSeparatedArray<string>> unlockOrganization;
        public Flaggable<bool> forceNotFree;
        public Flaggable<string> releaseVersion;
        public Flaggable<float> joinDelay;
        public Flaggable<int> maxFullBody;
        public Flaggable<int> maxPlayers;
        public Flaggable<CommaSeparatedArray<string>> linkedModules;
        public Flaggable<string[]> mediaUrls;
        public Flaggable<StringEnum<SELSABEXParsedInfo.ModuleTab>> tab;

        #region Non-Serialized

        /// <summary>
        /// NonSerialized keeps these offline values out of Unity's serialization of the fields
        /// block.
        /// </summary>
        [NonSerialized]
        public Flaggable<string> offlineHash;

        [NonSerialized]
        public Flaggable<Texture2D> offlineThumbnail;

        #endregion Non-Serialized
    }

    [Serializable]
    public class SELSABEXModuleBundleSettings
    {
        public Flaggable<SceneAssetReference[]> additionalScenes;
        public Flaggable<bool> bundleWithFog;
    }

    #endregion Sub-Containers

    #region Serializable data points

    /// <summary>
    /// A unique identifier for this simulation.
    /// </summary>
    public string moduleID;

    /// <summary>
    /// The user-facing name for this simulation.
    /// </summary>
    public string moduleName;

    /// <summary>
    /// A reference to the Scene asset this Module loads
    /// </summary>
    public SceneAssetReference scene;

    /// <summary>
    /// A null fields block is tolerated: GetTab and both label methods then return an empty string.
    /// </summary>
    public SELSABEXModuleFields fields;
    public SELSABEXModuleBundleSettings bundleSettings;

    #endregion Serializable data points

    #region Public Functions

    /// <summary>
    /// Performs a sanity check to ensure Module is properly configured for export.
    /// </summary>
    /// <returns>A list of validation failures, empty if the Module is valid</returns>
    public List<string> Validate()
    {
        // Collects every problem instead of stopping at the first. IDOrBlank puts the quoted id
        // into each message, or "(blank ID)" when the id is null, empty or whitespace.
        List<string> failures = new();

        bool hasID = !string.IsNullOrWhiteSpace(moduleID);
        string IDOrBlank = hasID ? "'" + moduleID + "'" : "(blank ID)";

        if (!hasID)
        {
            failures.Add("Module ID is blank");
        }

        if (string.IsNullOrWhiteSpace(moduleName))
        {
            failures.Add($"Module {IDOrBlank}: moduleName is blank");
        }

        // Modules on the "dev" tab, in any letter case, may leave out a scene; any other module
        // fails when scene.GUID is null or empty. An unset tab flag counts as no tab, so such a
        // module needs a scene.
        if (!GetTab().Equals("dev", StringComparison.OrdinalIgnoreCase) && string.IsNullOrEmpty(scene.GUID))
        {
            failures.Add($"Module {IDOrBlank}: scene is null/empty");
        }

        return failures;
    }

    public string GetTab()
    {
        // If fields for some reason doesn't exist, just assume the default tab.
        if (fields == null)
        {
            return string.Empty;
        }

        // An unset flag is treated like a missing value and gives the same empty string.
        if (!fields.tab.flag)
        {
            return string.Empty;
        }

        // The null-coalescing covers a flagged tab that holds no string.
        return fields.tab.value.Value ?? string.Empty;
    }

    /// <summary>
    /// Checks run in priority order and the first match wins: N/A tags, dev-bundle-only, the hidden
    /// variants, free, subscription, add-on, and otherwise an empty string.
    /// </summary>
    public string GetVisibilityLabel()
    {
        if (fields == null)
        {
            return string.Empty;
        }

        // Show no label if the module is N/A
        if (fields.additionalData.flag
            && fields.additionalData.value.Any(
                t =>
                    t.Value == "betaCategory"
                    || t.Value == "uncategorized"
                    || t.Value == "deprecated"
            )
        )
        {
            return "N/A";
        }

        // Check if we are only in the dev bundle
        if (fields.additionalData.flag && fields.additionalData.value.Any(t => t.Value == "devBundleOnly"))
        {
            return "DevBundle Only";
        }

        // Check if we are in the internal releases menu
        if (fields.hide.flag && fields.hide.value)
        {
            // Private to VALVIVEL Corporate (Internal) if hidden and the unhide organization is set to "VALVIVELEmployees"
            if (fields.unhideOrganization.flag && fields.unhideOrganization.value.Length > 0)
            {
                // Only a single entry of exactly "VALVIVELEmployees" counts as internal; listing
                // that value with any other organization gives "Private to Organization".
                if (fields.unhideOrganization.value.Length == 1 && fields.unhideOrganization.value[0] == "VALVIVELEmployees")
                {
                    return "Private to VALVIVEL only";
                }

                // Private to Organization if hidden and the unhide organization is set to anything besides "VALVIVELEmployees"
                return "Private to Organization";
            }

            // Private Add-On if just hidden and there is an unhide add-on
            if (fields.unhideProduct.flag && fields.unhideProduct.value.Length > 0)
            {
                return "Private Add-On";
            }

            // Hidden with no unhide organization or unhide product listed.
            return "Hidden";
        }

        // Check if we are free or an add-on
        if (!fields.productIDs.flag || fields.productIDs.value.Length == 0)
        {
            // Public Free needs all three: no flagged product ids, forceNotFree unset or false,
            // and no flagged unlock organizations. If any one fails, control falls through to the
            // product checks.
            if (!fields.forceNotFree.flag || !fields.forceNotFree.value)
            {
                if (!fields.unlockOrganization.flag || fields.unlockOrganization.value.Length == 0)
                {
                    return "Public Free";
                }
            }
        }

        // Example: productIDs flagged as ["cysavo.tech"] gives "Public Add-On", and adding
        // "vxrsub" gives "Public Subscription". A module with no product ids but forceNotFree set
        // reaches this point and returns an empty string.
        if (fields.productIDs.flag)
        {
            if (fields.productIDs.value.Any(id => id == SELSABEXParsedInfo.ProductID.VXRSub))
            {
                return "Public Subscription";
            }

            if (fields.productIDs.value.Length > 0)
            {
                return "Public Add-On";
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Uses the same N/A tags as the visibility label, then tests digitalTwin and then rebrand, and
    /// only after those splits creator space from simulation.
    /// </summary>
    public string GetModuleTypeLabel()
    {
        if (fields == null)
        {
            return string.Empty;
        }

        // Show no label if the module is N/A
        if (fields.additionalData.flag
            && fields.additionalData.value.Any(
                t =>
                    t.Value == "deprecated"
                    || t.Value == "uncategorized"
                    || t.Value == "betaCategory"
            )
        )
        {
            return "N/A";
        }

        if (fields.additionalData.flag && fields.additionalData.value.Any(
            t =>
                t.Value == "digitalTwin"))
        {
            return "Digital Twin";
        }

        if (fields.additionalData.flag && fields.additionalData.value.Any(
            t =>
                t.Value == "rebrand"))
        {
            return "Rebrand";
        }

        bool flagCreatorspace = fields.creatorSpace.flag && fields.creatorSpace.value;
        bool hasCreatorspace = fields.additionalData.flag && fields.additionalData.value.Any(
            t =>
                t.Value == "creatorspace");
        bool hasNotCreatorspace = fields.additionalData.flag && fields.additionalData.value.Any(
            t =>
                t.Value == "!creatorspace");
        bool hasSimulation = fields.additionalData.flag && fields.additionalData.value.Any(
            t =>
                t.Value == "simulation");
        bool hasNotSimulation = fields.additionalData.flag && fields.additionalData.value.Any(
            t =>
                t.Value == "!simulation");

        // Creator Space wins when the creatorSpace field or the "creatorspace" tag is set and
        // "!creatorspace" is absent. Otherwise the result is Simulation when creatorSpace is not
        // set true or "simulation" is tagged, unless "!simulation" is tagged; anything else is
        // Other. Example: creatorSpace true plus "!creatorspace" gives Other, and adding
        // "simulation" then gives Simulation. With no flags set at all, the result is Simulation.
        return (flagCreatorspace || hasCreatorspace) && !hasNotCreatorspace
            ? "Creator Space"
            : (!flagCreatorspace || hasSimulation) && !hasNotSimulation ? "Simulation" : "Other";
    }

    #endregion Public Functions
}

[Serializable]
public class SELSABEXParsedCollectionInfo
{
    #region Sub-Containers

    [Serializable]
    public class SELSABEXCollectionFields
    {
        public Flaggable<CommaSeparatedArray<StringEnum<SELSABEXParsedInfo.ProductID>>> productIDs;
        public Flaggable<CommaSeparatedArray<StringEnum<SELSABEXParsedInfo.SubjectID>>> subjectIDs;
        public Flaggable<CommaSeparatedArray<StringEnum<SELSABEXParsedInfo.SpawnableInclusionTag>>> inclusionTags;
        public Flaggable<CommaSeparatedArray<StringEnum<SELSABEXParsedInfo.CollectionAdditionalData>>> additionalData;
        public Flaggable<bool> hide;
        public Flaggable<CommaSeparatedArray<string>> unhideOrganization;
        public Flaggable<CommaSeparatedArray<StringEnum<SELSABEXParsedInfo.ProductID>>> unhideProduct;
        public Flaggable<CommaSeparatedArray<string>> unlockOrganization;
        public Flaggable<bool> forceNotFree;
        public Flaggable<string> releaseVersion;
    }

    #endregion Sub-Containers

    #region Serializable data points

    /// <summary>
    /// The Unique string identifier for this category.
    /// </summary>
    public string collectionID;

    /// <summary>
    /// A user-facing string name for this category.
    /// </summary>
    public string collectionName;

    public SELSABEXCollectionFields fields;

    public SELSABEXParsedSpawnableInfo[] spawnables;

    #endregion Serializable data points

    #region Non-Serializable data points

    /// <summary>
    /// Runtime-only marker that stays out of serialization and defaults to false.
    /// </summary>
    [NonSerialized]
    public bool devCollection = false;

    #endregion Non-Serializable data points

    #region Public Functions

    /// <summary>
    /// Unlike the module version, hide and forceNotFree are not consulted; any collection without
    /// flagged product ids is Public Free.
    /// </summary>
    public string GetVisibilityLabel()
    {
        if (fields == null)
        {
            return string.Empty;
        }

        if (!fields.productIDs.flag || fields.productIDs.value.Length == 0)
        {
            return "Public Free";
        }

        if (fields.productIDs.flag)
        {
            // A spawnable tagged "freeOverride" adds the "(with Free)" suffix; spawnables whose
            // fields are null count as not tagged.
            if (fields.productIDs.value.Any(id => id == SELSABEXParsedInfo.ProductID.VXRSub))
            {
                // Check if there is a free override
                if (spawnables.Any(
                        spawnable => spawnable.fields != null
                                     && spawnable.fields.additionalData.flag
                                     && spawnable.fields.additionalData.value.Any(
                                         t =>
                                             t.Value
                                             == "freeOverride")))
                {
                    return "Public Subscription (with Free)";
                }

                return "Public Subscription";
            }

            if (fields.productIDs.value.Length > 0)
            {
                // Check if there is a free override
                if (spawnables.Any(
                        spawnable => spawnable.fields != null
                                     && spawnable.fields.additionalData.flag
                                     && spawnable.fields.additionalData.value.Any(
                                         t =>
                                             t.Value
                                             == "freeOverride")))
                {
                    return "Public Add-On (with Free)";
                }

                return "Public Add-On";
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Example: ["default","tutorial"] gives "Default &amp; Custom Inclusion Tags", ["tutorial"]
    /// gives "Custom Inclusion Tags", and an unflagged or empty list gives "No Inclusion". Only
    /// "default" is compared, so "none" counts as a custom tag.
    /// </summary>
    public string GetInclusionLabel()
    {
        if (fields == null || !fields.inclusionTags.flag)
        {
            return "No Inclusion";
        }

        CommaSeparatedArray<StringEnum<SELSABEXParsedInfo.SpawnableInclusionTag>> value = fields.inclusionTags.value;

        if (value.Length == 0)
        {
            return "No Inclusion";
        }

        bool hasDefault = value.Any(t => t.Value == "default");
        bool hasNotDefault = value.Any(t => t.Value != "default");

        if (hasDefault && hasNotDefault)
        {
            return "Default & Custom Inclusion Tags";
        }

        if (hasDefault)
        {
            return "Default";
        }

        if (hasNotDefault)
        {
            return "Custom Inclusion Tags";
        }

        return "No Inclusion";
    }

    /// <summary>
    /// Performs a sanity check to ensure Collection is properly configured for export.
    /// </summary>
    /// <returns>A list of validation failures, empty if the Collection is valid</returns>
    public List<string> Validate()
    {
        // Checks only the id and name; the contained spawnables have their own Validate.
        List<string> failures = new();

        bool hasID = !string.IsNullOrWhiteSpace(collectionID);
        string IDOrBlank = hasID ? "'" + collectionID + "'" : "(blank ID)";

        if (!hasID)
        {
            failures.Add("Collection ID is blank");
        }

        if (string.IsNullOrWhiteSpace(collectionName))
        {
            failures.Add($"Collection {IDOrBlank}: collectionName is blank");
        }

        return failures;
    }

    #endregion Public Functions
}

[Serializable]
public class SELSABEXParsedSpawnableInfo
{
    #region Sub-Containers

    [Serializable]
    public class SELSABEXSpawnableFields
    {
        public Flaggable<CommaSeparatedArray<StringEnum<SELSABEXParsedInfo.SubjectID>>> subjectsOverride;
        public Flaggable<CommaSeparatedArray<StringEnum<SELSABEXParsedInfo.SpawnableAdditionalData>>> additionalData;
        public Flaggable<bool> hide;
        public Flaggable<string> searchTags;
        public Flaggable<CommaSeparatedArray<string>> aliases;
        public Flaggable<string> releaseVersion;

        #region Non-Serialized

        [NonSerialized]
        public Flaggable<string> offlineHash;

        [NonSerialized]
        public Flaggable<Texture2D> offlineThumbnail;

        [NonSerialized]
        public Flaggable<string> offlineCollectionID;

        #endregion Non-Serialized
    }

    #endregion Sub-Containers

    #region Serializable data points

    /// <summary>
    /// The unique string identifier for this spawnable
    /// </summary>
    public string spawnableID;

    /// <summary>
    /// A user-facing string name for this spawnable
    /// </summary>
    public string spawnableName;

    /// <summary>
    /// A reference to the Prefab asset this Spawnable points to
    /// </summary>
    public GameObjectAssetReference prefab;

    /// <summary>
    /// These sit outside fields, so they stay available even when fields is null.
    /// </summary>
    public Flaggable<string> subcategory;
    public Flaggable<string> subcategoryID;
    public SELSABEXSpawnableFields fields;

    #endregion Serializable data points

    #region Public Functions

    /// <summary>
    /// Performs a sanity check to ensure Spawnable is properly configured for export.
    /// </summary>
    /// <returns>A list of validation failures, empty if the Spawnable is valid</returns>
    public List<string> Validate(bool includeGUID)
    {
        List<string> failures = new();

        bool hasID = !string.IsNullOrWhiteSpace(spawnableID);
        string IDOrBlank = hasID ? "'" + spawnableID + "'" : "(blank ID)";

        if (!hasID)
        {
            failures.Add("Spawnable ID is blank");
        }

        if (string.IsNullOrWhiteSpace(spawnableName))
        {
            failures.Add($"Spawnable {IDOrBlank}: spawnableName is blank");
        }

        // includeGUID lets callers skip the prefab check; when it is true, a null or empty
        // prefab.GUID is a failure.
        if (includeGUID && string.IsNullOrEmpty(prefab.GUID))
        {
            failures.Add($"Spawnable {IDOrBlank}: prefab is null/empty");
        }

        return failures;
    }

    #endregion Public Functions
}
