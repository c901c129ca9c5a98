/*
 * Drives a paged tutorial in which pages are opened one at a time, tracked by currentPageIndex.
 * Each page change closes the old page and opens the new one. It then refreshes the video panel,
 * the indicator circles, the localized step text and the button states, and plays a click with
 * varied pitch. Awake hides all pages and caches each circle's original sprite and color before
 * any selection is drawn, so deselecting can restore them. OnEnable wires the buttons and opens
 * the starting page; OnDisable only unwires them, so re-enabling on the same index changes
 * nothing.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public class HandTrackingTutorialUI : MonoBehaviour
{
    [Header("Pages")]
    [SerializeField] private List<HandTrackingTutorialPage> pages = new List<HandTrackingTutorialPage>();
    [Header("Video")]
    [SerializeField] private GameObject videoPanel;

    [Header("Step Text")]
    [SerializeField] private TMP_Text stepText;
    [SerializeField] private string stepTextTranslationKey = "hand_tracking_step_count";

    [Header("Audio")]
    [SerializeField] private AudioSource pageChangeAudioSource;
    [SerializeField] private Vector2 pageChangePitchRange = new Vector2(0.85f, 1.15f);

    [Header("Page Indicator Circles")]
    [SerializeField] private Image[] circleImages;
    [SerializeField] private Sprite selectedCircleSprite;
    [SerializeField] private Color selectedCircleColor = new Color32(69, 129, 255, 255);

    [Header("Navigation Buttons")]
    [SerializeField] private Button nextButton;
    [SerializeField] private Button previousButton;

    [Header("Settings")]
    [SerializeField] private int startingPageIndex = 0;
    [SerializeField] private bool loopPages = false;

    private readonly List<Sprite> originalCircleSprites = new List<Sprite>();
    private readonly List<Color> originalCircleColors = new List<Color>();

    /// <summary>
    /// -1 means no page is open; IsValidPageIndex rejects it, so the step text shows 0 and the
    /// video panel stays hidden until the first OpenPage.
    /// </summary>
    private int currentPageIndex = -1;

    public int CurrentPageIndex
    {
        get
        {
            return currentPageIndex;
        }
    }

    public string CurrentPageName
    {
        get
        {
            if (!IsValidPageIndex(currentPageIndex))
            {
                return string.Empty;
            }

            return pages[currentPageIndex].PageName;
        }
    }

    private void Awake()
    {
        CacheOriginalCircleVisuals();
        DisableAllPages();
        ResetAllCircles();
        RefreshVideoPanel();
        RefreshStepText();
    }

    private void OnEnable()
    {
        if (nextButton)
        {
            nextButton.onClick.AddListener(GoToNextPage);
        }

        if (previousButton)
        {
            previousButton.onClick.AddListener(GoToPreviousPage);
        }

        OpenPage(startingPageIndex);
    }

    private void OnDisable()
    {
        if (nextButton)
        {
            nextButton.onClick.RemoveListener(GoToNextPage);
        }

        if (previousButton)
        {
            previousButton.onClick.RemoveListener(GoToPreviousPage);
        }
    }

    public void GoToNextPage()
    {
        if (pages.Count == 0)
        {
            return;
        }

        // With three pages on index 2, next is 3, which wraps to 0 only when loopPages is set;
        // otherwise the call does nothing. From -1 it opens page 0.
        int nextPageIndex = currentPageIndex + 1;

        if (nextPageIndex >= pages.Count)
        {
            if (!loopPages)
            {
                return;
            }

            nextPageIndex = 0;
        }

        OpenPage(nextPageIndex);
    }

    public void GoToPreviousPage()
    {
        if (pages.Count == 0)
        {
            return;
        }

        // From index 0, or from -1 with no page open, this gives a negative index, which wraps to
        // the last page only when looping.
        int previousPageIndex = currentPageIndex - 1;

        if (previousPageIndex < 0)
        {
            if (!loopPages)
            {
                return;
            }

            previousPageIndex = pages.Count - 1;
        }

        OpenPage(previousPageIndex);
    }

    public void OpenPage(int pageIndex)
    {
        // Null list entries count as invalid, so they are never opened.
        if (!IsValidPageIndex(pageIndex))
        {
            Debug.LogWarning($"{nameof(HandTrackingTutorialUI)} tried to open invalid page index: {pageIndex}", this);
            return;
        }

        // Reopening the current page is ignored, so close and open events, circles and sound do
        // not fire for a non-change.
        if (pageIndex == currentPageIndex)
        {
            return;
        }

        // Must run before currentPageIndex changes, because CloseCurrentPage reads the index to
        // know which page and circle to reset.
        CloseCurrentPage();

        currentPageIndex = pageIndex;
        pages[currentPageIndex].OpenPage();

        RefreshVideoPanel();
        SetCircleSelected(currentPageIndex, true);
        RefreshStepText();
        RefreshButtonInteractability();
        TryPlayPageChangeAudio();
    }

    /// <summary>
    /// The first page whose name matches wins, so later pages with a duplicate name cannot be
    /// opened by name.
    /// </summary>
    public void OpenPageByName(string pageName)
    {
        for (int i = 0; i < pages.Count; i++)
        {
            if (!pages[i])
            {
                continue;
            }

            if (pages[i].PageName != pageName)
            {
                continue;
            }

            OpenPage(i);
            return;
        }

        Debug.LogWarning($"{nameof(HandTrackingTutorialUI)} could not find page named: {pageName}", this);
    }

    private void CloseCurrentPage()
    {
        if (!IsValidPageIndex(currentPageIndex))
        {
            return;
        }

        pages[currentPageIndex].ClosePage();
        SetCircleSelected(currentPageIndex, false);
    }

    private void DisableAllPages()
    {
        for (int i = 0; i < pages.Count; i++)
        {
            if (!pages[i])
            {
                continue;
            }

            pages[i].gameObject.SetActive(false);
        }
    }

    private void CacheOriginalCircleVisuals()
    {
        originalCircleSprites.Clear();
        originalCircleColors.Clear();

        if (circleImages == null)
        {
            return;
        }

        for (int i = 0; i < circleImages.Length; i++)
        {
            // Null images still get entries so both cache lists stay index-aligned with
            // circleImages; white stands in as the restore color for them.
            originalCircleSprites.Add(circleImages[i] ? circleImages[i].sprite : null);
            originalCircleColors.Add(circleImages[i] ? circleImages[i].color : Color.white);
        }
    }

    private void ResetAllCircles()
    {
        if (circleImages == null)
        {
            return;
        }

        for (int i = 0; i < circleImages.Length; i++)
        {
            SetCircleSelected(i, false);
        }
    }

    private void SetCircleSelected(int circleIndex, bool isSelected)
    {
        if (circleImages == null)
        {
            return;
        }

        if (circleIndex < 0 || circleIndex >= circleImages.Length)
        {
            return;
        }

        Image circleImage = circleImages[circleIndex];

        if (!circleImage)
        {
            return;
        }

        if (isSelected)
        {
            circleImage.sprite = selectedCircleSprite;
            circleImage.color = selectedCircleColor;
            return;
        }

        // A circle without a cached entry keeps its current sprite and falls back to white below.
        if (circleIndex < originalCircleSprites.Count)
        {
            circleImage.sprite = originalCircleSprites[circleIndex];
        }

        if (circleIndex < originalCircleColors.Count)
        {
            circleImage.color = originalCircleColors[circleIndex];
            return;
        }

        circleImage.color = Color.white;
    }

    private void RefreshStepText()
    {
        if (!stepText)
        {
            return;
        }

        // Step numbers are 1-based, so index 2 of 5 pages shows 3 and 5; the total also counts
        // null entries.
        int currentStepNumber = IsValidPageIndex(currentPageIndex) ? currentPageIndex + 1 : 0;
        int totalStepCount = pages.Count;

        VXRLTranslationHandler.Translate(
            stepText,
            stepTextTranslationKey,
            VXRLTranslation.AsPlainText(currentStepNumber.ToString()),
            VXRLTranslation.AsPlainText(totalStepCount.ToString())
        );
    }

    private void RefreshButtonInteractability()
    {
        // When looping, both buttons are usable whenever there are at least two pages, wherever
        // the current page is.
        if (loopPages)
        {
            bool canNavigatePages = pages.Count > 1;

            if (nextButton)
            {
                nextButton.interactable = canNavigatePages;
            }

            if (previousButton)
            {
                previousButton.interactable = canNavigatePages;
            }

            return;
        }

        if (nextButton)
        {
            // Without looping, next is disabled on the last page and previous on the first.
            nextButton.interactable = currentPageIndex < pages.Count - 1;
        }

        if (previousButton)
        {
            previousButton.interactable = currentPageIndex > 0;
        }
    }

    private bool IsValidPageIndex(int pageIndex)
    {
        return pageIndex >= 0
            && pageIndex < pages.Count
            && pages[pageIndex] != null;
    }

    private void TryPlayPageChangeAudio()
    {
        if (!pageChangeAudioSource)
        {
            return;
        }

        // Random.Range on floats includes both ends, so the defaults give a pitch between 0.85 and
        // 1.15.
        pageChangeAudioSource.pitch = Random.Range(pageChangePitchRange.x, pageChangePitchRange.y);
        pageChangeAudioSource.Play();
    }
    
    public void CallLeaveRoom()
    {
        // Looked up on each call rather than cached, and silently skipped when there is none in
        // the scene.
        var leaveRoom = FindFirstObjectByType<LeaveRoom>();
        if (leaveRoom)
        {
            leaveRoom.LeaveBackToLobby();
        }
    }
    
    private void RefreshVideoPanel()
    {
        if (!videoPanel)
        {
            return;
        }
    
        // Hidden when no page is open or the open page has no video.
        bool shouldShowVideoPanel = IsValidPageIndex(currentPageIndex) && pages[currentPageIndex].HasVideo;
    
        videoPanel.SetActive(shouldShowVideoPanel);
    }
}
