/*
 * Builds and filters a catalog menu: one lab item per module in the official module list, plus a
 * column of category buttons derived from those labs, then shows only the labs that match the
 * selected category or a text search. GenerateModules runs the build in a fixed order: labs first,
 * then categories (which read labPageList), then lock state and sorting, reporting one combined
 * progress value. Selecting a subject stores it in currentSubject and filters labs through
 * EnableLabUIList, while Search filters the same lab list by words; both show the noResults object
 * when nothing matches. Work is spread across frames in batches, and a mini menu client that is
 * not the Photon master client gets no labs and no category buttons. The last part animates the
 * search bar open and closed through a single shared coroutine slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lean.Gui;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BrabeMex.HTTPS;
using BrabeMex.Startup;
using VXRLParsedInfo = SELSABEXParsedInfo;

/// <summary>
/// Holds the generated lab items and subject buttons, the current selection and the search-bar
/// animation state for the catalog menu.
/// </summary>
public class SubjectListingManager : VXRLCallbacks
{
    /// <summary>
    /// Shared module filter; when IsAdvanced is set, category filtering and search both switch to
    /// MatchesAdvancedFilters.
    /// </summary>
    private static VXRLModuleFilter ModuleFilter => VXRLMenu.Modules.ModuleFilter;
    [Header("Prefabs")]
    [SerializeField]
    private SubjectPageItem subjectUIPrefab;
    [SerializeField]
    private LabPageItem labUIPrefab;
    [Header("Lab")]
    [SerializeField]
    private Transform subjectLabListingParent;
    [SerializeField]
    private Transform labListingParent;
    [Header("Display")]
    [SerializeField]
    private TextMeshProUGUI shownResultText;
    
    [SerializeField] private GameObject noResults;
    
    /// <summary>
    /// Subject button last passed to SelectSubject; null until the first selection, and read by
    /// SelectCurrent, TemporarilyEnableInteraction and UpdateSubjectVisibility.
    /// </summary>
    private SubjectPageItem currentSubject;
    
    /// <summary>
    /// Subject buttons in the order of SortedListOfAllCategoryIDs, at most one per category;
    /// rebuilt from scratch by GenerateCategoryUIList.
    /// </summary>
    private readonly List<SubjectPageItem> subjectPageList = new();
    /// <summary>
    /// Not readonly because GenerateLabUI swaps in a new list at the end and SortGeneratedLabUI
    /// replaces it with a sorted copy, so a list obtained earlier through PageItemList can be
    /// outdated.
    /// </summary>
    private List<LabPageItem> labPageList = new();
    public List<LabPageItem> PageItemList => labPageList;

    /// <summary>
    /// Linear search by ModuleID; returns null when no lab has that ID.
    /// </summary>
    public LabPageItem GetLabPageItem(string key)
    {
        return labPageList.FirstOrDefault(obj => obj.GetModuleInfo.ModuleID == key);
    }
    
    /// <summary>
    /// Builds a new list on every read, so changes to the result do not affect labPageList.
    /// </summary>
    public List<VXRLModuleInfo> GetLabs =>
        labPageList.Count > 0 ? labPageList.Select(item => item.GetModuleInfo).ToList() : new();
    
    /// <summary>
    /// Each entry is an (id, display text) pair. Tuples are compared as a whole everywhere, so an
    /// entry matches only when both id and text are equal; the id also forms the translation key in
    /// ChangeResultText.
    /// </summary>
    internal class OtherCategory
    {
        public static (string, string) Advanced = ("other_advanced", "Advanced Filters");
        public static (string, string) AllModules = ("other_all", "All Modules");
        public static (string, string) Dev = ("other_dev", "DevBundles");

        public static (string, string) Purchased = ("other_purchased", "Purchased");
        public static (string, string) Free = ("other_free", "Free Modules");
        public static (string, string) VXRSub = ("other_vxrsub", "VXR Subscription");
        public static (string, string) AddOn = ("other_addon", "Premium Add-Ons");
        public static (string, string) NotPurchased = ("other_not_purchased", "Not Purchased");
        
        public static (string, string) Sims = ("other_sim", "Simulations");
        public static (string, string) Creator = ("other_cspace", "Creator Spaces");
        public static (string, string) Videos = ("other_video", "2D/360 Videos");
        public static (string, string) MixedReality = ("other_mr", "Mixed Reality Spaces");
        public static (string, string) Quiz = ("other_quiz", "Quizzes & Assessments");
        public static (string, string) AI = ("other_ai", "Conversational AI");
        public static (string, string) TwinsAndRebrands = ("other_twin", "Digital Twins & Rebrands");
        public static (string, string) Uncategorized = ("other_uncat", "Uncategorized Bundles");
    }

    /// <summary>
    /// Categories whose labs are chosen by purchase or pricing state in EnableLabUIList;
    /// GenerateCategoryUIList gives their buttons the Availablility categorization.
    /// </summary>
    private readonly HashSet<(string, string)> availabilityList = new()
    {
        OtherCategory.Purchased,
        OtherCategory.Free,
        OtherCategory.VXRSub,
        OtherCategory.AddOn,
        OtherCategory.NotPurchased
    };
    /// <summary>
    /// Categories whose labs are chosen by module kind flags or AdditionalData entries; their
    /// buttons get the ModuleType categorization.
    /// </summary>
    private readonly HashSet<(string, string)> modTypeList = new()
    {
        OtherCategory.Sims,
        OtherCategory.Creator,
        OtherCategory.Videos,
        OtherCategory.MixedReality,
        OtherCategory.Quiz,
        OtherCategory.AI,
        OtherCategory.TwinsAndRebrands
    };
    /// <summary>
    /// Builds a fresh array on every read, and GenerateCategoryUIList reads it twice. Resulting
    /// order: All Modules, then Dev when enabled, then all subjects alphabetically, then module
    /// types, then organization entries, then availability, then Uncategorized if present, and
    /// Advanced last.
    /// </summary>
    private (string, string)[] SortedListOfAllCategoryIDs
    {
        get {
            List<(string, string)> unsortedList = new();
            // Tracks keys already added so a detailed subject with the same key as a subject
            // category is listed only once, with the category's text.
            HashSet<string> detailedSubjectKeys = new HashSet<string>();
            
            foreach (var item in OfficialModuleListHolder.SubjectCategories)
            {
                unsortedList.Add((item.Key, item.Value));
                detailedSubjectKeys.Add(item.Key);
            }
            
            foreach (var item in OfficialModuleListHolder.SubjectsDetailed)
            {
                if (detailedSubjectKeys.Add(item.Key))
                {
                    unsortedList.Add((item.Key, item.Value));
                }
            }

            // Ordinal comparison of display text, so uppercase sorts before lowercase: "Zoology"
            // comes before "anatomy".
            unsortedList.Sort((a, b) => string.Compare(a.Item2, b.Item2, StringComparison.Ordinal));
            
            // Removing a copy that came from the holder data before inserting keeps All Modules
            // single and first.
            if (unsortedList.Contains(OtherCategory.AllModules))
            {
                unsortedList.Remove(OtherCategory.AllModules);
            }
            unsortedList.Insert(0, OtherCategory.AllModules);
            
            
            // Dev is always removed and then re-inserted at index 1, right after All Modules, only
            // when the DevBundles setting is on.
            if (unsortedList.Contains(OtherCategory.Dev))
            {
                unsortedList.Remove(OtherCategory.Dev);
            }

            if (VXRSettingsManager.Instance.DevBundles)
            {
                unsortedList.Insert(1, OtherCategory.Dev);
            }
            
            unsortedList.AddRange(modTypeList);
            
            // Organization entries leave their alphabetical place and move behind the module
            // types; one exists only if the holder data supplied a key "internal_org".
            var orgList = unsortedList.FindAll((item) => item.Item1.Equals("internal_org"));
            unsortedList.RemoveAll((item) => item.Item1.Equals("internal_org"));
            unsortedList.AddRange(orgList);
            
            unsortedList.AddRange(availabilityList);

            // Uncategorized moves to the end only when the holder data listed it; it is never
            // added otherwise.
            if (unsortedList.Contains(OtherCategory.Uncategorized))
            {
                unsortedList.Remove(OtherCategory.Uncategorized);
                unsortedList.Add(OtherCategory.Uncategorized);
            }

            unsortedList.Add(OtherCategory.Advanced);
            
            return unsortedList.ToArray();
        }
    }

    /// <summary>
    /// Lab building covers progress 0 to 0.75 and category building 0.75 to 1: lab progress 0.5
    /// reports 0.375, category progress 0.4 reports 0.85. The final 1 is sent explicitly because
    /// category progress counts only created buttons and can stop short of 1.
    /// </summary>
    public async Task GenerateModules(Action<float> onProgress)
    {
        float overallProgress = 0f;

        await GenerateLabUI(progress =>
        {
            overallProgress = progress * 0.75f;
            onProgress?.Invoke(overallProgress);
        });

        await GenerateCategoryUIList(progress =>
        {
            overallProgress = 0.75f + (progress * 0.25f);
            onProgress?.Invoke(overallProgress);
        });

        CheckLabLockStatus();
        onProgress?.Invoke(1f);
    }
    
    /// <summary>
    /// Shows subject buttons whose categorization fits the catalog category setting: AllOfTheAbove
    /// always, BothSubjects in either subject view, and Hidden or any other mismatch never.
    /// </summary>
    public void UpdateSubjectVisibility()
    {
        foreach (var subject in subjectPageList)
        {
            var categoryType = subject.GetCategorization;
            var currentCategory = VXRSettingsManager.Instance.CatalogSelectedCategory;

            bool isVisible = categoryType switch
            {
                SubjectPageItem.Categorization.AllOfTheAbove => true,
                SubjectPageItem.Categorization.CategoricalSubject when currentCategory == VXRSettingsManager.CatalogCategory.CategoricalSubjects => true,
                SubjectPageItem.Categorization.DetailedSubject when currentCategory == VXRSettingsManager.CatalogCategory.DetailedSubjects => true,
                SubjectPageItem.Categorization.BothSubjects when currentCategory is VXRSettingsManager.CatalogCategory.CategoricalSubjects or VXRSettingsManager.CatalogCategory.DetailedSubjects => true,
                SubjectPageItem.Categorization.Availablility when currentCategory == VXRSettingsManager.CatalogCategory.Availability => true,
                SubjectPageItem.Categorization.ModuleType when currentCategory == VXRSettingsManager.CatalogCategory.ModuleType => true,
                _ => false
            };
            
            subject.gameObject.SetActive(isVisible);
        }

        // && binds tighter than ||, so this reselects when nothing is selected, or when the
        // selection has just been hidden and advanced filtering is off.
        if (currentSubject == null || !currentSubject.gameObject.activeSelf && !ModuleFilter.IsAdvanced)
        {
            SelectTopMostSubject();
        }
    }

    /// <summary>
    /// Simulates a click on the first active button in list order, running whatever handlers that
    /// button has.
    /// </summary>
    public void SelectTopMostSubject()
    {
        if (subjectPageList.Count > 0)
        {
            subjectPageList.FirstOrDefault(s => s.gameObject.activeSelf).GetButton.onClick?.Invoke();
        }
    }
    
    /// <summary>
    /// Matches on the id only, so the organization entry can have any display text.
    /// </summary>
    public void SelectOrganization()
    {
        var orgSubject = subjectPageList.FirstOrDefault(s => s.GetSubjectInfo.Item1 == "internal_org");
        if (orgSubject != null)
        {
            orgSubject.GetButton.onClick?.Invoke();
        }
    }
    
    /// <summary>
    /// With text in the search box the search is rerun, which in advanced mode also applies the
    /// advanced filters; otherwise the Advanced button is clicked.
    /// </summary>
    public void SelectAdvancedSubject()
    {
        if (searchText.text.Length > 0)
        {
            Search();
        }
        else
        {
            var advancedSubject = subjectPageList.FirstOrDefault(s => s.GetSubjectInfo == OtherCategory.Advanced);
            if (advancedSubject != null)
            {
                advancedSubject.GetButton.onClick?.Invoke();
            }   
        }
    }

    public void SelectCurrent()
    {
        if (currentSubject == null) return;
        
        currentSubject.GetButton.onClick?.Invoke();
    }
    /// <summary>
    /// Only re-enables the current button; nothing in this class turns it back off.
    /// </summary>
    public void TemporarilyEnableInteraction()
    {
        if (currentSubject == null) return;
            
        currentSubject.GetButton.interactable = true;
    }
    
    /// <summary>
    /// For each category, scans the labs and creates one button at the first lab that qualifies,
    /// then breaks. Advanced, availability and module-type categories qualify at the first lab,
    /// visible or not; the rest need a visible lab that counts for All Modules, Dev, the
    /// organization or lists the category. With no labs no buttons are created.
    /// </summary>
    private async Task GenerateCategoryUIList(Action<float> onProgress)
    {
        int batchSize = 10;
        int batchCount = 0;
        int totalItems = SortedListOfAllCategoryIDs.Length;
        
        // Old buttons are destroyed before rebuilding, yielding a frame after every 10.
        if (subjectPageList.Count > 0)
        {
            foreach (var subject in subjectPageList) 
            {
                Destroy(subject.gameObject);
                if (++batchCount % batchSize == 0)
                    await Awaitable.NextFrameAsync();
            }
            subjectPageList.Clear();
        }
        
        // Returns with an empty button list when no parent is set, or for a mini menu client that
        // is not the master client.
        if (subjectLabListingParent == null) return;
        
        if (VXRLMenu.MiniMenu)
        {
            if (!Photon.Pun.PhotonNetwork.IsMasterClient) return;
        }
        
        batchCount = 0;
        foreach (var sortedCategory in SortedListOfAllCategoryIDs)
        {
            bool sortedAdvanced = sortedCategory == OtherCategory.Advanced;
            bool sortedAllModules = sortedCategory == OtherCategory.AllModules;
            bool sortedDev = sortedCategory == OtherCategory.Dev;

            // The organization category only counts for a logged-in user.
            bool userIsCreator = VXRAccount.Instance.IsLoggedIn && sortedCategory.Item1 == "internal_org"; 
            
            bool availabilityContainsSortedCategory = availabilityList.Contains(sortedCategory);
            bool modTypeListContainsSortedCategory = modTypeList.Contains(sortedCategory);
            foreach (var listedLab in labPageList)
            {
                bool isVisible = listedLab.GetModuleInfo.IsVisibleInMenu;
                
                bool isVisibleDev = sortedDev && listedLab.GetModuleInfo.IsDevBundle;
                bool isVisibleDetailedSubject = listedLab.GetModuleInfo.DetailedSubjects.Any((s) => s == sortedCategory);
                bool isVisibleCategorySubject = listedLab.GetModuleInfo.SubjectCategories.Any((s) => s == sortedCategory);
                
                bool isVisibleOrg = userIsCreator && 
                                    (listedLab.GetModuleInfo.UnhideViaOrg || listedLab.GetModuleInfo.UnlockViaOrg);
                
                if (sortedAdvanced || availabilityContainsSortedCategory || modTypeListContainsSortedCategory || 
                    (isVisible && (sortedAllModules || isVisibleDev || isVisibleOrg || isVisibleCategorySubject || isVisibleDetailedSubject)))
                {
                    var subject = Instantiate(subjectUIPrefab, subjectLabListingParent);
                    subject.SetName(sortedCategory);
                    
                    // Categorization comes from the first qualifying lab only: if that lab lists
                    // the category both as a subject category and a detailed subject it becomes
                    // BothSubjects, and a later lab listing it differently changes nothing.
                    if (sortedAdvanced)
                    {
                        subject.SetCategorization(SubjectPageItem.Categorization.Hidden);
                    }
                    else if (sortedAllModules || isVisibleDev || isVisibleOrg)
                    {
                        subject.SetCategorization(SubjectPageItem.Categorization.AllOfTheAbove);
                    }
                    else if (isVisibleCategorySubject && isVisibleDetailedSubject)
                    {
                        subject.SetCategorization(SubjectPageItem.Categorization.BothSubjects);
                    }
                    else if (isVisibleCategorySubject)
                    {
                        subject.SetCategorization(SubjectPageItem.Categorization.CategoricalSubject);
                    }
                    else if (isVisibleDetailedSubject)
                    {
                        subject.SetCategorization(SubjectPageItem.Categorization.DetailedSubject);
                    }
                    else if (modTypeListContainsSortedCategory)
                    {
                        subject.SetCategorization(SubjectPageItem.Categorization.ModuleType);
                    }
                    else if (availabilityContainsSortedCategory)
                    {
                        subject.SetCategorization(SubjectPageItem.Categorization.Availablility);
                    }
                    else
                    {
                        Debug.LogError("no category type for "+sortedCategory.Item1);
                        subject.SetCategorization(SubjectPageItem.Categorization.Hidden);
                    }
                    
                    subjectPageList.Add(subject);
                    
                    // Yields one frame after every 10 created buttons.
                    if (++batchCount % batchSize == 0)
                        await Awaitable.NextFrameAsync();
                    
                    // Progress divides created buttons by all categories, so each category without
                    // a button keeps the value below 1.
                    onProgress?.Invoke((float)batchCount / totalItems);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Reconciles lab items with OfficialModuleListHolder.Modules by ModuleID: existing items are
    /// refilled and reused, new modules get a new instance, and items whose module is gone are
    /// destroyed. labPageList keeps the old list during the awaits and is replaced only at the end.
    /// </summary>
    private async Task GenerateLabUI(Action<float> onProgress)
    {
        int instantiateCount = 0;
        int reuseCount = 0;
        int destroyCount = 0;
        int batchInstantiates = 10;
        int batchReuses = 30;
        int batchDestroys = 10;

        var newList = new List<LabPageItem>();
        // ToDictionary throws if two existing items share a ModuleID. Entries are removed as they
        // are reused, so what remains after the loop is the set to destroy.
        var currentItems = labPageList.ToDictionary(item => item.GetModuleInfo.ModuleID);

        // A mini menu client that is not the master client drops every lab item and shows none.
        if (VXRLMenu.MiniMenu)
        {
            if (!Photon.Pun.PhotonNetwork.IsMasterClient)
            {
                foreach (var obj in labPageList)
                {
                    Destroy(obj.gameObject);
                }
                
                labPageList.Clear();
                return;
            }
        }

        int totalItems = BrabeMex.Startup.OfficialModuleListHolder.Modules.Values.Count;
        int processed = 0;
        
        foreach (VXRLModuleInfo info in BrabeMex.Startup.OfficialModuleListHolder.Modules.Values)
        {
            bool needsInstantiation = false;
            if (currentItems.TryGetValue(info.ModuleID, out var pageItem))
            {
                pageItem.FillItem(info);
                currentItems.Remove(info.ModuleID);
                reuseCount++;
            }
            else
            {
                pageItem = Instantiate(labUIPrefab, labListingParent);
                pageItem.FillItem(info);
                pageItem.gameObject.name = "(!) Module Prefab (" + info.ModuleID + ")";
                instantiateCount++;
                
                needsInstantiation = true;
            }

            newList.Add(pageItem);
            // Makes scene order follow the module enumeration order; CheckLabLockStatus reorders
            // it afterwards through SortGeneratedLabUI.
            pageItem.transform.SetSiblingIndex(newList.Count - 1);

            processed++;
            
            // Yields a frame after every 10th new instance or every 30th reuse: with 25 new and 60
            // reused items it yields at new items 10 and 20 and at reuses 30 and 60.
            if (needsInstantiation && instantiateCount % batchInstantiates == 0)
                await Awaitable.NextFrameAsync();
            else if (!needsInstantiation && reuseCount % batchReuses == 0)
                await Awaitable.NextFrameAsync();
            
            // When there are no modules the loop never runs, so totalItems is never used as a
            // divisor.
            onProgress?.Invoke((float)processed / totalItems);
        }

        // Items left over for modules no longer listed are destroyed, yielding a frame after every
        // 10.
        foreach (var unusedItem in currentItems.Values)
        {
            Destroy(unusedItem.gameObject);
            if (++destroyCount % batchDestroys == 0)
                await Awaitable.NextFrameAsync();
        }

        labPageList = newList;
    }
    
    /// <summary>
    /// Groups labs into three ranks and keeps their existing order within a rank, since OrderBy is
    /// stable: unlocked non-dev labs (and items without info) first, dev bundles second whether
    /// unlocked or not, locked non-dev labs last. Sibling indexes are then set so the UI shows the
    /// same order.
    /// </summary>
    private void SortGeneratedLabUI()
    {
         labPageList = labPageList.OrderBy(item =>
        {
            VXRLModuleInfo info = item.GetModuleInfo;
            if (info == null)
                return 0; // empty

            if (info.Unlocked && !info.IsDevBundle)
            {
                return 0; // unlocked non-dev
            }
            else if (info.IsDevBundle)
            {
                return 1; // dev
            }
            else
            {
                return 2; // locked non-dev
            }
        }).ToList();
        
        for (int i = 0; i < labPageList.Count; i++)
        {
            labPageList[i].transform.SetSiblingIndex(i);
        }
    }

    /// <summary>
    /// Enables the labs belonging to a category; labs with IsVisibleInMenu false always stay
    /// disabled, and in advanced mode the category is ignored in favour of the advanced filters.
    /// </summary>
    private void EnableLabUIList((string, string) categoryInfo)
    {
        int labsFound = 0;
        foreach (var labPageItem in labPageList)
        {
            bool enabled = false;
            VXRLModuleInfo info = labPageItem.GetModuleInfo;
            if (info.IsVisibleInMenu)
            {
                if (!ModuleFilter.IsAdvanced)
                {
                    // The first special category equal to categoryInfo decides the result; only
                    // when none matches does it fall through to subject membership or the
                    // organization check. For AddOn a lab must be non-free, lack the VXRSub
                    // product and have at least one product ID, so free, subscription-only and
                    // productless labs are left out.
                    enabled =
                          categoryInfo == OtherCategory.AllModules ? true : // user has navigated to the all bundles section
                          categoryInfo == OtherCategory.Dev ? info.IsDevBundle : // user has navigated to devbundles section
                          
                          categoryInfo == OtherCategory.Sims ? info.IsSimulationExternally : // user has navigated to sims section
                          categoryInfo == OtherCategory.Creator ? info.IsCreatorSpaceExternally : // user has navigated to creators section
                          categoryInfo == OtherCategory.Videos ? (info.AdditionalData("2dVideo") || info.AdditionalData("360Video")) : // user has navigated to videos section
                          categoryInfo == OtherCategory.MixedReality ? info.AdditionalData("mixedReality") : // user has navigated to mr section
                          categoryInfo == OtherCategory.Quiz ? info.AdditionalData("assessment") : // user has navigated to assessments section
                          categoryInfo == OtherCategory.AI ? info.AdditionalData("ai") : // user has navigated to ai section
                          categoryInfo == OtherCategory.TwinsAndRebrands ? (info.AdditionalData("digitalTwin") || info.AdditionalData("rebrand")) : // user has navigated to twins and rebrand section
                          
                          categoryInfo == OtherCategory.Purchased ? info.Unlocked : // user has navigated to purchased section
                          categoryInfo == OtherCategory.Free ? info.IsFree : // user has navigated to free section
                          categoryInfo == OtherCategory.VXRSub ? info.ProductIDs.Contains(VXRLParsedInfo.ProductID.VXRSub) : // user has navigated to vxrsub section
                          categoryInfo == OtherCategory.AddOn ? (!info.IsFree && !info.ProductIDs.Contains(VXRLParsedInfo.ProductID.VXRSub) && info.ProductIDs.Length != 0) : // user has navigated to add on section
                          categoryInfo == OtherCategory.NotPurchased ? !info.Unlocked : // user has navigated to not purchased section
  
                          info.DetailedSubjects.Any(s => s == categoryInfo) || // modsubject is in detailedsubjects
                          info.SubjectCategories.Any(s => s == categoryInfo) || // modsubject is in subjectcategories
                          (categoryInfo.Item1 == "internal_org" && (info.UnhideViaOrg || info.UnlockViaOrg));// user has navigated to organization section and mod is potentially unlocked via organization
                }
                else
                {
                    enabled = ModuleFilter.MatchesAdvancedFilters(info);
                }
           
            }
            
            if (enabled)
            {
                labsFound++;
                labPageItem.EnableItem();
            }
            else
            {
                labPageItem.DisableItem();
            }
        }

        // The no-results object shows only when no lab was enabled.
        noResults.SetActive(labsFound == 0);
    }

    /// <summary>
    /// Sets each lab's lock visuals from Unlocked, then re-sorts so lock state decides order;
    /// skipped for a mini menu client that is not the master client.
    /// </summary>
    public void CheckLabLockStatus()
    {
        if (VXRLMenu.MiniMenu)
        {
            if (!Photon.Pun.PhotonNetwork.IsMasterClient) return;
        }
        
        foreach (var loadedLabInfo in labPageList)
        {
            if (loadedLabInfo.GetModuleInfo.Unlocked)
            {
                loadedLabInfo.UnlockMenuItem();
            }
            else
            {
                loadedLabInfo.LockMenuItem();
            }
        }
        
        SortGeneratedLabUI();
    }
    
    /// <summary>
    /// Deselects the previous button, stores the new one, then sets the title and filters the labs
    /// from its (id, text) pair.
    /// </summary>
    public void SelectSubject(SubjectPageItem subjectPageItem)
    {
        if (currentSubject != null)
        {
            currentSubject.DeSelect();
        }
        
        currentSubject = subjectPageItem;
        
        // When search text is present, the search toggle is switched off so the subject view
        // replaces the search results.
        if (!string.IsNullOrWhiteSpace(searchText.text))
        {
            searchButton.isOn = false;
        }

        ChangeResultText(currentSubject.GetSubjectInfo);
        
        EnableLabUIList(currentSubject.GetSubjectInfo);
    }
    
    /// <summary>
    /// The organization title uses Item2 converted to VXRLTranslation as is; any other gets key
    /// "vxrl_subject_" plus id, uppercased, with the display text as fallback, e.g. Free gives key
    /// "vxrl_subject_other_free" and fallback "Free Modules".
    /// </summary>
    public void ChangeResultText((string, string) info)
    {
        if (info.Item1 == "internal_org")
        {
            VXRLTranslationHandler.TranslateImmediate(shownResultText, "vxrl_subject_" + info.Item1, (VXRLTranslation)info.Item2);
        }
        else
        {
            VXRLTranslationHandler.TranslateImmediate(shownResultText, new VXRLTranslation("vxrl_subject_" + info.Item1).WithUppercase().WithFallbackText(info.Item2));
        }
    }
    
    [SerializeField] private TextMeshProUGUI searchText;
    [SerializeField] private Toggle searchButton;

    /// <summary>
    /// Searches with the current text of the search label.
    /// </summary>
    public void Search()
    {
        Search(searchText.text);
    }
    
    /// <summary>
    /// A blank or whitespace-only query only raises searchIsBlank and leaves the lab list as it
    /// was.
    /// </summary>
    public void Search(string searchQuery)
    {
        if (string.IsNullOrWhiteSpace(searchQuery))
        {
            searchIsBlank?.Invoke();
            return;
        }
        
        searchIsNotBlank?.Invoke();
        
        // Change the Listing Title
        if (!ModuleFilter.IsAdvanced)
        {
            // The id "search" gives the title key "vxrl_subject_search".
            ChangeResultText(("search", "Search Results"));
        }
        else
        {
            ChangeResultText(OtherCategory.Advanced);
        }
        
        int labsFound = 0;

        foreach (var loadedLabInfo in labPageList)
        {
            bool enabled = false;
            VXRLModuleInfo mod = loadedLabInfo.GetModuleInfo;
            if (mod.IsVisibleInMenu)
            {
                // The lowercased query is split on single spaces and repeated spaces give empty
                // words, which are skipped. Every nonblank word must be found in the name, the
                // translated name or a tag: "heart 360" enables only labs where both words occur.
                string[] miniSearches = searchQuery.ToLower().Split(' ');
                foreach (var miniSearch in miniSearches)
                {
                    // In advanced mode a lab failing the advanced filters is disabled before any
                    // word is checked.
                    if (ModuleFilter.IsAdvanced && !ModuleFilter.MatchesAdvancedFilters(mod))
                    {
                        enabled = false;
                        break;
                    }
                    
                    if (!string.IsNullOrWhiteSpace(miniSearch))
                    {
                        enabled =
                            mod.ModuleName.ToLower().Contains(miniSearch) ||
                            VXRLTranslationHandler.Translate(mod.TranslationKey).ToLower().Contains(miniSearch) ||
                            mod.Tags.Any(tag => tag.ToLower().Contains(miniSearch));
                        
                        if (!enabled) break;
                    }
                }
            }
            
            if (enabled)
            {
                labsFound++;
                loadedLabInfo.EnableItem();
            }
            else
            {
                loadedLabInfo.DisableItem();
            }
        }

        noResults.SetActive(labsFound == 0);
    }

    /// <summary>
    /// Raised by FinishOpenSearch and FinishCloseSearch, and by Search for blank and non-blank
    /// queries.
    /// </summary>
    public UnityEvent openSearch;
    public UnityEvent closeSearch;
    public UnityEvent searchIsBlank;
    public UnityEvent searchIsNotBlank;
    public RectTransform SearchMask;
    public RectTransform ModuleScrollView;

    /// <summary>
    /// One slot shared by the open and close animations; null when no animation is running.
    /// </summary>
    private Coroutine searchMoveCoroutine;
    private readonly float searchMoveDuration = 0.1f;
    
    /// <summary>
    /// Opening grows the mask height from 0 to 150 while the scroll view height drops from 815 to
    /// 690; closing reverses both.
    /// </summary>
    private Vector2 startMask = Vector2.zero;
    private Vector2 endMask = new Vector2(0, 150);

    private Vector2 startScrollView = new Vector2(0, 815);
    private Vector2 endScrollView = new Vector2(0, 690);
    
    /// <summary>
    /// If either animation is running, a call stops it and snaps straight to the open state instead
    /// of starting another animation.
    /// </summary>
    public void OpenSearch()
    {
        if (searchMoveCoroutine == null)
        {
            searchMoveCoroutine = StartCoroutine(OpenSearchCoroutine());
        }
        else
        {
            StopCoroutine(searchMoveCoroutine);
            searchMoveCoroutine = null;
            FinishOpenSearch();
        }
    }
    
    /// <summary>
    /// Same as OpenSearch in the other direction: a call during any running animation snaps to the
    /// closed state.
    /// </summary>
    public void CloseSearch()
    {
        if (searchMoveCoroutine == null)
        {
            searchMoveCoroutine = StartCoroutine(CloseSearchCoroutine());
        }
        else
        {
            StopCoroutine(searchMoveCoroutine);
            searchMoveCoroutine = null;
            FinishCloseSearch();
        }
    }
    
    /// <summary>
    /// Interpolates by elapsed frame time over searchMoveDuration; the last step stays below 1, so
    /// FinishOpenSearch sets the exact end sizes. The slot is cleared first so a handler of
    /// openSearch can start a new animation.
    /// </summary>
    private IEnumerator OpenSearchCoroutine()
    {
        var timeElapsed = 0f;
    
        while (timeElapsed < searchMoveDuration)
        {
            SearchMask.sizeDelta = Vector2.Lerp(startMask, endMask, timeElapsed / searchMoveDuration);
            ModuleScrollView.sizeDelta = Vector2.Lerp(startScrollView, endScrollView, timeElapsed / searchMoveDuration);
            timeElapsed += Time.deltaTime;
            yield return null;
        }
    
        searchMoveCoroutine = null;
        FinishOpenSearch();
    }
    
    private IEnumerator CloseSearchCoroutine()
    {
        var timeElapsed = 0f;
    
        while (timeElapsed < searchMoveDuration)
        {
            SearchMask.sizeDelta = Vector2.Lerp(endMask, startMask, timeElapsed / searchMoveDuration);
            ModuleScrollView.sizeDelta = Vector2.Lerp(endScrollView, startScrollView, timeElapsed / searchMoveDuration);
            timeElapsed += Time.deltaTime;
            yield return null;
        }
    
        searchMoveCoroutine = null;
        FinishCloseSearch();
    }
    
    /// <summary>
    /// Sets the final open sizes and raises openSearch; called when the animation ends or is cut
    /// short.
    /// </summary>
    public void FinishOpenSearch()
    {
        SearchMask.sizeDelta = endMask;
        ModuleScrollView.sizeDelta = endScrollView;
        
        openSearch?.Invoke();
    }
    
    public void FinishCloseSearch()
    {
        SearchMask.sizeDelta = startMask;
        ModuleScrollView.sizeDelta = startScrollView;

        closeSearch?.Invoke();
    }
}
