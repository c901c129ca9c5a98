/*
 * Builds the module catalogue from parsed module records. When online, it first downloads extra
 * display names and video-title tags to enrich each module, then records whether each module's
 * bundle exists. FillModuleList fills temporary dictionaries, adding a second "DEV"-keyed entry
 * for each module in the dev bundle list. It then counts bundle checks, some of which finish later
 * in callbacks, and waits frame by frame until every module is counted. Only after that does it
 * replace the instance dictionaries, regenerate menu modules and raise OnModulesLoaded.
 * RefreshDevBundles separately probes dev bundle locations and stores the IDs it finds in
 * PlayerPrefs.
 */
using NaughtyAttributes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.Networking;
using BrabeMex.Startup;
using BrabeMex.VXR.Core.Scripts.Core.Defaults;
using VXRLParsedModuleInfo = SELSABEXParsedModuleInfo;

namespace BrabeMex.Startup
{
    public class OfficialModuleListHolder : MonoBehaviour
    {
        //singleton
        public static OfficialModuleListHolder Instance;
        /// <summary>
        /// The first instance to wake becomes Instance and any later one destroys its whole
        /// GameObject; the check uses Unity's object truthiness, so a destroyed instance counts as
        /// absent.
        /// </summary>
        private void Awake()
        {
            if (!Instance)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }


        //module list data
        private Dictionary<string, VXRLModuleInfo> modules = new Dictionary<string, VXRLModuleInfo>();
        /// <summary>
        /// These static accessors read through Instance, so using them before Awake throws a
        /// NullReferenceException; FillModuleList replaces the dictionaries wholesale, so a
        /// reference taken earlier keeps the old contents.
        /// </summary>
        public static Dictionary<string, VXRLModuleInfo> Modules => Instance.modules;
        private Dictionary<string, string> subjectCategories = new Dictionary<string, string>();
        public static Dictionary<string, string> SubjectCategories => Instance.subjectCategories;

        private Dictionary<string, string> subjectsDetailed = new Dictionary<string, string>();
        public static Dictionary<string, string> SubjectsDetailed => Instance.subjectsDetailed;

        /// <summary>
        /// Progress runs 0 to 0.05 for downloads, 0.05 to 0.1 for parsing records, 0.1 to 0.5 for
        /// bundle checks and 0.5 to 1 for menu generation.
        /// </summary>
        public async Task FillModuleList(VXRLParsedModuleInfo[] parsedModules, HashSet<string> devBundleList, Action<float> onProgress)
        {
            onProgress?.Invoke(0f);


            // ---- Uncategorized locals ----
            Dictionary<string, string> uncatDict = new Dictionary<string, string>();

            // ---- Media tags locals ----
            HashSet<string> tags360 = new HashSet<string>();
            HashSet<string> tags2d = new HashSet<string>();


            LocalDevCheatSettings.ClearOrgList();
            if (VXRLOfflineLabsSettings.ShouldConnectToInternet)
            {
                // ---- Uncategorized download + parse ----
                if (VXRSettingsManager.Instance.DevBundles)
                {
                    // Each line is split on commas and the first two parts become ID and name, so
                    // a line without a comma throws at values[1] and a repeated ID throws on Add.
                    string[] uncatStrs = await VXRLMenuAssetRetriever.LoadStringListFromFile($"{NorveVikLinks.BrabeMexBlob}/{NorveVikLinks.BundlesFolder}/{VXRLDownloadState.CurrentBuild}/Modules-DevBundles/Uncategorized/UncategorizedInfo.txt", StringSplitOptions.RemoveEmptyEntries);
                    foreach (string str in uncatStrs)
                    {
                        string[] values = str.Split(',');
                        uncatDict.Add(values[0], values[1]);
                    }
                }
                // ---- 360 media tags download + parse ----
                tags360.UnionWith(await DownloadBlobToStringList(NorveVikLinks.MediaBlob + "/360-Video-Database/360FieldTripDatabase.json"));
                tags360.UnionWith(await DownloadBlobToStringList(NorveVikLinks.MediaBlob + "/360-Video-Database/360JobShadowDatabase.json"));
                // ---- 2D media tags download + parse ----
                tags2d.UnionWith(await DownloadBlobToStringList(NorveVikLinks.MediaBlob + "/2D-Video-Database/2dVideoDatabase.json"));
            }

            // Cancelling here returns with the existing dictionaries untouched, no final progress
            // and no OnModulesLoaded event.
            if (VXRLReload.ShouldCancelAsap)
            {
                return;
            }

            onProgress?.Invoke(0.05f);

            // Create new temporary dictionaries;
            Dictionary<string, VXRLModuleInfo> tempModules = new Dictionary<string, VXRLModuleInfo>();
            Dictionary<string, string> tempSubjectCategories = new Dictionary<string, string>();
            Dictionary<string, string> tempSubjectsDetailed = new Dictionary<string, string>();

            int totalModules = parsedModules.Length;

            for (int i = 0; i < totalModules; i++)
            {
                VXRLParsedModuleInfo parsedModuleInfo = parsedModules[i];

                if (string.IsNullOrEmpty(parsedModuleInfo.moduleID))
                {
                    continue;
                }

                // ---- Apply uncategorized name ----
                if (uncatDict.TryGetValue(parsedModuleInfo.moduleID.StartsWith("DEV") ? parsedModuleInfo.moduleID[3..] : parsedModuleInfo.moduleID, out string uncatModuleName))
                {
                    parsedModuleInfo.moduleName += ": " + uncatModuleName;
                }

                // A flagged release version that VersionCheck rates below zero skips the whole
                // record, including its dev variant and this iteration's progress report.
                if (parsedModuleInfo.fields.releaseVersion.flag && VXRLReload.VersionCheck(parsedModuleInfo.fields.releaseVersion.value) < 0)
                {
                    continue;
                }

                VXRLModuleInfo officialModuleInfo = new VXRLModuleInfo();
                if (officialModuleInfo.Init(parsedModuleInfo, false))
                {
                    // Deprecated modules are dropped the same way, so no dev variant is built for
                    // them either.
                    if (officialModuleInfo.AdditionalData("deprecated"))
                    {
                        continue;
                    }
                    // ---- Apply media tags ----
                    if (officialModuleInfo.AdditionalData("2dVideo"))
                    {
                        officialModuleInfo.Tags.AddRange(tags2d);
                    }
                    if (officialModuleInfo.AdditionalData("360Video"))
                    {
                        officialModuleInfo.Tags.AddRange(tags360);
                    }
                    // Add throws if two parsed records share a module ID.
                    tempModules.Add(parsedModuleInfo.moduleID, officialModuleInfo);

                    // The first module to name a subject decides its category; later modules never
                    // overwrite it.
                    foreach ((string, string) subjCatPair in officialModuleInfo.SubjectCategories)
                    {
                        if (!tempSubjectCategories.ContainsKey(subjCatPair.Item1))
                        {
                            tempSubjectCategories[subjCatPair.Item1] = subjCatPair.Item2;
                        }
                    }

                    foreach ((string, string) subjDetailPair in officialModuleInfo.DetailedSubjects)
                    {
                        if (!tempSubjectsDetailed.ContainsKey(subjDetailPair.Item1))
                        {
                            tempSubjectsDetailed[subjDetailPair.Item1] = subjDetailPair.Item2;
                        }
                    }
                }
                else
                {
                    Debug.LogError("Failed to create Module: " + parsedModuleInfo.moduleID);
                }

                // The dev variant is attempted even when the official Init failed, since only the
                // deprecated and version checks skip it.
                if (VXRSettingsManager.Instance.DevBundles && devBundleList.Contains(parsedModuleInfo.moduleID))
                {
                    VXRLModuleInfo devModuleInfo = new VXRLModuleInfo();
                    if (devModuleInfo.Init(parsedModuleInfo, true))
                    {
                        // ---- Apply media tags (DEV variant) ----
                        if (devModuleInfo.AdditionalData("2dVideo"))
                        {
                            devModuleInfo.Tags.AddRange(tags2d);
                        }
                        if (devModuleInfo.AdditionalData("360Video"))
                        {
                            devModuleInfo.Tags.AddRange(tags360);
                        }
                        // Dev entries are keyed with a "DEV" prefix, and the bundle check later
                        // strips three characters from a dev module's ModuleID to get the bundle
                        // name.
                        tempModules.Add("DEV" + parsedModuleInfo.moduleID, devModuleInfo);

                        foreach ((string, string) subjCatPair in devModuleInfo.SubjectCategories)
                        {
                            if (!tempSubjectCategories.ContainsKey(subjCatPair.Item1))
                            {
                                tempSubjectCategories[subjCatPair.Item1] = subjCatPair.Item2;
                            }
                        }

                        foreach ((string, string) subjDetailPair in devModuleInfo.DetailedSubjects)
                        {
                            if (!tempSubjectsDetailed.ContainsKey(subjDetailPair.Item1))
                            {
                                tempSubjectsDetailed[subjDetailPair.Item1] = subjDetailPair.Item2;
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("Failed to create Module: DEV" + parsedModuleInfo.moduleID);
                    }
                }

                // With 4 modules, finishing index 1 reports 0.05 + 0.05 * 2 / 4 = 0.075.
                onProgress?.Invoke(0.05f + 0.05f * (i + 1) / totalModules);
            }

            await Awaitable.NextFrameAsync();

            if (VXRLReload.ShouldCancelAsap)
            {
                return;
            }

            onProgress?.Invoke(0.1f);

            // Most branches count a module at once, but the online file check counts it inside its
            // callback, so the wait loop below ends only when every callback has arrived.
            int bundlesChecked = 0;
            foreach (VXRLModuleInfo module in tempModules.Values)
            {
                string moduleNameTmp = module.IsDevBundle ? module.ModuleID[3..] : module.ModuleID;
                // Offline, a module with no saved hash counts as present whenever its name is
                // non-empty; otherwise Unity's cache must hold the download location at that exact
                // hash.
                if (!VXRLOfflineLabsSettings.ShouldConnectToInternet)
                {
                    if (module.NexusVersionHash == default)
                    {
                        module.BundleExists = !string.IsNullOrEmpty(moduleNameTmp);
  
                        bundlesChecked++;
                        if (!module.BundleExists)
                        {
                            Debug.LogError("Could not find " + moduleNameTmp);
                        }
                    }
                    else
                    {
                        module.BundleExists = Caching.IsVersionCached(module.DownloadBundleLocation, module.NexusVersionHash);

                        bundlesChecked++;
                        if (!module.BundleExists)
                        {
                            Debug.LogError("Could not validate " + moduleNameTmp + " with saved hash");
                        }
                    }
                }
                else if (module.ForceBundleExistFalse)
                {
                    module.BundleExists = false;
                    bundlesChecked++;
                }
                else if (module.ForceBundleExistTrue)
                {
                    module.BundleExists = true;
                    bundlesChecked++;
                }
                else
                {
                    // A previous result is reused only if it was positive and checked less than 30
                    // * 60 = 1800 seconds ago by Time.time, so a bundle found missing is always
                    // checked again.
                    if (modules.Count > 0 && modules.TryGetValue(module.ModuleID, out VXRLModuleInfo oldModule) && oldModule.BundleExists && Time.time - oldModule.LastBundleExistsCheck < 30 * 60)
                    {
                        module.BundleExists = oldModule.BundleExists;
                        bundlesChecked++;
                    }
                    else
                    {
                        // The folder is BundleLocation up to the last occurrence of the name, so
                        // ".../bundles/chem01" splits into ".../bundles/" and "chem01"; if the
                        // name does not occur, LastIndexOf gives -1 and Substring throws.
                        VXRLMenuAssetRetriever.FileExists(module.BundleLocation.Substring(0, module.BundleLocation.LastIndexOf(moduleNameTmp)), moduleNameTmp, (exists) =>
                        {
                            module.BundleExists = exists;
                            bundlesChecked++;
                        });
                    }
                }
            }
            // With 10 modules and 3 checked, progress is 0.1 + 0.4 * 3 / 10 = 0.22.
            do
            {
                onProgress?.Invoke(0.1f + 0.4f * bundlesChecked / tempModules.Count);
                await Awaitable.NextFrameAsync();
            } while (bundlesChecked < tempModules.Count);

            onProgress?.Invoke(0.5f);

            // The swap comes only after every check, so readers of Modules never see a half-built
            // catalogue.
            modules = tempModules;
            subjectCategories = tempSubjectCategories;
            subjectsDetailed = tempSubjectsDetailed;

            //udpate menu info
            if (VXRLMenu.Initialized && VXRLMenu.Modules.SubjectManager)
            {
                // Menu generation progress from 0 to 1 is mapped onto the 0.5 to 1 band.
                await VXRLMenu.Modules.SubjectManager.GenerateModules((progress) => {
                    onProgress?.Invoke(0.5f + 0.5f * progress);
                });
            }

            onProgress?.Invoke(1f);

            // VXRL EVENT: OnModulesLoaded
            VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnModulesLoaded, (vxrlListener) =>
            {
                vxrlListener.OnModulesLoaded();
            });
        }

        /// <summary>
        /// Probes each record's dev bundle location one at a time and stores the IDs that exist as
        /// a comma-joined string under "DevBundleList", reporting the fraction of records done.
        /// </summary>
        public async Task RefreshDevBundles(VXRLParsedModuleInfo[] parsedModules, Action<float> onProgress)
        {
            string devBundleList = string.Empty;
            int totalModules = parsedModules.Length;

            // With no records the method returns early, before PlayerPrefs is written.
            if (totalModules == 0)
            {
                onProgress?.Invoke(100f);
                return;
            }

            // ---- Per-module existence checks ----
            for (int i = 0; i < totalModules; i++)
            {
                VXRLParsedModuleInfo parsedModule = parsedModules[i];

                // The subfolder applies only when fields is non-null and its flag is set, and it
                // gets a trailing slash.
                string subfolder = parsedModule.fields?.subfolder.flag == true
                    ? parsedModule.fields.subfolder.value + "/"
                    : string.Empty;

                string bundleLocation = VXRLModuleInfo.BundleLocationInternal(
                    parsedModule.moduleID, subfolder, devBundleFolder: true);

                // The path is rebuilt from the part of bundleLocation before the last occurrence
                // of the ID, joined with the ID.
                if (await VXRLMenuAssetRetriever.FileExistsAsync(System.IO.Path.Combine(bundleLocation.Substring(0, bundleLocation.LastIndexOf(parsedModule.moduleID)), parsedModule.moduleID)))
                {
                    // Cancelling here returns before the list is saved, so the stored value stays
                    // unchanged.
                    if (VXRLReload.ShouldCancelAsap)
                    {
                        return;
                    }
                    // Found IDs build a string such as "chem01,bio02," with a trailing comma.
                    devBundleList += parsedModule.moduleID + ",";
                }

                float progress = (i + 1) / (float)totalModules;
                onProgress?.Invoke(progress);
            }

            // ---- Persist ----
            PlayerPrefs.SetString("DevBundleList", devBundleList);
            // The list is stored even when it is empty, which replaces any earlier one, and Save
            // writes it out.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// NaughtyAttributes shows this as an inspector button; it logs each module whose bundle
        /// exists and marks dev bundled and hidden ones.
        /// </summary>
        [Button]
        private void ListModules()
        {
            string s = "";
            foreach (KeyValuePair<string, VXRLModuleInfo> module in modules.Where(module => module.Value.BundleExists))
            {
                s += module.Key + (module.Value.IsDevBundle ? " (devbundled)" : "") + (module.Value.IsHidden ? " (hidden)" : "") + "\n";
            }
            Debug.Log(s);
        }

        /// <summary>
        /// Polls the request each frame until it is done and throws on any non-success result. It
        /// then reads the body as a JSON array of VideoVTT and returns the non-blank English
        /// titles, or an empty list when the JSON is null.
        /// </summary>
        internal static async Task<List<string>> DownloadBlobToStringList(string url)
        {
            using (UnityWebRequest www = UnityWebRequest.Get(url))
            {
                UnityWebRequestAsyncOperation operation = www.SendWebRequest();
                while (!operation.isDone)
                {
                    await Awaitable.NextFrameAsync();
                }

                if (www.result != UnityWebRequest.Result.Success)
                {
                    throw new Exception(www.error);
                }

                List<VideoVTT> videos = JsonConvert.DeserializeObject<List<VideoVTT>>(www.downloadHandler.text);
                List<string> titles = new List<string>();
                if (videos != null)
                {
                    foreach (VideoVTT video in videos)
                    {
                        if (!string.IsNullOrWhiteSpace(video.enTitle))
                        {
                            titles.Add(video.enTitle);
                        }
                    }
                }
                return titles;
            }
        }
    }
}
