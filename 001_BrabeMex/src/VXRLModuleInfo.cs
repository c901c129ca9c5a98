/*
 * Describes one downloadable module: Init fills it from parsed module data, the signed-in account,
 * purchases and settings, and the properties then derive display name, description, image,
 * translation keys, bundle paths and unlock state from that data. Behaviour flags come from
 * AdditionalDataSet strings looked up through AdditionalData. A leading "DEV" on ModuleID marks a
 * dev-locked module and is stripped wherever the ID feeds a path, key or image lookup. Unlocked is
 * worked out once on first read and cached in _unlockStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BrabeMex.Network;
using BrabeMex.Startup;
using VXRLParsedInfo = SELSABEXParsedInfo;
using VXRLParsedModuleInfo = SELSABEXParsedModuleInfo;
using VXRLRuntimeSettings = SELSABEXRuntimeSettings;

public class VXRLModuleInfo
{
    string _moduleName;
    public string ModuleID { get; private set; }
    /// <summary>
    /// Rebrand wins over digital twin; with OrgPrettyName "Org", name "X" reads "X (Org)" for a
    /// rebrand and "Org - X" for a digital twin. Without an org name, fixed fallbacks are used.
    /// </summary>
    public string ModuleName
    {
        get
        {
            if (AdditionalData("rebrand"))
            {
                if (string.IsNullOrEmpty(OrgPrettyName))
                {
                    return _moduleName + " (Rebrand)";
                }
                return _moduleName + " (" + OrgPrettyName + ")";
            }
            if (AdditionalData("digitalTwin"))
            {
                //Invert the title to better represent the name of the real-world product, which is inverted from the module name
                if (string.IsNullOrEmpty(OrgPrettyName))
                {
                    return "Digital Twin - " + _moduleName;
                }
                return OrgPrettyName + " - " + _moduleName;
            }

            return _moduleName;
        }
    }

    public string OrgPrettyName { get; private set; }
    public string NexusSubfolder { get; private set; }
    public List<(string, string)> SubjectCategories { get; private set; }
    public List<(string, string)> DetailedSubjects { get; private set; }

    public DateTime NexusVersionDateTime { get; set; }
    public Hash128 NexusVersionHash { get; set; }

    /// <summary>
    /// Evaluated on first read only: the result is stored in _unlockStatus and never recomputed by
    /// this instance, so later changes to BundleExists, purchases or settings do not alter it. A
    /// module whose bundle is not known to exist at that first read stays locked.
    /// </summary>
    public bool Unlocked
    {
        get
        {
            if (_unlockStatus == UnlockStatus.NotChecked)
            {
                if (BundleExists)
                {
                    // Filled only as a side effect inside the purchase condition, which
                    // short-circuits before assigning when there is no account or no purchases.
                    string[] purchasedIDs = Array.Empty<string>();
                    if (IsFree)
                    {
                        _unlockStatus = UnlockStatus.UnlockedViaFree;
                    }
                    else if (StartingSceneLoader.DeepLink != null && StartingSceneLoader.DeepLink.SkipPayRequirement &&
                             StartingSceneLoader.DeepLink.IsValid &&
                             (ReferenceEquals(StartingSceneLoader.DeepLink.ModuleInfo, this) || StartingSceneLoader.DeepLink.ModuleInfo.LinkedModules.Contains(ModuleID)))
                    {
                        // The deep link must skip payment, be valid, and point at this very
                        // instance or at a module whose LinkedModules includes this ModuleID.
                        _unlockStatus = UnlockStatus.UnlockedViaDeepLink;
                    }
                    else if (VXRAccount.Instance != null && VXRAccount.Instance.purchases.Count > 0 && (purchasedIDs = VXRAccount.Instance.purchases.Where(t => t.productID != null).Select(t => t.productID).ToArray()).Length != 0 && ProductIDs.Length != 0 && ProductIDs.Any(mID => purchasedIDs.Any(pID => pID.StartsWith(mID.Value))))
                    {
                        // Product IDs match by prefix: a purchase ID "abc_year" unlocks a module
                        // listing "abc".
                        _unlockStatus = UnlockStatus.UnlockedViaPurchase;
                    }
                    else if ((IsDevBundle && VXRSettingsManager.Instance.DevBundles) || VXRSettingsManager.Instance.UnlockAll)
                    {
                        // Dev bundles open with the DevBundles setting; UnlockAll opens any
                        // module.
                        _unlockStatus = UnlockStatus.UnlockedViaDevCheats;
                    }
                    else
                    {
                        _unlockStatus = UnlockStatus.Locked;
                    }
                }
                else
                {
                    _unlockStatus = UnlockStatus.Locked;
                }
            }

            return _unlockStatus is not UnlockStatus.Locked and not UnlockStatus.NotChecked;
        }
    }

    public bool IsFree => IsUsuallyFree || IsSpeciallyFree;
    public bool IsUsuallyFree { get; private set; }
    public bool IsSpeciallyFree { get; private set; }
    public bool IsHidden { get; private set; }
    public bool IsDevBundle { get; private set; }
    public bool IsPrivateDev { get; private set; }
    public bool IsSinglePlayerOnly { get; private set; }
    public bool IsCreatorSpaceInternally { get; private set; }
    /// <summary>
    /// "creatorspace" in the additional data forces this on and "!creatorspace" forces it off, the
    /// negation winning if both are present.
    /// </summary>
    public bool IsCreatorSpaceExternally
    {
        get => (IsCreatorSpaceInternally || AdditionalData("creatorspace")) && !AdditionalData("!creatorspace");
    }
    /// <summary>
    /// Defaults to the opposite of IsCreatorSpaceInternally; "simulation" adds it and "!simulation"
    /// removes it, the negation winning.
    /// </summary>
    public bool IsSimulationExternally
    {
        get => (!IsCreatorSpaceInternally || AdditionalData("simulation")) && !AdditionalData("!simulation");
    }
    public bool ShouldRedownload { get; private set; }
    public Flaggable<int> MaxPlayers { get; private set; }
    public Flaggable<int> MaxFullBody { get; private set; }
    public Flaggable<float> JoinDelay { get; private set; }
    public Texture2D OfflineImage { get; private set; }
    public StringEnum<VXRLParsedInfo.ProductID>[] ProductIDs { get; private set; }
    public HashSet<string> LinkedModules { get; private set; }
    public Flaggable<string[]> MediaUrls { get; private set; }
    public string TranslationKey
    {
        get
        {
            // Built once and cached; e.g. ModuleID "DEVAB-12" gives "module_ab_12". Requires
            // ModuleID to be set by Init first.
            if (string.IsNullOrEmpty(_translationKey))
            {
                _translationKey = "module_" + (!ModuleID.StartsWith("DEV") ? ModuleID : ModuleID[3..]).ToLower().Replace('-', '_');
            }

            return _translationKey;
        }
    }
    string _translationKey;
    public string DescTranslationKey => TranslationKey + "_desc";

    /// <summary>
    /// Linear, case-sensitive comparison of each entry's Value with key; a null set or empty key
    /// yields false.
    /// </summary>
    public bool AdditionalData(string key)
    {
        if (AdditionalDataSet == null || string.IsNullOrEmpty(key))
        {
            return false;
        }

        foreach (var a in AdditionalDataSet)
        {
            if (a.Value == key)
            {
                return true;
            }
        }
        return false;
    }

    public HashSet<StringEnum<VXRLParsedInfo.ModuleAdditionalData>> AdditionalDataSet { get; private set; }

    public string BundleLocation => BundleLocationInternal(ModuleID, NexusSubfolder, IsDevBundle);
    /// <summary>
    /// The download URL pairs the bundle path with NexusVersionHash, which Init sets only when an
    /// offline hash is present.
    /// </summary>
    public string DownloadBundleLocation => DownloadBundleLocationForHash(NexusVersionHash);

    public string DownloadBundleLocationForHash(Hash128 versionHash)
    {
        return NorveVikLinks.ToCdnBundleDownloadUrl(BundleLocation, versionHash);
    }

    /// <summary>
    /// Joins path parts with slashes; nexusSubfolder must already end in "/" or be empty, as Init
    /// ensures. E.g. subfolder "s/", ID "DEVX", dev true ends in "Modules-DevBundles/s/X".
    /// </summary>
    public static string BundleLocationInternal(string moduleID, string nexusSubfolder, bool devBundleFolder)
    {
        return
            NorveVikLinks.BrabeMexBlob + "/" +
            NorveVikLinks.BundlesFolder + "/" +
            VXRLDownloadState.CurrentBuild + "/" +
            "Modules" + (devBundleFolder ? "-DevBundles/" : "/") +
            nexusSubfolder +
            (!moduleID.StartsWith("DEV") ? moduleID : moduleID[3..]);
    }

    public float LastBundleExistsCheck { get; private set; }
    public bool BundleExists
    {
        get => bundleExistsInNexus;
        // Each assignment also stamps LastBundleExistsCheck with Time.time, so callers can tell
        // how old the value is.
        set
        {
            bundleExistsInNexus = value;
            LastBundleExistsCheck = Time.time;
        }
    }

    public bool ForceBundleExistFalse => !IsDevBundle && AdditionalData("devBundleOnly");
    public bool ForceBundleExistTrue => IsHidden || IsPrivateDev;
    public bool IsVisibleInMenu => !IsHidden && BundleExists;
    public bool UnlockViaOrg { get; private set; }
    public bool UnhideViaOrg { get; private set; }

    bool bundleExistsInNexus; //do not access directly, use BundleExists;
    bool _shouldHavePicture;

    public HashSet<StringEnum<VXRLParsedInfo.SpawnableInclusionTag>> SpawnableInclusionTags
    {
        // Non-creator-space modules get no tags; a creator space with no tags, or a single blank
        // one, gets "default". A new set is returned on each read.
        get
        {
            HashSet<StringEnum<VXRLParsedInfo.SpawnableInclusionTag>> empty = new();
            if (!IsCreatorSpaceInternally)
                return empty;
            if (spawnableInclusionTags.Length == 0 || (spawnableInclusionTags.Length == 1 && string.IsNullOrWhiteSpace(spawnableInclusionTags[0].Value)))
            {
                empty.Add("default");
                return empty;
            }
            return new(spawnableInclusionTags);
        }
    }

    public string Description
    {
        get
        {
            // [INTERNALTITLE] is the raw name while [TITLE] uses ModuleName, which may carry the
            // org or rebrand decoration.
            string PrettyDesc(string desc)
            {
                return desc
                    .Replace("[INTERNALTITLE]", _moduleName)
                    .Replace("[TITLE]", ModuleName)
                    .Replace("[MODULEID]", ModuleID)
                    .Replace("[USER]", Photon.Pun.PhotonNetwork.NickName)
                    .Replace("[ORGANIZATION]", OrgPrettyName);
            }

            // Lookup order: the module's own description, then remote-setting descriptions for
            // uncategorized, beta, digital twin, rebrand and creator space in that order, each
            // skipped if empty, then a fixed fallback that is also logged.
            if (!string.IsNullOrEmpty(_description))
            {
                return PrettyDesc(_description);
            }

            if (AdditionalData("uncategorized"))
            {
                string nexusDesc = NexusRemoteSettings.GetSetting<string>("vxrl.modules.descriptions.uncategorized");
                if (!string.IsNullOrEmpty(nexusDesc))
                {
                    return PrettyDesc(nexusDesc);
                }
            }

            if (AdditionalData("betaCategory"))
            {
                string nexusDesc = NexusRemoteSettings.GetSetting<string>("vxrl.modules.descriptions.beta");
                if (!string.IsNullOrEmpty(nexusDesc))
                {
                    return PrettyDesc(nexusDesc);
                }
            }

            if (AdditionalData("digitalTwin"))
            {
                string nexusDesc = NexusRemoteSettings.GetSetting<string>("vxrl.modules.descriptions.digitaltwin");
                if (!string.IsNullOrEmpty(nexusDesc))
                {
                    return PrettyDesc(nexusDesc);
                }
            }

            if (AdditionalData("rebrand"))
            {
                string nexusDesc = NexusRemoteSettings.GetSetting<string>("vxrl.modules.descriptions.rebrand");
                if (!string.IsNullOrEmpty(nexusDesc))
                {
                    return PrettyDesc(nexusDesc);
                }
            }
            
            if (IsCreatorSpaceExternally)
            {
                string nexusDesc = NexusRemoteSettings.GetSetting<string>("vxrl.modules.descriptions.creatorspace");
                if (!string.IsNullOrEmpty(nexusDesc))
                {
                    return PrettyDesc(nexusDesc);
                }
            }

            VXRLDebugLogger.Logger?.Log(
                "No description currently available for " + ModuleID,
                VXRLDebugLogger.LogType.MODULE_INFO);
            return "No description currently available for " + ModuleName;
        }
    }

    string _description = "";
    public List<string> Tags { get; set; }
    StringEnum<VXRLParsedInfo.SpawnableInclusionTag>[] spawnableInclusionTags;

    /// <summary>
    /// Prefers the offline thumbnail, then the cached texture keyed by the ID without "DEV", then
    /// an attempt to cache it now, and finally a generic placeholder.
    /// </summary>
    public Texture2D ModuleImage
    {
        get
        {
            if(OfflineImage != null) {
                return OfflineImage;
            }

            var id = !ModuleID.StartsWith("DEV") ? ModuleID : ModuleID[3..];

            if (VXRLMenuModuleImages.CachedTextures.TryGetValue(id, out Texture2D img))
            {

                return img;
            }

            if (VXRLMenuModuleImages.Instance.CacheImage(id))
                return VXRLMenuModuleImages.CachedTextures[id];
            
            return PlaceholderImages.Generic16x19;
        }
    }

    public bool ShouldHavePicture
    {
        get { return _shouldHavePicture;}
        // Clearing the flag also drops the image from the cache.
        set
        {
            _shouldHavePicture = value;

            if (!value)
                VXRLMenuModuleImages.Instance.UnCacheImage(ModuleID);
        }
    }
    
    /// <summary>
    /// Returns false when the ID or name is empty; ModuleID, name and Tags are already assigned by
    /// then, but the later properties are left unset.
    /// </summary>
    public bool Init(VXRLParsedModuleInfo parsedModule, bool devLocked)
    {
        ModuleID = (devLocked ? "DEV" : "") + parsedModule.moduleID;
        _moduleName = parsedModule.moduleName;
        // Splits on commas and spaces without removing empties, so "a, b" yields "a", "" and "b".
        Tags = parsedModule.fields.searchTags.flag ?
            parsedModule.fields.searchTags.value.Split(new[] { ',', ' ' }).ToList() :
            new List<string>();

        if (string.IsNullOrEmpty(parsedModule.moduleID) || string.IsNullOrEmpty(parsedModule.moduleName))
        {
            return false;
        }

        AdditionalDataSet = parsedModule.fields.additionalData.flag ?
            new HashSet<StringEnum<VXRLParsedInfo.ModuleAdditionalData>>(parsedModule.fields.additionalData.value) :
            new();
        // LinkedModules always includes the module's own ID in addition to any listed ones.
        LinkedModules = !parsedModule.fields.linkedModules.flag ?
            new HashSet<string> { ModuleID } :
            new HashSet<string>(parsedModule.fields.linkedModules.value.Concat(new[] { ModuleID }));

        var unlockOrgs = !parsedModule.fields.unlockOrganization.flag ? new() : parsedModule.fields.unlockOrganization.value;
        // The user's current group must be among the listed unlock organizations.
        UnlockViaOrg = VXRAccount.Instance.IsLoggedIn && unlockOrgs.Contains(VXRAccount.Instance.accountInfo.current_group.id);
        
        var unhideOrgs = !parsedModule.fields.unhideOrganization.flag ? new() : parsedModule.fields.unhideOrganization.value;
        foreach (var newOrgToCache in unhideOrgs)
        {
            // Every listed unhide organization is passed to the local dev org list, whether or not
            // it matches.
            LocalDevCheatSettings.AddToOrgList(newOrgToCache);
        }
        bool unhideViaLoggedInOrg = VXRAccount.Instance.IsLoggedIn && unhideOrgs.Contains(VXRAccount.Instance.accountInfo.current_group.id);
        // Private-dev unhiding applies only when the logged-in group did not already match and the
        // list contains the configured dev private org.
        IsPrivateDev = !unhideViaLoggedInOrg && unhideOrgs.Contains(VXRSettingsManager.Instance.DevPrivateOrg);
        UnhideViaOrg = unhideViaLoggedInOrg || IsPrivateDev;

        var unhideProducts = !parsedModule.fields.unhideProduct.flag ? new() : parsedModule.fields.unhideProduct.value;
        bool unhideViaProduct = false;

        string[] purchasedIDs = new string[0];
        if (VXRAccount.Instance != null && VXRAccount.Instance.purchases.Count > 0)
        {
            purchasedIDs = VXRAccount.Instance.purchases.Where(t => t.productID != null).Select(t => t.productID).ToArray();
        }

        if (purchasedIDs.Length != 0 && unhideProducts.Length>0)
        {
            // Same prefix rule as purchase unlocking.
            unhideViaProduct = unhideProducts.Any(mID => purchasedIDs.Any(pID => pID.StartsWith(mID.Value)));
        }

        // Hidden only when the hide field is set and true and neither an org nor a purchased
        // product unhides it.
        IsHidden = parsedModule.fields.hide.flag && parsedModule.fields.hide.value && !UnhideViaOrg && !unhideViaProduct;

        if (AdditionalData("betaCategory"))
        {
            // Beta modules ignore the hide field: they are visible only to logged-in employees or
            // demo accounts.
            IsHidden = !VXRAccount.Instance.IsLoggedIn || (!VXRAccount.Instance.IsLoggedInEmployee && !VXRAccount.Instance.IsLoggedInDemoAccount);
        }
        
        // Hidden modules get empty but mutable lists, since org and beta entries may be added to
        // them later.
        if (!IsHidden)
        {
            (SubjectCategories, DetailedSubjects) = OfficialSubjectListHolder.GetSubjectList(parsedModule.fields.subjectIDs, parsedModule.fields.otherSubjects);
        }
        else
        {
            var s = new List<(string, string)>();
            var ds = new List<(string, string)>();
            SubjectCategories = s;
            DetailedSubjects = ds;
        }

        ProductIDs = parsedModule.fields.productIDs.flag ?
            parsedModule.fields.productIDs.value.ToArray() :
            System.Array.Empty<StringEnum<VXRLParsedInfo.ProductID>>();
        // Free only when not forced non-free and there are no product IDs, and either no unlock
        // organizations or the user's group is one of them; e.g. unlock orgs ["g1"] with the user
        // in g1 makes it free.
        IsUsuallyFree =
            (!parsedModule.fields.forceNotFree.flag || !parsedModule.fields.forceNotFree.value) &&
            (ProductIDs.Length == 0 ? (unlockOrgs.Length == 0 || UnlockViaOrg) : false);
        // Beta modules, and modules flagged renvaZoStem while that runtime setting is on, are free
        // regardless of products.
        IsSpeciallyFree =
            AdditionalData("betaCategory") ||
            (VXRLRuntimeSettings.Instance.RenvaZoStem && AdditionalData("renvaZoStem"));
        
        // Applied after the subject lists were filled, so a module hidden here still keeps its
        // subjects.
        if (VXRLOfflineLabsSettings.ShouldConnectToInternet && VXRLRuntimeSettings.Instance.RenvaZoStem)
        {
            // In RenvaZo STEM online mode, every module without the "renvaZoStem" flag is hidden.
            IsHidden = IsHidden || !AdditionalData("renvaZoStem");
        }

        ShouldRedownload = AdditionalData("dontCache");
        IsSinglePlayerOnly = AdditionalData("singlePlayerOnly");

        // Trailing slash lets BundleLocationInternal append the module ID directly.
        NexusSubfolder = parsedModule.fields.subfolder.flag ? parsedModule.fields.subfolder.value + "/" : string.Empty;
        MaxPlayers = parsedModule.fields.maxPlayers;
        MaxFullBody = parsedModule.fields.maxFullBody;
        JoinDelay = parsedModule.fields.joinDelay;
        MediaUrls = parsedModule.fields.mediaUrls;

        IsCreatorSpaceInternally = parsedModule.fields.creatorSpace.flag && parsedModule.fields.creatorSpace.value;
        // Matches the "DEV" prefix added to ModuleID above.
        IsDevBundle = devLocked;
        _description = parsedModule.fields.description.flag ? parsedModule.fields.description.value : string.Empty;
        spawnableInclusionTags = parsedModule.fields.spawnableInclusionTags.flag
            ? parsedModule.fields.spawnableInclusionTags.value
            : System.Array.Empty<StringEnum<VXRLParsedInfo.SpawnableInclusionTag>>();

        if (parsedModule.fields.offlineThumbnail.flag)
        {
            OfflineImage = parsedModule.fields.offlineThumbnail.value;
        }

        if (parsedModule.fields.offlineHash.flag)
        {
            // Hash128.Parse reads the field as a hexadecimal hash string.
            NexusVersionHash = Hash128.Parse(parsedModule.fields.offlineHash.value);
        }

        // OrgPrettyName comes from the logged-in group, the locally selected dev group for
        // private-dev modules, or is empty; it is never left null after a successful Init.
        if (unhideViaLoggedInOrg)
        {
            OrgPrettyName = VXRAccount.Instance.accountInfo.current_group.name;
        }
        else if (IsPrivateDev)
        {
            OrgPrettyName = LocalDevCheatSettings.SelectedGroupName;
        }
        else
        {
            OrgPrettyName = "";
        }

        // Org-granted modules are tagged with an internal org subject named after the
        // organization.
        if (UnlockViaOrg || UnhideViaOrg)
        {
            SubjectCategories.Add(("internal_org",OrgPrettyName));
            DetailedSubjects.Add(("internal_org",OrgPrettyName));
        }

        // Visible beta modules gain an internal Beta Modules subject.
        if (!IsHidden && AdditionalData("betaCategory"))
        {
            SubjectCategories.Add(("internal_beta", "Beta Modules"));
            DetailedSubjects.Add(("internal_beta", "Beta Modules"));
        }

        return true;
    }

    public void Download()
    {
        VXRLDownloadState.Instance.DownloadOrLoadModule(this);
    }

    /// <summary>
    /// NotChecked is the default zero value that makes Unlocked evaluate; the remaining non-Locked
    /// members record which rule unlocked the module.
    /// </summary>
    private enum UnlockStatus
    {
        NotChecked = 0,
        Locked,
        UnlockedViaFree,
        UnlockedViaPurchase,
        UnlockedViaDevCheats,
        UnlockedViaDeepLink
    }
    UnlockStatus _unlockStatus = UnlockStatus.NotChecked;
}
