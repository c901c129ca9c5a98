using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using AIPlayer;
using TMPro;
using System.Globalization;
using Utility;
using static CatalogManager;
using SimpleJSON;
using BrabeMex.Startup;

public class CatalogManager : MonoBehaviour
{
    public static CatalogManager Instance { get; private set; }

    public TextMeshProUGUI debugText;

    // ---- Categorized Inspector Fields ----

    [Header("Groups")]
    [SerializeField] private GameObject catalogGroup;
    [SerializeField] private GameObject mainGroup;
    [SerializeField] private GameObject filtersScrollView;
    [SerializeField] private GameObject experienceDescriptionPage;
    [SerializeField] private GameObject userDescriptionPage;
    [SerializeField] private GameObject courseDescriptionPage;

    [Header("Tab Buttons")]
    [SerializeField] private Button experiencesTabButton;
    [SerializeField] private Button coursesTabButton;

    [Header("Type Filter Groups (by tab)")]
    [FormerlySerializedAs("typesFilters")]
    [SerializeField] private List<GameObject> typesFiltersExperiences; // Experiences / Lessons

    [Header("Catalog - Scroll View")]
    [SerializeField] private RectTransform catalogContent;

    [Header("Catalog - Controls")]
    [SerializeField] private NewVXRLInputField searchBar;
    [SerializeField] private TMP_Dropdown groupDropdown;
    [SerializeField] private TMP_Dropdown orderDropdown;
    [SerializeField] private RectTransform filtersContent;
    [SerializeField] private Button filterButton;
    [SerializeField] private Button closeFiltersButton;

    [Header("Pagination")]
    [SerializeField] private Button pagePrevButton;
    [SerializeField] private Button pageNextButton;
    [SerializeField] private TMP_Text pageText;

    [Header("Prefabs")]
    [SerializeField] private GameObject experienceEntryPrefab;
    [SerializeField] private GameObject courseEntryPrefab;
    [SerializeField] private GameObject categoryLabelPrefab;
    [SerializeField] private GameObject subCategoryFilterPrefab;

    [Header("Loading")]
    [SerializeField] private GameObject loadingSpinner;
    [SerializeField] private GameObject noResultsText;
    [SerializeField] private Animator canvasAnimator;

    [Header("Misc")]
    [SerializeField] private int pageSize = 30;

    [Header("Caching")]
    [SerializeField] private int responseCacheCapacity = 16;
    private readonly Dictionary<string, object> responseCache = new Dictionary<string, object>();
    private readonly LinkedList<string> responseOrder = new LinkedList<string>();

    // ---- Types (pre-baked) ----
    [Header("Types (Pre-baked)")]
    [SerializeField] private List<TypeEntry> typeEntries;

    // ---- State & constants ----
    private bool isLoading;
    private int currentPage;
    private int maxPage;
    private readonly List<SubCategoryFilter> filterSubCategories = new List<SubCategoryFilter>();
    private const string apiBaseUrl = "https://api.peltevo.com/api/v1/";

    [Header("UX Settings")]
    [SerializeField] private float filterDebounceSeconds = 0.2f;
    private bool filtersPopulated;
    private bool uiEventsHooked;
    private Coroutine currentLoadCoroutine;
    private int activeRequestVersion;
    private Coroutine filterDebounceCoroutine;
    // ---- Dropdown Item Caching ----
    private List<TMP_Dropdown.OptionData> cachedExperienceVisibilityItems;
    private List<TMP_Dropdown.OptionData> cachedExperienceSortItems;
    private Stack<ViewState> navHistory = new Stack<ViewState>();
    private View currentView;
    private CatalogTab currentTab = CatalogTab.Experiences;

    // ---------------- Query Object ----------------
    [System.Serializable]
    public class LessonQuery
    {
        public string QueryText;
        public int Page;
        public string Visibility;
        public string Sort;
        public List<string> Categories;
        public List<string> Types;

        /// <summary>
        /// A query counts as default only when every field is empty and the page is 0. BuildRequest
        /// then sends the fixed public/top body.
        /// </summary>
        public bool IsDefault()
        {
            bool qEmpty = string.IsNullOrWhiteSpace(QueryText);
            bool visEmpty = string.IsNullOrWhiteSpace(Visibility);
            bool sortEmpty = string.IsNullOrWhiteSpace(Sort);
            bool catEmpty = Categories == null || Categories.Count == 0;
            bool typeEmpty = Types == null || Types.Count == 0;
            bool pageZero = Page == 0;

            return qEmpty && visEmpty && sortEmpty && catEmpty && typeEmpty && pageZero;
        }
    }

    /// <summary>
    /// Tab selection for the catalog (Experiences or Courses).
    /// </summary>
    private enum CatalogTab
    {
        Experiences,
        Courses
    }

    /// <summary>
    /// Types of views in the catalog navigation system.
    /// </summary>
    private enum View { CatalogMain, UserDescription, ExperienceDescription, CourseDescription }

    /// <summary>
    /// Represents the state of a view for navigation history purposes.
    /// </summary>
    private struct ViewState
    {
        public View view;
        public bool filtersVisible; // cache whether the filter panel is shown for this view
    }

    /// <summary>
    /// Query object for course(collection) searches parameters.
    /// </summary>
    [System.Serializable]
    public class CourseQuery
    {
        public string QueryText;
        public int Page;
        public string Visibility;
        public string Sort;
        public List<string> Categories;

        public bool IsDefault()
        {
            bool qEmpty = string.IsNullOrWhiteSpace(QueryText);
            bool visEmpty = string.IsNullOrWhiteSpace(Visibility);
            bool sortEmpty = string.IsNullOrWhiteSpace(Sort);
            bool catEmpty = Categories == null || Categories.Count == 0;
            bool pageZero = Page == 0;

            return qEmpty && visEmpty && sortEmpty && catEmpty && pageZero;
        }
    }

    // =====================================================================
    // Unity lifecycle
    // =====================================================================
    private void Awake()
    {
        // Only the first instance is kept. A second one destroys its whole GameObject, not just
        // this component.
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

        Instance = this;
    }

    private void Start()
    {
        // FIRST LOAD: open Experiences tab by default.
        OpenCatalog();
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
        if (filterDebounceCoroutine != null)
            filterDebounceCoroutine = null;
        if (currentLoadCoroutine != null)
            currentLoadCoroutine = null;

        // Clean up UI elements
        if (catalogContent != null)
        {
            for (int i = catalogContent.childCount - 1; i >= 0; i--)
                Destroy(catalogContent.GetChild(i).gameObject);
        }
        if (filtersContent != null)
        {
            for (int i = filtersContent.childCount - 1; i >= 0; i--)
                Destroy(filtersContent.GetChild(i).gameObject);
        }
        
        navHistory.Clear();
        CatalogImageManager.ClearAll();
        // Instance is cleared only when this object owns it, so destroying a duplicate does not
        // remove the live singleton.
        if (Instance == this)
            Instance = null;
    }

    // =====================================================================
    // Public API - open / open current tab & filter types
    // =====================================================================

    /// <summary>
    /// Opens the catalog to the Experiences tab and applies UI state.
    /// </summary>
    public void OpenCatalog()
    {
        OpenCatalogToTab(CatalogTab.Experiences, initialType: null);
    }

    /// <summary>
    /// Opens the catalog to the Experiences tab and optionally selects an experience type filter.
    /// </summary>
    /// <param name="initialType">Type name as defined in the type entries.</param>
    public void OpenCatalogExperiences(string initialType)
    {
        OpenCatalogToTab(CatalogTab.Experiences, initialType);
    }

    /// <summary>
    /// Backwards-compatible helper: opens the Experiences tab.
    /// </summary>
    public void OpenCatalogExperiences()
    {
        OpenCatalogToTab(CatalogTab.Experiences, initialType: null);
    }

    /// <summary>
    /// Opens the catalog to the Courses tab and applies course filter UI.
    /// </summary>
    public void OpenCatalogCourses()
    {
        OpenCatalogToTab(CatalogTab.Courses, initialType: null);
    }

    /// <summary>
    /// Shared open logic used by OpenCatalog / OpenCatalogExperiences* and tab switches.
    /// </summary>
    /// <param name="tab">Target tab to display.</param>
    /// <param name="initialType">
    /// Optional type name to preselect on the Experiences tab.
    /// </param>
    private void OpenCatalogToTab(CatalogTab tab, string initialType)
    {
        if (catalogGroup != null) catalogGroup.SetActive(true);
        if (filtersScrollView != null) filtersScrollView.SetActive(true);

        InitUIListeners();

        currentTab = tab;

        // 🔧 Only reset the filters THIS tab cares about.
        ResetFiltersForTabSwitch();

        // Show/hide type filter groups for this tab
        SetTypesFiltersForTab(tab);

        UpdateTabButtonStates();
        UpdateVisibilityDropdownForTab();
        UpdateSortDropdownForTab();

        // Apply tab-specific type filter (only used for experiences)
        if (!string.IsNullOrEmpty(initialType) && tab == CatalogTab.Experiences)
        {
            // The preselected toggle notifies its listener, which queues a debounced reload
            // alongside the direct ReloadLessonsFromUI below.
            if (!ApplyTypeToggleByName(initialType))
                Debug.Log($"[CatalogManager] Unknown initial type '{initialType}'.");
        }

        if (!filtersPopulated)
            StartCoroutine(PopulateFiltersCoroutine());

        // Opening always returns to the main view, and the history is cleared so that Back cannot
        // return to a page from an earlier session.
        navHistory.Clear();
        currentView = View.CatalogMain;
        ShowView(View.CatalogMain);

        switch (tab)
        {
            case CatalogTab.Experiences:
                // With no initial type, a null query gives the default public/top body. With a
                // type, the query is built from the UI.
                if (string.IsNullOrEmpty(initialType))
                    StartCoroutine(InitializeAndPopulateFirstPage());
                else
                    ReloadLessonsFromUI();  // type-only query
                break;

            case CatalogTab.Courses:
                ReloadCoursesFromUI();
                break;
        }
    }

    /// <summary>
    /// Closes the catalog (all catalog groups and description pages).
    /// </summary>
    public void CloseCatalog()
    {
        if (catalogGroup != null)
            catalogGroup.SetActive(false);

        if (experienceDescriptionPage != null)
            experienceDescriptionPage.SetActive(false);

        if (userDescriptionPage != null)
            userDescriptionPage.SetActive(false);

        if (courseDescriptionPage != null)
            courseDescriptionPage.SetActive(false);

        if (filtersScrollView != null)
            filtersScrollView.SetActive(false);
    }

    /// <summary>
    /// Function for shortcut button. Toggle the filter list open or closed.
    /// </summary>
    public void ToggleFiltersList(bool isOpen)
    {
        filtersScrollView.SetActive(isOpen);
    }

    // =====================================================================
    // Navigation: opening / closing description pages
    // =====================================================================

    /// <summary>
    /// Opens the user description page for a given creator id.
    /// </summary>
    /// <param name="userId">Creator / user unique identifier.</param>
    public void OpenUserDescriptionPage(string userId)
    {
        // The current view and filter panel state are pushed before hiding them, so CloseTop can
        // restore both.
        PushCurrentState();

        HideView(currentView);
        if (filtersScrollView != null)
            filtersScrollView.SetActive(false); 
        ShowView(View.UserDescription);
        currentView = View.UserDescription;

        userDescriptionPage.GetComponent<UserDescriptionPage>().SetUserId(userId);
    }

    /// <summary>
    /// Opens the experience description page for a given lesson id (without rating).
    /// </summary>
    /// <param name="lessonId">Lesson / experience unique identifier.</param>
    public void OpenEntryDescriptionPage(string lessonId)
    {
        OpenEntryDescriptionPageInternal(lessonId, null, null);
    }

    /// <summary>
    /// Opens the experience description page for a given lesson id with
    /// rating information that should be applied without waiting on the
    /// details endpoint to return rating fields.
    /// </summary>
    /// <param name="lessonId">Lesson / experience unique identifier.</param>
    /// <param name="rating">Catalog rating (0-5) if available.</param>
    /// <param name="ratingCount">Catalog rating count if available.</param>
    public void OpenEntryDescriptionPage(string lessonId, float? rating, int? ratingCount)
    {
        OpenEntryDescriptionPageInternal(lessonId, rating, ratingCount);
    }

    /// <summary>
    /// Opens the experience description page when launched from the user description page,
    /// and remembers that we should return to the user page on close (without rating).
    /// </summary>
    /// <param name="lessonId">Lesson / experience unique identifier.</param>
    public void OpenEntryDescriptionPageFromUser(string lessonId)
    {
        OpenEntryDescriptionPageInternal(lessonId, null, null);
    }

    /// <summary>
    /// Opens the experience description page from the user description page with
    /// rating information that should be applied without waiting on the details endpoint.
    /// </summary>
    /// <param name="lessonId">Lesson / experience unique identifier.</param>
    /// <param name="rating">Catalog rating (0-5) if available.</param>
    /// <param name="ratingCount">Catalog rating count if available.</param>
    public void OpenEntryDescriptionPageFromUser(string lessonId, float? rating, int? ratingCount)
    {
        OpenEntryDescriptionPageInternal(lessonId, rating, ratingCount);
    }

    /// <summary>
    /// Shared helper for opening the experience description page.
    /// </summary>
    /// <param name="lessonId">Lesson / experience unique identifier.</param>
    /// <param name="rating">Optional catalog rating.</param>
    /// <param name="ratingCount">Optional catalog rating count.</param>
    private void OpenEntryDescriptionPageInternal(string lessonId, float? rating, int? ratingCount)
    {
        PushCurrentState();

        HideView(currentView);
        ShowView(View.ExperienceDescription);
        currentView = View.ExperienceDescription;

        if (filtersScrollView != null)
            filtersScrollView.SetActive(false);

        var page = experienceDescriptionPage != null
            ? experienceDescriptionPage.GetComponent<ExperienceDescriptionPage>()
            : null;

        if (page != null)
        {
            page.SetLessonId(lessonId);

            if (rating.HasValue)
            {
                // ratingCount defaults to 0 when only a rating is passed.
                Debug.Log(string.Format("Setting catalog rating: {0}, {1}", rating.Value, ratingCount.GetValueOrDefault()));
                page.SetCatalogRating(rating.Value, ratingCount.GetValueOrDefault());
            }
            else
            {
                Debug.Log("No rating provided");

            }
                
        }
    }

    /// <summary>
    /// Handles closing the user description page and restoring previous context.
    /// </summary>
    public void CloseUserDescriptionPage()
    {
        CloseTop();
    }

    /// <summary>
    /// Closes the entry description page and returns to the computed previous view.
    /// </summary>
    public void CloseEntryDescriptionPage()
    {
        CloseTop();
    }

    /// <summary>
    /// Initiates loading & launching of the currently opened experience (lesson).
    /// </summary>
    public void PlayExperience()
    {
        var page = experienceDescriptionPage != null
            ? experienceDescriptionPage.GetComponent<ExperienceDescriptionPage>()
            : null;

        if (page == null)
        {
            Debug.LogWarning("[CatalogManager] Cannot play: ExperienceDescriptionPage not found");
            return;
        }

        string lessonId = page.CurrentLessonId;
        if (string.IsNullOrEmpty(lessonId))
        {
            Debug.LogWarning("[CatalogManager] Cannot play: No lesson ID available");
            return;
        }

        if (ExperienceDeserializer.Instance == null)
        {
            Debug.LogError("[CatalogManager] Cannot play: ExperienceManager instance not found");
            return;
        }

        // Kick off loading this experience.
        ExperienceDeserializer.Instance.StartRequestExperienceData(lessonId);
    }

    // =====================================================================
    // Tab switching (Experiences / Courses)
    // =====================================================================

    /// <summary>
    /// Switch the bottom tabs to Experiences and reload with experience-specific filters.
    /// </summary>
    public void SwitchToExperiencesTab()
    {
        if (currentTab == CatalogTab.Experiences)
            return;

        currentTab = CatalogTab.Experiences;

        // 🔧 Only reset the filters THIS tab cares about.
        ResetFiltersForTabSwitch();

        SetTypesFiltersForTab(currentTab);

        UpdateTabButtonStates();
        UpdateVisibilityDropdownForTab();
        UpdateSortDropdownForTab();
        ReloadLessonsFromUI();
    }

    /// <summary>
    /// Switch the bottom tabs to Courses and reload with course-specific filters.
    /// </summary>
    public void SwitchToCoursesTab()
    {
        if (currentTab == CatalogTab.Courses)
            return;

        currentTab = CatalogTab.Courses;

        // 🔧 Only reset the filters THIS tab cares about.
        ResetFiltersForTabSwitch();

        SetTypesFiltersForTab(currentTab);

        UpdateTabButtonStates();
        UpdateVisibilityDropdownForTab();
        UpdateSortDropdownForTab();
        ReloadCoursesFromUI();
    }

    /// <summary>
    /// Update interactable state of tab buttons based on the current tab.
    /// Disables the button for the active tab.
    /// </summary>
    private void UpdateTabButtonStates()
    {
        SetTabButtonInteractable(experiencesTabButton, currentTab != CatalogTab.Experiences);
        SetTabButtonInteractable(coursesTabButton, currentTab != CatalogTab.Courses);
    }

    /// <summary>
    /// Helper to toggle interactable on a tab button.
    /// </summary>
    private void SetTabButtonInteractable(Button button, bool interactable)
    {
        if (button != null)
            button.interactable = interactable;
    }

    /// <summary>
    /// Show only the type filter groups appropriate for the given tab.
    /// </summary>
    private void SetTypesFiltersForTab(CatalogTab tab)
    {
        SetTypeFilterGroupActive(typesFiltersExperiences, tab == CatalogTab.Experiences);
    }

    /// <summary>
    /// Enables/disables a list of GameObjects (type filter groups).
    /// </summary>
    private void SetTypeFilterGroupActive(List<GameObject> group, bool active)
    {
        if (group == null) return;

        foreach (var go in group)
        {
            if (go != null)
                go.SetActive(active);
        }
    }

    /// <summary>
    /// Update the "order" dropdown options for the current tab.
    /// Experiences use the options set in the inspector, Courses use 2 (A-Z, Z-A).
    /// </summary>
    private void UpdateSortDropdownForTab()
    {
        if (orderDropdown == null) return;

        // 🔧 Close / hide any open dropdown list for this control.
        if (orderDropdown.IsExpanded)
            orderDropdown.Hide();

        // Cache the Experiences items from the inspector once.
        if (cachedExperienceSortItems == null && orderDropdown.options.Count > 0)
        {
            cachedExperienceSortItems = new List<TMP_Dropdown.OptionData>();
            foreach (var option in orderDropdown.options)
            {
                // OptionData is copied rather than referenced, because ClearOptions on the Courses
                // tab would drop the originals.
                cachedExperienceSortItems.Add(new TMP_Dropdown.OptionData(option.text, option.image, Color.white));
            }
        }

        switch (currentTab)
        {
            case CatalogTab.Experiences:
                // Restore the cached option texts.
                if (cachedExperienceSortItems != null)
                {
                    orderDropdown.ClearOptions();

                    var texts = new List<string>(cachedExperienceSortItems.Count);
                    for (int i = 0; i < cachedExperienceSortItems.Count; i++)
                        texts.Add(cachedExperienceSortItems[i].text);

                    orderDropdown.AddOptions(texts);

                    // The value is set without notifying listeners, so that replacing the options
                    // does not trigger a reload by itself.
                    orderDropdown.SetValueWithoutNotify(0);
                }
                break;

            case CatalogTab.Courses:
                // Only A-Z / Z-A as supported by /api/v1/courses/search
                orderDropdown.ClearOptions();
                // These labels must match the case labels in GetSortFromDropdown.
                orderDropdown.AddOptions(new List<string>
                {
                    "A-Z",
                    "Z-A"
                });
                orderDropdown.SetValueWithoutNotify(0);
                break;
        }
    }

    /// <summary>
    /// Update the "visibility" dropdown options for the current tab.
    /// Experiences: Public / Organization / My Experiences
    /// Courses:     Public / Organization / My Courses
    /// </summary>
    private void UpdateVisibilityDropdownForTab()
    {
        if (groupDropdown == null) return;

        // 🔧 Close / hide any open dropdown list for this control.
        if (groupDropdown.IsExpanded)
            groupDropdown.Hide();

        // Cache experience items once, from whatever was in the inspector.
        if (cachedExperienceVisibilityItems == null && groupDropdown.options.Count > 0)
        {
            cachedExperienceVisibilityItems = new List<TMP_Dropdown.OptionData>();
            foreach (var option in groupDropdown.options)
            {
                cachedExperienceVisibilityItems.Add(new TMP_Dropdown.OptionData(option.text, option.image, Color.white));
            }
        }

        switch (currentTab)
        {
            case CatalogTab.Experiences:
                if (cachedExperienceVisibilityItems != null)
                {
                    groupDropdown.ClearOptions();

                    var texts = new List<string>(cachedExperienceVisibilityItems.Count);
                    for (int i = 0; i < cachedExperienceVisibilityItems.Count; i++)
                        texts.Add(cachedExperienceVisibilityItems[i].text);

                    groupDropdown.AddOptions(texts);
                    groupDropdown.SetValueWithoutNotify(0);
                }
                break;

            case CatalogTab.Courses:
                groupDropdown.ClearOptions();
                // These labels must match the case labels in GetVisibilityFromDropdown. "My
                // Courses" maps to private.
                groupDropdown.AddOptions(new List<string>
                {
                    "Public",
                    "Organization",
                    "My Courses"
                });
                groupDropdown.SetValueWithoutNotify(0);
                break;
        }
    }

    private void ResetFiltersForTabSwitch()
    {
        // Clear search text
        if (searchBar != null)
            searchBar.SetTextWithoutNotify("");

        // Reset visibility + sort to defaults (index 0)
        if (groupDropdown != null)
            groupDropdown.SetValueWithoutNotify(0);

        if (orderDropdown != null)
            orderDropdown.SetValueWithoutNotify(0);

        // Reset type + category toggles
        ClearAllTypeAndCategoryToggles();

        // Reset pagination
        currentPage = 0;
        maxPage = 0;
    }
    #region Course description

    public void OpenCourseDescriptionPage(string courseId, string creator, string creatorId, string creatorPfp)
    {
        PushCurrentState();

        HideView(currentView);
        ShowView(View.CourseDescription);
        currentView = View.CourseDescription;

        if (filtersScrollView != null)
            filtersScrollView.SetActive(false);

        // Reuse the same CourseDescriptionPage as CourseEntry buttons.
        var page = courseDescriptionPage != null
            ? courseDescriptionPage.GetComponent<CourseDescriptionPage>()
            : null;

        if (page != null)
        {
            page.SetCourseId(courseId,  creator, creatorId, creatorPfp);
        }
    }

    public void CloseCourseDescriptionPage()
    {
        CloseTop();
    }

    #endregion
    #region Page navigation         

    /// <summary>
    /// Closes the current view and restores the previous view from the navigation stack.
    /// </summary>
    public void CloseTop()
    {
        // With an empty history, the catalog main view is shown with the filter panel open.
        if (navHistory.Count == 0)
        {
            // Fallback (this shouldn’t normally happen).
            HideView(currentView);
            ShowView(View.CatalogMain);
            currentView = View.CatalogMain;

            if (filtersScrollView != null)
                filtersScrollView.SetActive(true);

            return;
        }

        var prev = navHistory.Pop();

        HideView(currentView);
        ShowView(prev.view);
        currentView = prev.view;

        if (filtersScrollView != null)
            filtersScrollView.SetActive(prev.filtersVisible);
    }
 
    /// <summary>
    /// Saves current view and UI state to navigation history before navigating away.
    /// </summary>
    private void PushCurrentState()
    {
        // Save UI that lives outside of “whole-view”
        bool filterVisible = filtersScrollView != null && filtersScrollView.activeSelf;

        navHistory.Push(new ViewState
        {
            view = currentView,
            filtersVisible = filterVisible
        });
    }

    /// <summary>
    /// Makes the specified view visible and hides all other views.
    /// </summary>
    /// <param name="v">The view to show.</param>
    private void ShowView(View v)
    {
        // Every view is hidden first, so exactly one view is left active whatever the previous
        // state was.
        if (mainGroup != null)     mainGroup.SetActive(false);
        if (experienceDescriptionPage != null) experienceDescriptionPage.SetActive(false);
        if (userDescriptionPage != null) userDescriptionPage.SetActive(false);
        if (courseDescriptionPage != null) courseDescriptionPage.SetActive(false);

        switch (v)
        {
            case View.CatalogMain:
                if (mainGroup != null) mainGroup.SetActive(true);
                break;
            case View.UserDescription:
                if (userDescriptionPage != null) userDescriptionPage.SetActive(true);
                break;
            case View.ExperienceDescription:
                if (experienceDescriptionPage != null) experienceDescriptionPage.SetActive(true);
                break;
            case View.CourseDescription:
                if (courseDescriptionPage != null) courseDescriptionPage.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Hides the specified view without showing another view.
    /// </summary>
    /// <param name="v">The view to hide.</param>
    private void HideView(View v)
    {
        switch (v)
        {
            case View.CatalogMain:
                if (mainGroup != null) mainGroup.SetActive(false);
                break;
            case View.UserDescription:
                if (userDescriptionPage != null) userDescriptionPage.SetActive(false);
                break;
            case View.ExperienceDescription:
                if (experienceDescriptionPage != null) experienceDescriptionPage.SetActive(false);
                break;
            case View.CourseDescription:
                if (courseDescriptionPage != null) courseDescriptionPage.SetActive(false);
                break;
        }
    }

    #endregion

    // =====================================================================
    // Catalog grid loading (lessons) + dynamic filters
    // =====================================================================
 
    /// <summary>
    /// First-load coroutine that triggers an initial paginated query.
    /// </summary>
    private IEnumerator InitializeAndPopulateFirstPage()
    {
        // Start an initial page-1 query (all lessons, first page)
        StartNewLoad(null);
        yield break;
    }

    /// <summary>
    /// Entry point for loading lessons with an optional custom query.
    /// </summary>
    /// <param name="query">Query payload or null for defaults.</param>
    public void LoadLessons(LessonQuery query = null)
    {
        StartNewLoad(query);
    }

    private IEnumerator LoadLessonsCoroutine(LessonQuery query, int expectedVersion)
    {
        isLoading = true;
        if (loadingSpinner != null)
            loadingSpinner.gameObject.SetActive(true);

        if (noResultsText != null)
            noResultsText.SetActive(false);

        // clear existing entries
        if (catalogContent != null)
        {
            // The old children are destroyed before the request is sent. Destroy is deferred to
            // the end of the frame, so childCount can still include them until then.
            for (int i = catalogContent.childCount - 1; i >= 0; i--)
                Destroy(catalogContent.GetChild(i).gameObject);
        }

        // ---- Build request (same body for Experiences and Courses menu) ----
        BuildRequest(query, out string method, out string url, out byte[] payload);

        var headers = new Dictionary<string, string>();
        headers["Authorization"] = "Bearer " + BrabeMex.Startup.VXRAccount.Instance.apiKey.token;

        // The key is the method, URL and exact payload text joined by newlines. Two queries
        // produce the same key only if their serialized bodies match byte for byte, including the
        // page number.
        string cacheKey = MakeCacheKey(method, url, payload);
        object response = null;

        // The cache is checked before any request is sent. On a hit the stored JObject is reused
        // as it is, and the version check below still applies.
        var useCache = TryGetCachedResponse(cacheKey, out response);
        if (!useCache)
        {
            // ask your SDK to do the request and give us JSON directly
            var task = BRATAREL.RestUtility.DispatchRequest(method, url, payload, headers, null, false);

            // wait for completion without blocking the main thread
            yield return new WaitUntil(() => task.IsCompleted);

            try
            {
                response = task.Result;
                // This line only runs after task.Result succeeds, so a faulted request never
                // enters the cache. AddResponseCache also ignores a null result.
                AddResponseCache(cacheKey, response);
            }
            catch (Exception e)
            {
                Debug.LogError("[CatalogManager] Request error: " + e.Message);
                if (loadingSpinner != null)
                    loadingSpinner.gameObject.SetActive(false);

                if (noResultsText != null)
                    noResultsText.SetActive(true);

                isLoading = false;
                yield break;
            }
        }

        // A response that arrives after a newer load began must not touch the grid or the page
        // counters; StartNewLoad and StartNewCourseLoad bump activeRequestVersion, so only the
        // latest request's version still matches here.
        if (expectedVersion != activeRequestVersion)
        {
            isLoading = false;
            yield break; // superseded by a newer request
        }

        // ---- Handle different response shapes ----
        JObject obj = response as JObject;

        // The paged shape is an object with page, max_page and results. A bare array is the
        // unpaged shape, which resets paging to a single page.
        if (obj != null)
        {
            // New /api/v1/lessons/search shape (same as courses/search)
            currentPage = SafeInt(obj["page"], 0);
            maxPage = SafeInt(obj["max_page"], 0);

            var results = obj["results"] as JArray;
            if (results != null)
            {
                // Entries are created 8 at a time with a frame yield between batches, which
                // spreads prefab instantiation over several frames. For a page of 30 results, that
                // is four batches over four frames.
                int createdThisFrame = 0;
                for (int i = 0; i < results.Count; i++)
                {
                    var item = results[i] as JObject;
                    if (item == null) continue;

                    CreateCatalogEntryFromJson(item);

                    createdThisFrame++;
                    if (createdThisFrame >= 8) // tune: 6–12 recommended
                    {
                        createdThisFrame = 0;
                        yield return null;
                    }
                }
            }
        }
        else
        {
            var arr = response as JArray;
            if (arr != null)
            {
                // Fallback for older list shape (no pagination metadata)
                    currentPage = 0;
                    maxPage = 0;

                    for (int i = 0; i < arr.Count; i++)
                    {
                        var item = arr[i] as JObject;
                        if (item == null) continue;

                        string id = item["id"]?.ToString();
                        string title = item["title"]?.ToString();
                        string username = item["username"]?.ToString();
                        string creator = !string.IsNullOrEmpty(username) ? username : item["creator"]?.ToString();

                        var data = new ExperienceEntry.Data
                        {
                            Id = id,
                            Title = title,
                            Creator = creator,
                            CreatorId = null,
                            Rating = 0f,
                            RatingCount = 0,
                            ImageUrl = null,
                            Description = string.Empty,
                            IsFeatured = false,
                            IsVxr = false
                        };

                        AddCatalogEntry(data);
                        
                    }
                

                }
        }

        // update no-results label
        if (noResultsText != null)
        {
            // This count runs after at least one frame has passed since the clear, so destroyed
            // entries are no longer counted. When nothing was created, the no-results label is
            // shown.
            bool hasEntries = catalogContent != null && catalogContent.childCount > 0;
            noResultsText.SetActive(!hasEntries);
        }

        UpdatePaginationUI();

        if (loadingSpinner != null)
            loadingSpinner.gameObject.SetActive(false);

        isLoading = false;
    }

    /// <summary>
    /// Lesson and course loads share currentLoadCoroutine and activeRequestVersion, so starting
    /// either one stops and supersedes the other. This is what keeps a tab switch from showing
    /// results from the old tab.
    /// </summary>
    private void StartNewLoad(LessonQuery query)
    {
        // 1) Stop any in-flight coroutine
        if (currentLoadCoroutine != null)
        {
            StopCoroutine(currentLoadCoroutine);
            currentLoadCoroutine = null;
        }

        // 2) Bump version – the old request now becomes "stale"
        activeRequestVersion++;
        // The version is captured before the coroutine starts. A later call bumps
        // activeRequestVersion, and the check after the await then drops this request's results.
        int myVersion = activeRequestVersion;

        // 3) Start the fresh request with this version
        currentLoadCoroutine = StartCoroutine(LoadLessonsCoroutine(query, myVersion));
    }

    private void ReloadCoursesFromUI()
    {
        CourseQuery query = BuildCourseQueryFromUI();
        query.Page = 0;
        StartNewCourseLoad(query);
    }

    // =====================================================================
    // Course search request
    // =====================================================================

    private void StartNewCourseLoad(CourseQuery query)
    {
        // 1) Stop any in-flight coroutine (reuses same slot as lesson load)
        if (currentLoadCoroutine != null)
        {
            StopCoroutine(currentLoadCoroutine);
            currentLoadCoroutine = null;
        }

        // 2) Bump version – the old request now becomes "stale"
        activeRequestVersion++;
        // The same version counter is used as for lessons, so a pending lesson request becomes
        // stale as soon as a course load starts, and the reverse also holds.
        int myVersion = activeRequestVersion;

        // 3) Start the fresh request with this version and course query
        currentLoadCoroutine = StartCoroutine(LoadCoursesCoroutine(query, myVersion));
    }

    private IEnumerator LoadCoursesCoroutine(CourseQuery query, int expectedVersion)
    {
        isLoading = true;
        if (loadingSpinner != null)
            loadingSpinner.SetActive(true);

        if (noResultsText != null)
            noResultsText.SetActive(false);

        // clear existing entries
        if (catalogContent != null)
        {
            for (int i = catalogContent.childCount - 1; i >= 0; i--)
                Destroy(catalogContent.GetChild(i).gameObject);
        }

        // ---- Build request for /api/v1/courses/search ----
        BuildCourseRequest(query, out string method, out string url, out byte[] payload);

        // ask your SDK to do the request and give us JSON directly
        var task = RestUtility.DispatchRequest(method, url, payload, null, null, false, false, true, null, null, null, true, true, true, null);

        // wait for completion without blocking the main thread
        yield return new WaitUntil(() => task.IsCompleted);
        object response = null;
        try
        {
            response = task.Result;
        }
        catch (Exception e)
        {
            Debug.LogError("[CatalogManager] Course request error: " + e.Message);
            if (loadingSpinner != null)
                loadingSpinner.SetActive(false);

            if (noResultsText != null)
                noResultsText.SetActive(true);

            isLoading = false;
            yield break;
        }
        // In the course path the version check comes after the error handling. A failed stale
        // request still shows the no-results label before it exits.
        if (expectedVersion != activeRequestVersion)
        {
            isLoading = false;
            yield break; // superseded by a newer request
        }

        // ---- Handle course search response shape ----
        var obj = response as JObject;
        if (obj != null)
        {
            currentPage = SafeInt(obj["page"], 0);
            maxPage = SafeInt(obj["max_page"], 0);

            var results = obj["results"] as JArray;
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    var item = results[i] as JObject;
                    if (item == null) continue;

                    CreateCourseEntryFromJson(item);
                }
            }
        }

        // update no-results label
        if (noResultsText != null)
        {
            bool hasEntries = catalogContent != null && catalogContent.childCount > 0;
            noResultsText.SetActive(!hasEntries);
        }

        UpdatePaginationUI();

        if (loadingSpinner != null)
            loadingSpinner.SetActive(false);

        isLoading = false;
    }

    private void CreateCourseEntryFromJson(JObject item)
    {
        if (courseEntryPrefab == null || catalogContent == null)
            return;

        string id = item["id"]?.ToString();
        string title = item["name"]?.ToString();           // course "name" == title
        string image = item["image"]?.ToString();         // thumbnail URL
        int lessonCount = SafeInt(item["lesson_count"], 0);
        string creator = item["creator"]?.ToString();
        string creatorId = item["creator_id"]?.ToString();
        string creatorPfp = item["creator_pfp"]?.ToString();
        bool isVxr = SafeBool(item["is_vxr"], false);

        var go = Instantiate(courseEntryPrefab, catalogContent);
        var entry = go.GetComponent<CourseEntry>();
        if (entry == null)
            return;

        var data = new CourseEntry.Data
        {
            Id = id,
            Title = title,
            Creator = creator,
            CreatorId = creatorId,
            CreatorPfp = creatorPfp,
            LessonCount = lessonCount,
            ImageUrl = image,
            IsVxr = isVxr
        };

        entry.Populate(data);

        // Load both the course image and the creator's profile picture onto the entry.
        StartCoroutine(LoadCourseEntryImages(entry, image, creatorPfp));
    }

    private IEnumerator LoadCourseEntryImages(CourseEntry entry, string imageUrl, string creatorPfpUrl)
    {
        // thumbnail image
        if (!string.IsNullOrEmpty(imageUrl))
        {
            var thumbTask = RestUtility.DispatchRequest("GET", imageUrl, null, null, null, false, true, true, null, null, null, true, true, false, null);
            yield return new WaitUntil(() => thumbTask.IsCompleted);

            // thumbTask.Result is read without a try block, so a faulted image request throws
            // inside this coroutine and ends it, and the profile picture is then skipped.
            var tex = thumbTask.Result as Texture2D;
            if (tex != null)
                entry.SetThumbnail(tex);
        }

        // creator profile picture
        if (!string.IsNullOrEmpty(creatorPfpUrl))
        {
            var pfpTask = RestUtility.DispatchRequest("GET", creatorPfpUrl, null, null, null, false, true, true, null, null, null, true, true, false, null);
            yield return new WaitUntil(() => pfpTask.IsCompleted);

            var tex = pfpTask.Result as Texture2D;
            // SetCreatorProfilePicture is called even when tex is null, whereas the thumbnail is
            // only set when a texture arrived.
            entry.SetCreatorProfilePicture(tex);
        }
    }

    private void BuildCourseRequest(CourseQuery query, out string method, out string url, out byte[] payload)
    {
        method = "POST";
        url = "https://api.peltevo.com/api/v1/courses/search";

        // Defaults are applied when fields are missing: empty q, visibility public and sort alpha.
        // A null query therefore requests page 0 of public courses in A-Z order.
        var root = new JObject
        {
            ["q"] = string.IsNullOrWhiteSpace(query?.QueryText) ? "" : query.QueryText,
            ["page"] = query != null ? query.Page : 0,
            ["visibility"] = string.IsNullOrWhiteSpace(query?.Visibility) ? "public" : query.Visibility,
            ["sort"] = string.IsNullOrWhiteSpace(query?.Sort) ? "alpha" : query.Sort
        };

        // categories and types are sent as a JSON-encoded string such as "[\"a\",\"b\"]" rather
        // than as a JSON array. The empty case is the string "[]", so the backend is given a
        // string value in both cases.
        string catArray = query?.Categories != null && query.Categories.Count > 0
            ? new JArray(query.Categories).ToString(Newtonsoft.Json.Formatting.None)
            : "[]";

        root["categories"] = catArray;

        payload = Encoding.UTF8.GetBytes(root.ToString());
    }

    private CourseQuery BuildCourseQueryFromUI()
    {
        var q = new CourseQuery();

        if (searchBar != null && !string.IsNullOrWhiteSpace(searchBar.InputFieldText))
            q.QueryText = searchBar.InputFieldText;
        else
            q.QueryText = ""; // empty search text, but still send request

        q.Visibility = GetVisibilityFromDropdown();
        q.Sort = GetSortFromDropdown();

        // Collect selected categories from the shared filter list
        foreach (var filter in filterSubCategories)
        {
            if (filter != null && filter.subCategoryToggle != null && filter.subCategoryToggle.isOn)
            {
                if (q.Categories == null) q.Categories = new List<string>();
                q.Categories.Add(filter.subCategoryName);
            }
        }
        // Note: types are not used for courses.
        return q;
    }
    #region Backend lesson grid calls

    /// <summary>
    /// Builds the HTTP request (lessons/search) for experiences.
    /// </summary>
    private void BuildRequest(LessonQuery query, out string method, out string url, out byte[] payload)
    {
        // === DEFAULT REQUEST → fixed public / top body ===
        if (query == null || query.IsDefault())
        {
            method = "POST";
            url = "https://api.peltevo.com/api/v1/lessons/search";

            var firstJson = new JObject
            {
                ["q"] = "",
                ["page"] = currentPage,      // ✅ Use pagination
                ["visibility"] = "public",   // Only public lessons
                ["sort"] = "top",            // Default
                ["categories"] = "[]",       // empty
                ["types"] = "[]"             // empty
            };

            payload = Encoding.UTF8.GetBytes(firstJson.ToString());
            return;
        }


        // === FILTERED REQUESTS → build from the query ===

        method = "POST";
        url = "https://api.peltevo.com/api/v1/lessons/search";

        var queryJson = new JObject();


        queryJson["q"] = string.IsNullOrWhiteSpace(query.QueryText) ? "" : query.QueryText;
        queryJson["page"] = query.Page;

        // Visibility is left out when the dropdown label has no mapping, unlike the course
        // request, which falls back to public.
        if (!string.IsNullOrWhiteSpace(query.Visibility))
            queryJson["visibility"] = query.Visibility;

        // sort = "top", "new", etc.
        queryJson["sort"] = string.IsNullOrWhiteSpace(query.Sort) ? "top" : query.Sort;



        // categories / types as JSON arrays
        string catArray = query.Categories != null && query.Categories.Count > 0
            ? new JArray(query.Categories).ToString(Newtonsoft.Json.Formatting.None)
            : "[]";
        string typeArray = query.Types != null && query.Types.Count > 0
            ? new JArray(query.Types).ToString(Newtonsoft.Json.Formatting.None)
            : "[]";

        queryJson["categories"] = catArray;
        queryJson["types"] = typeArray;

        payload = Encoding.UTF8.GetBytes(queryJson.ToString());
    }

    #endregion
    /// <summary>
    /// Builds a catalog entry prefab instance from a generic JSON object.
    /// Sets up metadata, handles pfp images and entry thumbnail.
    /// </summary>
    /// <param name="item">Serialized lesson/experience from the API.</param>
    private void CreateCatalogEntryFromJson(JObject item)
    {
        if (experienceEntryPrefab == null || catalogContent == null)
            return;

        string id = item["id"]?.ToString();
        // new API uses "name" as the main title, older shapes may have "title"
        string title = item["name"]?.ToString();
        if (string.IsNullOrEmpty(title))
            title = item["title"]?.ToString();

        string creator = item["creator"]?.ToString();
        string creatorId = item["creator_id"]?.ToString();
        bool isFeatured = SafeBool(item["featured"], false);
        bool isVxr = SafeBool(item["is_vxr"], false);
        string image = item["image"]?.ToString();
        string creatorPfp = item["creator_pfp"]?.ToString();

        // optional rating fields (safe even if missing from this endpoint)
        float rating = SafeFloat(item["rating"], 0f);
        int ratingCount = SafeInt(item["rating_count"], 0);

        var go = Instantiate(experienceEntryPrefab, catalogContent);
        var entry = go.GetComponent<ExperienceEntry>();
        if (entry == null)
            return;

        var data = new ExperienceEntry.Data
        {
            Id = id,
            Title = title,
            Creator = creator,
            CreatorId = creatorId,
            Rating = rating,
            RatingCount = ratingCount,
            ImageUrl = image,
            Description = string.Empty,
            IsFeatured = isFeatured,
            IsVxr = isVxr
        };

        entry.Populate(data);

        // kick off async image loading
        StartCoroutine(LoadEntryImages(entry, image, creatorPfp, creator));
    }

    /// <summary>
    /// Adds a fully populated catalog entry prefab to the list.
    /// </summary>
    /// <param name="data">Details for name, rating, description and images.</param>
    private void AddCatalogEntry(ExperienceEntry.Data data)
    {
        if (experienceEntryPrefab == null || catalogContent == null)
            return;

        var go = Instantiate(experienceEntryPrefab, catalogContent);
        var entry = go.GetComponent<ExperienceEntry>();
        if (entry == null)
            return;

        entry.Populate(data);
    }

    /// <summary>
    /// Coroutine that fetches thumbnail and profile images for a catalog entry
    /// via cache or web. Updates the UI as textures are loaded.
    /// </summary>
    private IEnumerator LoadEntryImages(ExperienceEntry entry, string imageUrl, string creatorPfpUrl, string creatorName)
    {
        // Thumbnail image
        if (!string.IsNullOrEmpty(imageUrl))
        {
            bool done = false; 
            yield return CatalogImageManager.LoadTexture(imageUrl, tex =>
            {
                entry.SetThumbnail(tex);
                done = true;
            });
            // The wait continues one more frame if the callback has not yet run after LoadTexture
            // yields.
            if (!done) yield return null;
        }

        // Creator profile picture (and optional creator name)
        if (!string.IsNullOrEmpty(creatorPfpUrl))
        {
            bool done = false;

            yield return CatalogImageManager.LoadTexture(creatorPfpUrl, tex =>
            {
                entry.SetCreator(creatorName ?? string.Empty, tex);
                done = true;
            });

            if (!done) yield return null;
        }
        else
        {
            // The creator name is still set when there is no profile picture URL, with no image.
            entry.SetCreator(creatorName ?? string.Empty, null);
        }
    }

    /// <summary>
    /// Coroutine to load/populate main filter categories based on backend response.
    /// </summary>
    private IEnumerator PopulateFiltersCoroutine()
    {
        if (filtersContent == null || categoryLabelPrefab == null || subCategoryFilterPrefab == null)
            yield break;

        // The list is cleared before the request is sent. While categories load, category filters
        // contribute nothing to queries.
        filterSubCategories.Clear();

        string url = "https://api.peltevo.com/api/v1/lessons/categories";

        var headers = new Dictionary<string, string>
        {
            ["Authorization"] = "Bearer " + BrabeMex.Startup.VXRAccount.Instance.apiKey.token
        };
        var task = BRATAREL.RestUtility.DispatchRequest("GET", url, null, headers);
        yield return new WaitUntil(() => task.IsCompleted);

        // A faulted request throws when Result is read, and the coroutine then ends without
        // setting filtersPopulated. The next open retries, which may duplicate any labels already
        // instantiated.
        var root = task.Result as JObject;
        if (root == null)
        {
            Debug.LogWarning("[CatalogManager] Categories response is not an object.");
            yield break;
        }

        // Each top-level property is a category with a display name and an items object. In items,
        // each key becomes the backend category code and each value becomes the displayed label.
        foreach (var prop in root.Properties())
        {
            var categoryObj = prop.Value as JObject;
            if (categoryObj == null)
            {
                Debug.LogWarning($"[CatalogManager] Category value for key '{prop.Name}' is not an object.");
                continue;
            }

            string categoryName = categoryObj["name"]?.Value<string>();

            //  Instantiate label and manually set its text
            var labelGO = Instantiate(categoryLabelPrefab, filtersContent);
            var label = labelGO.GetComponent<CategoryLabel>();
            if (label != null)
            {
                label.categoryName = categoryName;

                if (label.categoryText != null)
                {
                    label.categoryText.text = categoryName ?? string.Empty;
                }
                else
                {
                    var tmp = labelGO.GetComponentInChildren<TMP_Text>(true);
                    if (tmp != null)
                        tmp.text = categoryName ?? string.Empty;
                    else
                        Debug.LogWarning("[CatalogManager] No text component found on CategoryLabel prefab.");
                }
            }

            // Subcategories
            var items = categoryObj["items"] as JObject;
            if (items == null) continue;

            foreach (var kv in items.Properties())
            {
                string subName = kv.Name;
                string subDisplay = kv.Value?.Value<string>();

                //  Instantiate filter and manually set its text + wire toggle
                var subGO = Instantiate(subCategoryFilterPrefab, filtersContent);
                var filter = subGO.GetComponent<SubCategoryFilter>();
                if (filter == null) continue;

                // subCategoryName is the code sent in categories, while subDisplay is only the
                // label shown.
                filter.subCategoryName = subName;

                if (filter.subCategoryText != null)
                {
                    filter.subCategoryText.text = subDisplay ?? string.Empty;
                }
                else
                {
                    var tmp = subGO.GetComponentInChildren<TMP_Text>(true);
                    if (tmp != null)
                        tmp.text = subDisplay ?? string.Empty;
                    else
                        Debug.LogWarning("[CatalogManager] No text component found on SubCategoryFilter prefab.");
                }

                if (filter.subCategoryToggle != null)
                {
                    // The toggle is set off before the listener is added, so populating filters
                    // does not trigger a reload.
                    filter.subCategoryToggle.isOn = false;
                    filter.subCategoryToggle.onValueChanged.AddListener(_ =>
                    {
                        OnFiltersChanged();
                    });
                }

                filterSubCategories.Add(filter);
            }
        }

        filtersPopulated = true;
    }

    /// <summary>
    /// Clears all type and category filter toggles in the UI.
    /// </summary>
    private void ClearAllTypeAndCategoryToggles()
    {
        // Type toggles
        if (typeEntries != null)
        {
            foreach (var t in typeEntries)
            {
                // Setting isOn here raises onValueChanged once listeners are hooked, which queues
                // a debounced reload. The direct reload that follows cancels it only if the
                // debounce coroutine is stopped first.
                if (t != null && t.typeToggle != null)
                    t.typeToggle.isOn = false;
            }
        }

        // Category toggles (SubCategoryFilter)
        if (filtersContent != null)
        {
            // Toggles are found from the hierarchy here, while queries read filterSubCategories.
            // Both cover the same instantiated filters once population is done.
            var allSubs = filtersContent.GetComponentsInChildren<SubCategoryFilter>(includeInactive: true);
            if (allSubs != null)
            {
                foreach (var sc in allSubs)
                {
                    if (sc != null && sc.subCategoryToggle != null)
                        sc.subCategoryToggle.isOn = false;
                }
            }
        }
    }

    /// <summary>
    /// Sets a single "type" toggle for UI-based filtering by name.
    /// </summary>
    /// <returns>True if toggle was found and set, false otherwise.</returns>
    private bool ApplyTypeToggleByName(string typeName)
    {
        if (typeEntries == null) return false;

        foreach (var t in typeEntries)
        {
            if (t == null || t.typeToggle == null) continue;
            if (t.typeName == typeName)
            {
                t.typeToggle.isOn = true;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Registers UI listeners for search, dropdowns, toggles, and paging.
    /// </summary>
    private void InitUIListeners()
    {
        // The listeners are added once only. OpenCatalogToTab runs on every open, and each extra
        // registration would trigger another reload per change.
        if (uiEventsHooked) return;
        uiEventsHooked = true;

        if (searchBar != null)
        {
            searchBar.onValueChanged.AddListener(_ =>
            {
                OnFiltersChanged();
            });
        }

        if (groupDropdown != null)
        {
            groupDropdown.onValueChanged.AddListener(_ =>
            {
                OnFiltersChanged();
            });
        }

        if (orderDropdown != null)
        {
            orderDropdown.onValueChanged.AddListener(_ =>
            {
                OnFiltersChanged();
            });
        }

        if (typeEntries != null)
        {
            foreach (var t in typeEntries)
            {
                if (t != null && t.typeToggle != null)
                {
                    t.typeToggle.onValueChanged.AddListener(_ => { OnFiltersChanged(); });
                }
            }
        }

        if (pagePrevButton != null)
            pagePrevButton.onClick.AddListener(OnPrevPageClicked);

        if (pageNextButton != null)
            pageNextButton.onClick.AddListener(OnNextPageClicked);
    }

    /// <summary>
    /// Each change restarts the debounce timer. Typing several characters within
    /// filterDebounceSeconds (0.2 s by default) sends one reload after the last keystroke.
    /// </summary>
    private void OnFiltersChanged()
    {
        if (filterDebounceCoroutine != null)
        {
            StopCoroutine(filterDebounceCoroutine);
            filterDebounceCoroutine = null;
        }
        filterDebounceCoroutine = StartCoroutine(DebouncedReload());
    }

    private IEnumerator DebouncedReload()
    {
        // A delay of 0 or less reloads on the next coroutine step, without waiting.
        if (filterDebounceSeconds > 0f)
            yield return new WaitForSeconds(filterDebounceSeconds);

        if (currentTab == CatalogTab.Courses)
            ReloadCoursesFromUI();
        else
            ReloadLessonsFromUI();
    }

    /// <summary>
    /// Rebuilds the lesson search request from current UI state and reloads results.
    /// </summary>
    private void ReloadLessonsFromUI()
    {
        LessonQuery query = BuildLessonQueryFromUI();

        // Selection should always start at first page
        query.Page = 0;

        StartNewLoad(query);
    }

    /// <summary>
    /// Returns the selected visibility code from the dropdown, if any.
    /// </summary>
    /// <returns>Visibility string (e.g., "public", "group", "private") or null.</returns>
    private string GetVisibilityFromDropdown()
    {
        if (groupDropdown == null)
            return null;

        // The dropdown label is read and mapped to a backend code, so these strings must match the
        // option texts exactly after trimming. An unknown label returns null. groupDropdown.value
        // is used as an index, so an empty options list would throw here.
        string label = groupDropdown.options[groupDropdown.value].text?.Trim();

        switch (label)
        {
            case "Public":
                return "public";
            case "Organization":
                return "group";
            case "My Experiences":
            case "My Courses":
                return "private";
            default:
                return null;
        }
    }

    /// <summary>
    /// Get sort parameter from the dropdown (backend-facing code).
    /// </summary>
    private string GetSortFromDropdown()
    {
        if (orderDropdown == null)
            return null;

        // Sort codes come from the visible label text. A label added in the inspector without a
        // case here is sent as null and falls back to the request's default sort.
        string label = orderDropdown.options[orderDropdown.value].text?.Trim();

        switch (label)
        {
            // Shared criteria
            case "A-Z": return "alpha";
            case "Z-A": return "invalpha";

            // Experiences-only
            case "New": return "new";
            case "Top Rated": return "top";

            default:
                return null;
        }
    }

    /// <summary>
    /// Integers, and strings that parse as integers, are returned. Every other token type returns
    /// the fallback. An integer outside the int range makes Value&lt;int&gt; throw.
    /// </summary>
    private static int SafeInt(JToken token, int fallback)
    {
        if (token == null || token.Type == JTokenType.Null)
            return fallback;

        if (token.Type == JTokenType.Integer)
            return token.Value<int>();

        int parsed;
        if (token.Type == JTokenType.String && int.TryParse(token.ToString(), out parsed))
            return parsed;

        return fallback; // catches Undefined / Null / anything weird
    }

    /// <summary>
    /// Strings are parsed with the invariant culture, so "4.5" reads the same on any device locale.
    /// </summary>
    private static float SafeFloat(JToken token, float fallback)
    {
        if (token == null || token.Type == JTokenType.Null)
            return fallback;

        if (token.Type == JTokenType.Float || token.Type == JTokenType.Integer)
            return token.Value<float>();

        float parsed;
        if (token.Type == JTokenType.String &&
            float.TryParse(token.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
            return parsed;

        return fallback;
    }

    /// <summary>
    /// A nonzero integer is read as true, so 1 and 0 work as flags. Strings parse only as "true" or
    /// "false", ignoring case.
    /// </summary>
    private static bool SafeBool(JToken token, bool fallback)
    {
        if (token == null || token.Type == JTokenType.Null)
            return fallback;

        if (token.Type == JTokenType.Boolean)
            return token.Value<bool>();

        if (token.Type == JTokenType.Integer)
            return token.Value<int>() != 0;

        bool parsed;
        if (token.Type == JTokenType.String && bool.TryParse(token.ToString(), out parsed))
            return parsed;

        return fallback; // don't explode on Undefined/weird values
    }

    /// <summary>
    /// Construct a lesson search query from current UI state (experiences).
    /// </summary>
    private LessonQuery BuildLessonQueryFromUI()
    {
        var q = new LessonQuery();

        if (searchBar != null && !string.IsNullOrWhiteSpace(searchBar.InputFieldText))
            q.QueryText = searchBar.InputFieldText;
        else
            q.QueryText = ""; // empty search text, but still send request

        q.Visibility = GetVisibilityFromDropdown();
        q.Sort = GetSortFromDropdown();

        // Collect selected categories from filterSubCategories
        foreach (var filter in filterSubCategories)
        {
            if (filter != null && filter.subCategoryToggle != null && filter.subCategoryToggle.isOn)
            {
                if (q.Categories == null) q.Categories = new List<string>();
                q.Categories.Add(filter.subCategoryName);
            }
        }

        // Collect selected type toggles into q.Types
        if (typeEntries != null)
        {
            foreach (var t in typeEntries)
            {
                if (t != null && t.typeToggle != null && t.typeToggle.isOn && !string.IsNullOrEmpty(t.typeName))
                {
                    if (q.Types == null) q.Types = new List<string>();

                    // Map UI label -> backend type code
                    string uiType = t.typeName;

                    // The UI type names are mapped to backend codes case-insensitively. Any other
                    // name is sent as it is.
                    if (string.Equals(uiType, "Lessons", StringComparison.OrdinalIgnoreCase))
                    {
                        q.Types.Add("lesson");      // ← backend expects "lesson"
                    }
                    else if (string.Equals(uiType, "Scenarios", StringComparison.OrdinalIgnoreCase))
                    {
                        q.Types.Add("conversation"); // ← backend expects "conversation"
                    }
                    else
                    {
                        // Unknown label – just send whatever name we have.
                        q.Types.Add(uiType);
                    }
                }
            }
        }
        return q;
    }

    private void OnPrevPageClicked()
    {
        if (isLoading) return;
        // Paging is ignored while a load runs, because currentPage and maxPage are only final
        // after the response is applied.
        if (currentPage <= 0) return;

        int targetPage = currentPage - 1;

        if (currentTab == CatalogTab.Courses)
        {
            var courseQuery = BuildCourseQueryFromUI();
            courseQuery.Page = targetPage;
            StartNewCourseLoad(courseQuery);
            return;
        }

        var query = BuildLessonQueryFromUI();
        query.Page = targetPage;

        StartNewLoad(query);
    }

    private void OnNextPageClicked()
    {
        if (isLoading) return;
        // maxPage is a 0-based index, so Next is allowed while currentPage < maxPage.
        if (currentPage >= maxPage) return;

        int targetPage = currentPage + 1;

        if (currentTab == CatalogTab.Courses)
        {
            var courseQuery = BuildCourseQueryFromUI();
            courseQuery.Page = targetPage;
            StartNewCourseLoad(courseQuery);
            return;
        }

        var query = BuildLessonQueryFromUI();
        query.Page = targetPage;

        StartNewLoad(query);
    }

    private void UpdatePaginationUI()
    {
        if (pageText != null)
        {
            // Page and max_page arrive 0-based. A response with page 0 and max_page 2 shows "Page
            // 1 of 3".
            int displayCurrent = currentPage + 1;  // 0-based to 1-based
            int displayMax = maxPage + 1;           // 0-based to 1-based
            pageText.text = $"Page {displayCurrent} of {displayMax}";
        }

        if (pagePrevButton != null)
            pagePrevButton.interactable = currentPage > 0;

        if (pageNextButton != null)
            pageNextButton.interactable = currentPage < maxPage;
    }

    // =====================================================================
    // Response cache helpers
    // =====================================================================
    private string MakeCacheKey(string method, string url, byte[] payload)
    {
        // Cache should include method, URL, and exact request payload JSON
        return $"{method}\n{url}\n{(payload != null ? System.Text.Encoding.UTF8.GetString(payload) : string.Empty)}";
    }

    private bool TryGetCachedResponse(string key, out object data)
    {
        if (string.IsNullOrEmpty(key))
        {
            data = null;
            return false;
        }

        if (responseCache.TryGetValue(key, out var cached))
        {
            // Move-to-front (LRU)
            var node = responseOrder.Find(key);
            if (node != null)
            {
                responseOrder.Remove(node);
                responseOrder.AddFirst(node);
            }
            data = cached;
            return true;
        }

        data = null;
        return false;
    }

    private void AddResponseCache(string key, object value)
    {
        if (string.IsNullOrEmpty(key) || value == null)
            return;

        if (!responseCache.ContainsKey(key))
        {
            // New insert - push to front and enforce capacity
            responseCache[key] = value;
            responseOrder.AddFirst(key);

            // This is LRU eviction: responseOrder keeps the most recently used key at the front,
            // and keys are removed from the back until the count is within capacity. With capacity
            // 16, the 17th distinct query evicts the least recently used one. A capacity of 0 or
            // less empties the cache right after each insert.
            while (responseCache.Count > responseCacheCapacity)
            {
                var last = responseOrder.Last;
                if (last == null) break;
                responseOrder.RemoveLast();
                responseCache.Remove(last.Value);
            }
        }
        else
        {
            // Replace existing and mark as most recently used
            responseCache[key] = value;
            var node = responseOrder.Find(key);
            if (node != null)
            {
                responseOrder.Remove(node);
            }
            // The existing node is removed and a new node is added at the front, so each key keeps
            // exactly one entry in responseOrder.
            responseOrder.AddFirst(key);
        }
    }
}
