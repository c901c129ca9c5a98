/*
 * Drives a paged sidebar UI by flattening every sidebar entry's valid children into one ordered
 * page list. Sidebar click events, the next/previous buttons and the index-based public calls all
 * end in OpenNavIndex. That method closes all entries, opens the chosen child and activates its
 * page, records the position in currentNavIndex, then updates the translated subheader, the button
 * states and the layout. currentNavIndex stays -1 until the first page opens. Awake must build the
 * list and subscribe before Start opens the starting page.
 */
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using VXRL.Translations.Runtime;

public class LVEUI : MonoBehaviour
{
    /// <summary>
    /// Only its length is read, in RefreshSubheader, where it caps which entry indices can get a
    /// subheader.
    /// </summary>
    [SerializeField] private string[] entrySubheaderNames =
{
    "Introduction",
    "Scenario 1: The Broken Camera",
    "Scenario 2: AC/DC",
    "Scenario 3: The Bad Jack"
};

    /// <summary>
    /// Translation keys in the same order as sidebarEntries, so entry i is given key i.
    /// </summary>
    [SerializeField] private string[] entrySubheaderKeys =
    {
    "Introduction",
    "Scenario 1: The Broken Camera",
    "Scenario 2: AC/DC",
    "Scenario 3: The Bad Jack"
};

    [Header("Subheader")]
    [SerializeField] private TMP_Text subheaderText;

    /// <summary>
    /// Parent entries in display order; this order sets both the navigation order and the meaning
    /// of every numeric entry index used below.
    /// </summary>
    [SerializeField] private LVESidebarEntry[] sidebarEntries;

    [SerializeField] private Button nextButton;
    [SerializeField] private Button previousButton;

    [Header("Startup")]
    [SerializeField] private int startingEntryIndex = 0;
    [SerializeField] private int startingSubEntryIndex = 0;

    [Header("Audio")]
    [SerializeField] private AudioSource interactionAudio;
    [SerializeField] private bool playInteractionAudioOnStartup = false;

    [Header("Layout Refresh")]
    [Tooltip("Usually the Scroll View Content RectTransform. This should be the object with the VerticalLayoutGroup / ContentSizeFitter.")]
    [SerializeField] private RectTransform scrollContentRoot;

    [Tooltip("Optional. If left empty, this will be found from the parent Canvas.")]
    [SerializeField] private Canvas rootCanvas;

    [Tooltip("Useful for builds, where newly enabled layout elements may not have their final size until the next frame.")]
    [SerializeField] private bool refreshLayoutAgainNextFrame = true;

    /// <summary>
    /// Pages in navigation order: all valid children of entry 0, then those of entry 1, and so on.
    /// It is built once in Awake, so children added later cannot be reached.
    /// </summary>
    private readonly System.Collections.Generic.List<PageNavItem> navItems =
        new System.Collections.Generic.List<PageNavItem>();

    /// <summary>
    /// Index into navItems of the open page; -1 means none has been opened yet, which disables both
    /// buttons and affects whether audio plays.
    /// </summary>
    private int currentNavIndex = -1;

    /// <summary>
    /// Sorted deepest first by CacheLayoutRefreshers, so children are resized before the parents
    /// that fit around them.
    /// </summary>
    private FitRectHeightToChildren[] cachedHeightFitters;
    private Coroutine refreshLayoutRoutine;

    /// <summary>
    /// Pairs a child with its parent and copies the child's Page when it is constructed.
    /// </summary>
    private struct PageNavItem
    {
        public LVESidebarEntry Parent;
        public LVEChildSidebarEntry Child;
        public LVEUIPage Page;

        public PageNavItem(LVESidebarEntry parent, LVEChildSidebarEntry child)
        {
            Parent = parent;
            Child = child;
            Page = child.Page;
        }
    }

    /// <summary>
    /// The order matters: the list and caches must exist before anything opens. CloseAllEntries
    /// hides everything so Start leaves exactly one page showing. RefreshNavButtons runs with index
    /// -1, which disables both buttons.
    /// </summary>
    private void Awake()
    {
        BuildNavItems();
        CacheLayoutRefreshers();
        SubscribeToSidebarEntries();

        if (nextButton != null)
        {
            nextButton.onClick.AddListener(NextPage);
        }

        if (previousButton != null)
        {
            previousButton.onClick.AddListener(PreviousPage);
        }

        CloseAllEntries();
        RefreshNavButtons();
    }

    private void Start()
    {
        // If the starting indices are out of range or point to a child without a page, nothing
        // opens and both buttons stay disabled.
        OpenSubEntry(startingEntryIndex, startingSubEntryIndex);
    }

    private void OnDestroy()
    {
        // Mirrors Awake so destroyed sidebar entries or buttons keep no reference back to this
        // object.
        UnsubscribeFromSidebarEntries();

        if (nextButton != null)
        {
            nextButton.onClick.RemoveListener(NextPage);
        }

        if (previousButton != null)
        {
            previousButton.onClick.RemoveListener(PreviousPage);
        }

        if (refreshLayoutRoutine != null)
        {
            StopCoroutine(refreshLayoutRoutine);
            refreshLayoutRoutine = null;
        }
    }

    /// <summary>
    /// Skips null entries and any child that IsValidChild rejects, so navIndex positions count only
    /// pages that can be shown.
    /// </summary>
    private void BuildNavItems()
    {
        navItems.Clear();

        if (sidebarEntries == null)
            return;

        foreach (LVESidebarEntry entry in sidebarEntries)
        {
            if (entry == null)
                continue;

            foreach (LVEChildSidebarEntry child in entry.ChildEntries)
            {
                if (!IsValidChild(child))
                    continue;

                navItems.Add(new PageNavItem(entry, child));
            }
        }
    }

    private void SubscribeToSidebarEntries()
    {
        if (sidebarEntries == null)
            return;

        foreach (LVESidebarEntry entry in sidebarEntries)
        {
            if (entry != null)
            {
                entry.OnPageOpenRequest += RequestOpenPage;
            }
        }
    }

    private void UnsubscribeFromSidebarEntries()
    {
        if (sidebarEntries == null)
            return;

        foreach (LVESidebarEntry entry in sidebarEntries)
        {
            if (entry != null)
            {
                entry.OnPageOpenRequest -= RequestOpenPage;
            }
        }
    }

    /// <summary>
    /// Handler for a click in the sidebar; it goes through the same lookup as the numeric calls.
    /// </summary>
    private void RequestOpenPage(LVESidebarEntry parentEntry, LVEChildSidebarEntry childEntry)
    {
        OpenSubEntry(parentEntry, childEntry);
    }

    /// <summary>
    /// Opens the child that the entry reports as its first valid one. It does nothing for a bad
    /// index or an entry with no such child.
    /// </summary>
    public void OpenEntry(int entryIndex)
    {
        if (!TryGetEntry(entryIndex, out LVESidebarEntry entry))
            return;

        LVEChildSidebarEntry firstChild = entry.GetFirstValidChild();

        if (firstChild == null)
            return;

        OpenSubEntry(entry, firstChild);
    }

    public void OpenSubEntry(int entryIndex, int subEntryIndex)
    {
        if (!TryGetEntry(entryIndex, out LVESidebarEntry entry))
            return;

        if (!TryGetSubEntry(entry, subEntryIndex, out LVEChildSidebarEntry child))
            return;

        OpenSubEntry(entry, child);
    }

    /// <summary>
    /// Index 1 is the second element of sidebarEntries, which the default subheader keys label as
    /// Scenario 1.
    /// </summary>
    public void OpenScenarioOneSubEntry(int subEntryIndex)
    {
        OpenSubEntry(1, subEntryIndex);
    }

    public void OpenFinalScenarioOneSubEntry()
    {
        OpenFinalSubEntry(1);
    }

    /// <summary>
    /// Walks the children from the end and opens the last one that has a page; for children [A, B
    /// without a page, null] it opens A.
    /// </summary>
    public void OpenFinalSubEntry(int entryIndex)
    {
        if (!TryGetEntry(entryIndex, out LVESidebarEntry entry))
            return;

        if (entry.ChildEntries == null || entry.ChildEntries.Length == 0)
            return;

        for (int i = entry.ChildEntries.Length - 1; i >= 0; i--)
        {
            LVEChildSidebarEntry child = entry.ChildEntries[i];

            if (!IsValidChild(child))
                continue;

            OpenSubEntry(entry, child);
            return;
        }
    }

    public void OpenNextScenarioOneSubEntry()
    {
        OpenNextSubEntry(1);
    }

    public void OpenNextScenarioTwoSubEntry()
    {
        OpenNextSubEntry(2);
    }

    public void OpenNextScenarioThreeSubEntry()
    {
        OpenNextSubEntry(3);
    }

    /// <summary>
    /// Moves forward only inside the given entry. If no page is open yet, it opens that entry's
    /// first child. It does nothing if the current page belongs to another entry or the next page
    /// does. Example: with pages [E1:a, E1:b, E2:c] and current 1, OpenNextSubEntry for E1 looks at
    /// 2, finds parent E2 and stops.
    /// </summary>
    public void OpenNextSubEntry(int entryIndex)
    {
        if (!TryGetEntry(entryIndex, out LVESidebarEntry entry))
            return;

        if (currentNavIndex < 0)
        {
            OpenEntry(entryIndex);
            return;
        }

        if (navItems[currentNavIndex].Parent != entry)
            return;

        int nextIndex = currentNavIndex + 1;

        if (nextIndex < 0 || nextIndex >= navItems.Count)
            return;

        if (navItems[nextIndex].Parent != entry)
            return;

        OpenNavIndex(nextIndex);
    }

    /// <summary>
    /// Finds the pair's position by search; a child whose parent is not in sidebarEntries has no
    /// position and is ignored.
    /// </summary>
    public void OpenSubEntry(LVESidebarEntry entry, LVEChildSidebarEntry child)
    {
        if (entry == null)
            return;

        if (!IsValidChild(child))
            return;

        int navIndex = FindNavIndex(entry, child);

        if (navIndex < 0)
            return;

        OpenNavIndex(navIndex);
    }

    /// <summary>
    /// At the last page the index is out of range and OpenNavIndex ignores it. From -1 this opens
    /// page 0.
    /// </summary>
    private void NextPage()
    {
        OpenNavIndex(currentNavIndex + 1);
    }

    /// <summary>
    /// At page 0 or with nothing open, the result is negative and ignored.
    /// </summary>
    private void PreviousPage()
    {
        OpenNavIndex(currentNavIndex - 1);
    }

    private void OpenNavIndex(int navIndex)
    {
        if (navIndex < 0 || navIndex >= navItems.Count)
            return;

        // Reopening the current page is ignored, so the audio does not replay and the entries are
        // not closed and reopened.
        if (navIndex == currentNavIndex)
            return;

        // Computed before currentNavIndex changes. The very first open, from -1, plays audio only
        // when playInteractionAudioOnStartup is set.
        bool shouldPlayAudio = currentNavIndex >= 0 || playInteractionAudioOnStartup;

        PageNavItem item = navItems[navIndex];

        // Closing every entry first leaves only the chosen parent open.
        CloseAllEntries();

        item.Parent.OpenChild(item.Child);
        // If the page was inactive, activating it fires LVEUIPage's OnOpen event.
        item.Page.gameObject.SetActive(true);

        currentNavIndex = navIndex;

        RefreshSubheader(item.Parent);
        RefreshNavButtons();
        // Runs after the page is active so the layout measures the newly shown content.
        QueueLayoutRefresh();

        if (shouldPlayAudio)
        {
            PlayInteractionAudio();
        }
    }

    private void PlayInteractionAudio()
    {
        if (interactionAudio != null)
        {
            interactionAudio.Play();
        }
    }

    /// <summary>
    /// Looks up the entry's position and applies the key at that position through the translation
    /// handler. With four names and keys but five entries, the fifth entry leaves the previous
    /// subheader text in place.
    /// </summary>
    private void RefreshSubheader(LVESidebarEntry parentEntry)
    {
        if (subheaderText == null || parentEntry == null)
            return;

        int entryIndex = FindEntryIndex(parentEntry);

        if (entryIndex < 0 || entryIndex >= entrySubheaderNames.Length || entryIndex >= entrySubheaderKeys.Length)
            return;

        VXRLTranslationHandler.TranslateImmediate(
            subheaderText,
            entrySubheaderKeys[entryIndex]);
    }

    private int FindEntryIndex(LVESidebarEntry entry)
    {
        if (sidebarEntries == null)
            return -1;

        for (int i = 0; i < sidebarEntries.Length; i++)
        {
            if (sidebarEntries[i] == entry)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// False for a missing array, an out-of-range index or a null slot; entry is null whenever it
    /// returns false.
    /// </summary>
    private bool TryGetEntry(int entryIndex, out LVESidebarEntry entry)
    {
        entry = null;

        if (sidebarEntries == null)
            return false;

        if (entryIndex < 0 || entryIndex >= sidebarEntries.Length)
            return false;

        entry = sidebarEntries[entryIndex];
        return entry != null;
    }

    /// <summary>
    /// True only when the child exists and has a page, so callers can pass it straight to
    /// OpenSubEntry.
    /// </summary>
    private bool TryGetSubEntry(
        LVESidebarEntry entry,
        int subEntryIndex,
        out LVEChildSidebarEntry child)
    {
        child = null;

        if (entry == null || entry.ChildEntries == null)
            return false;

        if (subEntryIndex < 0 || subEntryIndex >= entry.ChildEntries.Length)
            return false;

        child = entry.ChildEntries[subEntryIndex];
        return IsValidChild(child);
    }

    /// <summary>
    /// Linear search matching both parent and child by reference; returns -1 if no pair matches.
    /// </summary>
    private int FindNavIndex(
        LVESidebarEntry parentEntry,
        LVEChildSidebarEntry childEntry)
    {
        for (int i = 0; i < navItems.Count; i++)
        {
            PageNavItem item = navItems[i];

            if (item.Parent == parentEntry && item.Child == childEntry)
            {
                return i;
            }
        }

        return -1;
    }

    private void CloseAllEntries()
    {
        if (sidebarEntries == null)
            return;

        foreach (LVESidebarEntry entry in sidebarEntries)
        {
            if (entry != null)
            {
                entry.Close();
            }
        }
    }

    /// <summary>
    /// A child without a Page cannot be shown, so it is left out of navigation and every open call.
    /// </summary>
    private bool IsValidChild(LVEChildSidebarEntry child)
    {
        return child != null && child.Page != null;
    }

    /// <summary>
    /// With three pages: at 0 Previous is off and Next is on; at 2 Previous is on and Next is off;
    /// at -1 both are off.
    /// </summary>
    private void RefreshNavButtons()
    {
        if (previousButton != null)
        {
            previousButton.interactable = currentNavIndex > 0;
        }

        if (nextButton != null)
        {
            nextButton.interactable =
                currentNavIndex >= 0 &&
                currentNavIndex < navItems.Count - 1;
        }
    }

    /// <summary>
    /// Includes inactive fitters (the true argument), because pages that are hidden now may become
    /// visible later.
    /// </summary>
    private void CacheLayoutRefreshers()
    {
        if (rootCanvas == null)
        {
            rootCanvas = GetComponentInParent<Canvas>();
        }

        cachedHeightFitters = GetComponentsInChildren<FitRectHeightToChildren>(true)
            .OrderByDescending(GetTransformDepth)
            .ToArray();
    }

    /// <summary>
    /// Counts ancestors, so a root object has depth 0 and its child has depth 1.
    /// </summary>
    private int GetTransformDepth(Component component)
    {
        if (component == null)
            return 0;

        int depth = 0;
        Transform current = component.transform;

        while (current.parent != null)
        {
            depth++;
            current = current.parent;
        }

        return depth;
    }

    /// <summary>
    /// Coroutines cannot start on an inactive object, hence the early return. Any pending refresh
    /// is stopped so only one routine runs at a time.
    /// </summary>
    private void QueueLayoutRefresh()
    {
        if (!gameObject.activeInHierarchy)
            return;

        if (refreshLayoutRoutine != null)
        {
            StopCoroutine(refreshLayoutRoutine);
        }

        refreshLayoutRoutine = StartCoroutine(RefreshLayoutRoutine());
    }

    /// <summary>
    /// Refreshes at once, then once more on the next frame if enabled. The handle is cleared at the
    /// end so QueueLayoutRefresh sees nothing pending.
    /// </summary>
    private IEnumerator RefreshLayoutRoutine()
    {
        RefreshLayoutNow();

        if (refreshLayoutAgainNextFrame)
        {
            yield return null;
            RefreshLayoutNow();
        }

        refreshLayoutRoutine = null;
    }

    /// <summary>
    /// Forces pending canvas layout first so the fitters read current child sizes. It then refits
    /// heights deepest-first, skipping inactive fitters, rebuilds the scroll content and updates
    /// the canvases again.
    /// </summary>
    private void RefreshLayoutNow()
    {
        Canvas.ForceUpdateCanvases();

        // An empty cache is rebuilt here, which picks up fitters that did not exist when Awake
        // ran.
        if (cachedHeightFitters == null || cachedHeightFitters.Length == 0)
        {
            CacheLayoutRefreshers();
        }

        if (cachedHeightFitters != null)
        {
            for (int i = 0; i < cachedHeightFitters.Length; i++)
            {
                FitRectHeightToChildren fitter = cachedHeightFitters[i];

                if (fitter == null)
                    continue;

                if (!fitter.gameObject.activeInHierarchy)
                    continue;

                fitter.RefreshHeight();
            }
        }

        if (scrollContentRoot != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollContentRoot);
        }

        // This second canvas update runs only when a canvas was assigned or found in a parent.
        if (rootCanvas != null)
        {
            Canvas.ForceUpdateCanvases();
        }
    }
}
