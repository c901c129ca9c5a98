/*
 * Drives an in-game retro terminal that types translated pages character by character into a
 * TextMeshPro body with a blinking caret. It also manages the side-panel buttons, lock icons,
 * ambient audio and the open/close animation. Awake wires animBus callbacks: the first extend
 * reveals the panels and types the start page, and a retract hides the panels and fades the
 * ambient sound. NextPage, PrevPage and SkipTutorial all go through ShowPage, which stops any
 * running typing coroutine before starting a new one. The side buttons change role over time, from
 * tutorial skip/start to page arrows whose lock state is cached in two flags, and then to
 * difficulty selection.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Per-page data edited in the Inspector; translationKey is resolved through VXRLTranslationHandler
/// when the page is typed, and the two lock flags decide whether the right (forward) and left
/// (backward) panel buttons are usable while the page is shown.
/// </summary>
[System.Serializable]
public class TerminalPage
{
    public string translationKey;

    public bool lockForwardPage;
    public bool lockBackwardPage;

    // events fired around typing for this page
    public UnityEvent OnTypingStart;
    public UnityEvent OnTypingComplete;
}

/// <summary>
/// Awake uses the panel hovers, arrow images, buttons, terminalOpenChime, terminalAmbient and
/// animBus without null checks, so those references must be assigned.
/// </summary>
public class RetroTerminalPager : MonoBehaviour
{
    [Header("Pages")]
    [SerializeField]
    private List<TerminalPage> pages = new();

    /// <summary>
    /// Index of the page last shown, after ShowPage has clamped it; ShowPanels and TypePageRoutine
    /// read pages at this index, so it must be valid whenever they run.
    /// </summary>
    public int CurrentPageIndex { get; private set; }

    /// <summary>
    /// When true, NextPage on the last page and PrevPage on the first do nothing; when false they
    /// wrap to the other end.
    /// </summary>
    [SerializeField]
    private bool clampNavigation = true; // false = wrap around

    [Header("UI")]
    [SerializeField]
    private TextMeshProUGUI bodyText; // the big body area

    [SerializeField]
    private TextMeshProUGUI pageLabel; // "PAGE 99/99"

    /// <summary>
    /// Read only by ShowFirstPage, which clamps it into the page range, so 7 with 5 pages becomes
    /// 4.
    /// </summary>
    [SerializeField]
    private int startPageIndex = 0;

    [Header("Typing")]
    [SerializeField, Min(1)]
    private float charsPerSecond = 45f;

    [SerializeField]
    private Vector2 perCharJitter = new Vector2(0.9f, 1.15f); // randomize time per char

    /// <summary>
    /// Extra seconds after ',' or ';'; periodPause and newlinePause below work the same way through
    /// GetExtraPause.
    /// </summary>
    [SerializeField]
    private float commaPause = 0.06f;

    [SerializeField]
    private float periodPause = 0.10f;

    [SerializeField]
    private float newlinePause = 0.14f;

    [Header("Transition")]
    [SerializeField]
    private bool clearBeforeTyping = true;

    /// <summary>
    /// Pause after clearing the body and before the caret and typing begin; used only when
    /// clearBeforeTyping is true.
    /// </summary>
    [SerializeField]
    private float clearDelay = 0.05f;

    [Header("Caret")]
    [SerializeField]
    private bool showCaret = true;

    /// <summary>
    /// The caret exists only as this suffix on bodyText.text; the caret helpers find and strip it
    /// with EndsWith, and an empty value turns that stripping off.
    /// </summary>
    [SerializeField]
    private string caretGlyph = "█";

    /// <summary>
    /// Seconds between caret visibility toggles; Min keeps the repeating interval above zero in the
    /// Inspector.
    /// </summary>
    [SerializeField, Min(0.05f)]
    private float caretBlinkInterval = 0.5f;

    /// <summary>
    /// When true, the caret blinks only while typing and is removed by StopTyping and at the end of
    /// TypePageRoutine; when false, SetBodyInstant restarts the blink as well.
    /// </summary>
    [SerializeField]
    private bool caretOnlyWhileTyping = true;

    [Header("Optional Pop")]
    [SerializeField]
    private bool enablePop = true;

    /// <summary>
    /// On every typed character the body scales up to this factor and back again, each leg taking
    /// popDuration.
    /// </summary>
    [SerializeField]
    private float popScale = 1.03f;

    [SerializeField]
    private float popDuration = 0.06f;

    [Header("Audio")]
    [SerializeField]
    private AudioSource buttonClickAudio;

    // -------------------------------------------------
    [Header("Open/Close")]
    [SerializeField]
    private float openCloseDuration = 2f;

    [SerializeField]
    private AudioSource terminalAmbient;

    [SerializeField]
    private AudioSource terminalOpenChime;

    [SerializeField]
    private AudioSource changePageSound;

    [SerializeField]
    private AudioSource typingSound;

    [SerializeField]
    private AudioSource detractSound;

    [SerializeField]
    private AudioSource retractSound;

    /// <summary>
    /// One yield instruction reused by every CloseTerminalAfterDelayRoutine run, giving a fixed 3
    /// second wait before closing.
    /// </summary>
    private readonly WaitForSeconds beforeCloseTerminalDelay = new(3.0f);
    /// <summary>
    /// Ambient volume captured in Awake; ShowPanels fades back to it after HidePanels has faded to
    /// zero.
    /// </summary>
    private float cachedAmbientVolume;

    // -------------------------------------------------
    // Level Pages
    [Header("Level Pages")]
    public int indexOfLevelOneEndPage;

    public int indexOfLevelTwoEndPage;
    public int indexOfLevelThreeEndPage;
    public int indexOfLevelFourEndPage;
    public int indexOfLevelFiveEndPage;

    // -------------------------------------------------
    // Left and Right Panel Hover Screens

    [Header("Side Panels")]
    [SerializeField]
    private HoverScreenFollower rightPanelHover;

    [SerializeField]
    private HoverScreenFollower leftPanelHover;

    [SerializeField]
    private HoverScreenFollower leftDifficultyPanelHover;

    [SerializeField]
    private HoverScreenFollower rightDifficultyPanelHover;

    /// <summary>
    /// Taken from the hover followers in Awake and used as the targets of the panel scale tweens.
    /// </summary>
    private GameObject leftPanelObject;
    private GameObject rightPanelObject;

    [SerializeField]
    private Button rightPanelButton;

    [SerializeField]
    private Button leftPanelButton;

    [SerializeField]
    private Image rightArrowImage;

    [SerializeField]
    private Image leftArrowImage;

    [SerializeField]
    private Image rightLockedImage;

    [SerializeField]
    private Image leftLockedImage;

    [SerializeField]
    private Image skipImage;

    [SerializeField]
    private Image tutorialImage;

    [SerializeField]
    private Image easyDifficultyImage;

    [SerializeField]
    private Image mediumDifficultyImage;

    [SerializeField]
    private LevelRegulator levelRegulator;

    [Header("Tutorial")]
    [SerializeField]
    private GameObject[] skipOrProceedArrows;

    [SerializeField]
    private AlgebraFactoryTutorial tutorial;

    // -------------------------------------------------
    // Animation
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private DisplayAnimBus animBus;

    // Typing runtime
    private Coroutine typingRoutine;
    /// <summary>
    /// LeanTween id of the repeating caret toggle, or -1 when none is running; StopCaretBlink
    /// cancels by this id.
    /// </summary>
    private int caretTweenId = -1;
    /// <summary>
    /// Whether the caret glyph should currently be appended; ToggleCaret flips it on each blink.
    /// </summary>
    private bool caretVisible;
    /// <summary>
    /// Last lock state applied to the right and left buttons; each page's flags are compared with
    /// these so icons change only when they differ, and LockBothPanels sets both.
    /// </summary>
    private bool cachedForwardLockedStatus;
    private bool cachedBackwardLockedStatus;

    [SerializeField]
    private float panelScaleTime = 0.35f;

    /// <summary>
    /// Ease curve, used with panelScaleTime, for the difficulty panels growing in through
    /// ActivatePanel.
    /// </summary>
    [SerializeField]
    private LeanTweenType panelEase = LeanTweenType.easeOutBack;

    /// <summary>
    /// Current FadeAmbient coroutine; FadeOutAmbient and FadeInAmbient stop it before starting
    /// another, so two fades never compete for terminalAmbient.volume.
    /// </summary>
    private Coroutine ambientFadeRoutine;

    /// <summary>
    /// The exact delegates added by SwapTopPanelsToDifficultyMode are kept because RemoveListener
    /// only matches the same delegate instance and would not match a newly created lambda.
    /// </summary>
    private UnityAction selectEasyAction;
    private UnityAction selectMediumAction;

    // -------------------------------------------------
    private void Awake()
    {
        leftPanelObject = leftPanelHover.gameObject;
        rightPanelObject = rightPanelHover.gameObject;

        // disable the hover followers and set scales to zero at start
        leftPanelHover.enabled = false;
        rightPanelHover.enabled = false;
        leftPanelObject.transform.localScale = Vector3.zero;
        rightPanelObject.transform.localScale = Vector3.zero;

        // Falls back to the first TextMeshProUGUI among the children when none is assigned.
        if (!bodyText)
            bodyText = GetComponentInChildren<TextMeshProUGUI>();

        rightArrowImage.gameObject.SetActive(false);
        leftArrowImage.gameObject.SetActive(false);

        // Puts the side buttons into tutorial mode, with left skipping and right starting the
        // tutorial.
        ActivateTutorialDisplay();

        terminalOpenChime.Play();

        // These click-sound listeners are not removed anywhere here, so they keep firing alongside
        // whatever role listeners are added or removed later.
        rightPanelButton.onClick.AddListener(() =>
        {
            PlayButtonClickSound(rightPanelButton.transform.position);
        });
        leftPanelButton.onClick.AddListener(() =>
        {
            PlayButtonClickSound(leftPanelButton.transform.position);
        });

        cachedAmbientVolume = terminalAmbient.volume;

        // Adding the terminal animations callback events
        animBus.OnRetractAnimStart += HidePanels;
        // ShowPanels is subscribed before ShowFirstPage, so on the first extend the lock icons are
        // set from pages[CurrentPageIndex] (index 0 at that point) before the start page is
        // chosen.
        animBus.OnExtendAnimFinish += ShowPanels;
        animBus.OnExtendAnimFinish += ShowFirstPage;
    }

    private void ShowFirstPage()
    {
        // Unsubscribing itself makes this one-shot: only the first extend animation types the
        // start page, and later extends only show the panels.
        animBus.OnExtendAnimFinish -= ShowFirstPage;

        // Max(0, …) keeps the upper bound non-negative when the list is empty; ShowPage then
        // returns after its sound check.
        CurrentPageIndex = Mathf.Clamp(startPageIndex, 0, Mathf.Max(0, pages.Count - 1));

        ShowPage(CurrentPageIndex, instant: false);
    }

    private void PlayButtonClickSound(Vector3 buttonPosition)
    {
        // Moves the shared source to the clicked button so the click plays from there, and a
        // random pitch between 0.9 and 1.1 varies repeated clicks.
        buttonClickAudio.transform.position = buttonPosition;
        buttonClickAudio.pitch = Random.Range(0.9f, 1.1f);
        buttonClickAudio.Play();
    }

    /// <summary>
    /// Runs when the retract animation starts; LockBothPanels sets both cached lock flags to true,
    /// so the next ShowPanels re-applies any page flag that is false.
    /// </summary>
    private void HidePanels()
    {
        // disable the hover followers so they don't interfere with scaling
        leftPanelHover.enabled = false;
        rightPanelHover.enabled = false;

        // lock both panels to prevent interaction while changing scales and stuff
        LockBothPanels(true, setIcons: true);

        // first ensure that they are set to their original size
        leftPanelObject.transform.localScale = Vector3.one;
        rightPanelObject.transform.localScale = Vector3.one;

        // we can now scale individual panel(s) at a time
        LeanTween.scale(leftPanelObject, Vector3.zero, 1.5f);
        LeanTween.scale(rightPanelObject, Vector3.zero, 1.5f);

        // hide aside the difficulty panels as well
        LeanTween.scale(leftDifficultyPanelHover.gameObject, Vector3.zero, 1.5f);
        LeanTween.scale(rightDifficultyPanelHover.gameObject, Vector3.zero, 1.5f);

        FadeOutAmbient(duration: 1f);
    }

    private void ShowPanels()
    {
        // enable the hover followers again
        leftPanelHover.enabled = true;
        rightPanelHover.enabled = true;

        // After HidePanels set both caches to true, an unlocked page gets its arrows and buttons
        // back here, because only differing flags are re-applied.
        var currentPage = pages[CurrentPageIndex];

        // Cache the current state of forward and backward icon locks
        // and modify them to preserve the state in case tutorial was skipped
        if (currentPage.lockForwardPage != this.cachedForwardLockedStatus)
        {
            UpdateForwardLockedStatus(
                lockForward: currentPage.lockForwardPage
            );
            this.cachedForwardLockedStatus = currentPage.lockForwardPage;
        }

        if (currentPage.lockBackwardPage != this.cachedBackwardLockedStatus)
        {
            UpdateBackwardLockedStatus(
                lockBackward: currentPage.lockBackwardPage
            );
            this.cachedBackwardLockedStatus = currentPage.lockBackwardPage;
        }

        // first ensure that they are set to zero size
        leftPanelObject.transform.localScale = Vector3.zero;
        rightPanelObject.transform.localScale = Vector3.zero;

        // we can now scale individual panel(s) at a time
        LeanTween.scale(leftPanelObject, Vector3.one, 1.5f);
        LeanTween.scale(rightPanelObject, Vector3.one, 1.5f);

        // Fades back to the volume captured in Awake rather than to the default of 1.
        FadeInAmbient(
            targetVolume: cachedAmbientVolume,
            duration: 1f
        );
    }

    /// <summary>
    /// NaughtyAttributes' [Button] exposes the method as a button in the Inspector.
    /// </summary>
    [Button]
    public void OpenTerminal()
    {
        // Sets the animator's IsDown parameter; the detract and retract sounds are optional and
        // skipped when unassigned.
        animator.SetBool("IsDown", true);
        if (detractSound)
            detractSound.Play();
    }

    [Button]
    public void CloseTerminal()
    {
        animator.SetBool("IsDown", false);
        if (retractSound)
            retractSound.Play();
    }

    /// <summary>
    /// Lerps linearly from the volume at start to targetVolume over duration seconds, one step per
    /// frame; from 0.8 to 0 over 1 s, the volume is 0.6 at t = 0.25. The final assignment lands
    /// exactly on the target, and with a duration of 0 or less the loop is skipped and only that
    /// assignment happens.
    /// </summary>
    private IEnumerator FadeAmbient(float targetVolume, float duration)
    {
        float startVolume = terminalAmbient.volume;
        float t = 0f;

        while (t < duration)
        {
            t += Time.deltaTime;
            float normalizedTime = t / duration;
            terminalAmbient.volume = Mathf.Lerp(
                startVolume,
                targetVolume,
                normalizedTime
            );
            yield return null;
        }

        terminalAmbient.volume = targetVolume;
    }

    public void FadeOutAmbient(float duration = 1f)
    {
        if (ambientFadeRoutine != null)
            StopCoroutine(ambientFadeRoutine);

        ambientFadeRoutine = StartCoroutine(FadeAmbient(0f, duration));
    }

    public void FadeInAmbient(
        float targetVolume = 1f,
        float duration = 1f
    )
    {
        if (ambientFadeRoutine != null)
            StopCoroutine(ambientFadeRoutine);

        ambientFadeRoutine = StartCoroutine(
            FadeAmbient(targetVolume, duration)
        );
    }

    // --------------------------------------------
    // Right and Left Panel Functions and listeners
    public void ActivateTutorialDisplay()
    {
        // Add the respective listeners of the panel buttons
        leftPanelButton.onClick.AddListener(SkipTutorial);
        // StartTutorial and SkipTutorial each remove one registration of both methods, so
        // whichever button is clicked first disarms the other.
        rightPanelButton.onClick.AddListener(StartTutorial);

        // Toggle off all  visibility of the panel assets
        rightArrowImage.gameObject.SetActive(false);
        leftArrowImage.gameObject.SetActive(false);

        rightLockedImage.gameObject.SetActive(false);
        leftLockedImage.gameObject.SetActive(false);

        // Toggle the visibility of the proper assets for the initial display
        skipImage.gameObject.SetActive(true);
        tutorialImage.gameObject.SetActive(true);

        // Toggle the arrows for skipping or proceeding
        foreach (var arrow in skipOrProceedArrows)
        {
            arrow.SetActive(true);
        }
    }

    /// <summary>
    /// Leaves tutorial mode and jumps to page index 10, which ShowPage clamps to the last page if
    /// the list is shorter; the arrow icons set here may then be replaced by the page's lock flags
    /// when typing starts.
    /// </summary>
    public void SkipTutorial()
    {
        // Remove listeners of the buttons
        rightPanelButton.onClick.RemoveListener(StartTutorial);
        leftPanelButton.onClick.RemoveListener(SkipTutorial);

        // Toggle the assets for initial tutorial display
        rightArrowImage.gameObject.SetActive(true);
        leftArrowImage.gameObject.SetActive(true);

        rightLockedImage.gameObject.SetActive(false);
        leftLockedImage.gameObject.SetActive(false);

        skipImage.gameObject.SetActive(false);
        tutorialImage.gameObject.SetActive(false);

        // Toggle the arrows for skipping or proceeding
        foreach (var arrow in skipOrProceedArrows)
        {
            arrow.SetActive(false);
        }

        ShowPage(
            index: 10,
            instant: false
        );
    }

    /// <summary>
    /// Tears the panels down the same way as SkipTutorial, but hands control to the
    /// AlgebraFactoryTutorial instead of showing a page.
    /// </summary>
    public void StartTutorial()
    {
        // Remove listeners of the buttons
        rightPanelButton.onClick.RemoveListener(StartTutorial);
        leftPanelButton.onClick.RemoveListener(SkipTutorial);

        // Toggle the assets for initial tutorial display
        rightArrowImage.gameObject.SetActive(true);
        leftArrowImage.gameObject.SetActive(true);

        rightLockedImage.gameObject.SetActive(false);
        leftLockedImage.gameObject.SetActive(false);

        skipImage.gameObject.SetActive(false);
        tutorialImage.gameObject.SetActive(false);

        // Toggle the arrows for skipping and proceeding
        foreach (var arrow in skipOrProceedArrows)
        {
            arrow.SetActive(false);
        }

        tutorial.StartTutorial();
    }

    // --------------------------------------------
    public void LockBothPanels(bool locked, bool setIcons = true)
    {
        // With setIcons false, only the button interactability and the caches change and the icons
        // stay as they are.
        if (setIcons)
        {
            rightArrowImage.gameObject.SetActive(!locked);
            leftArrowImage.gameObject.SetActive(!locked);

            rightLockedImage.gameObject.SetActive(locked);
            leftLockedImage.gameObject.SetActive(locked);

            skipImage.gameObject.SetActive(false);
            tutorialImage.gameObject.SetActive(false);
        }

        rightPanelButton.interactable = !locked;
        leftPanelButton.interactable = !locked;

        // Both caches are overwritten so the next page shown compares against this state and
        // restores its own locks where they differ.
        cachedForwardLockedStatus = locked;
        cachedBackwardLockedStatus = locked;
    }

    /// <summary>
    /// Starts an untracked coroutine that waits the cached 3 s and then calls CloseTerminal; each
    /// call schedules its own close.
    /// </summary>
    public void CloseTerminalAfterDelay()
    {
        StartCoroutine(
            CloseTerminalAfterDelayRoutine()
        );
    }

    private IEnumerator CloseTerminalAfterDelayRoutine()
    {
        yield return beforeCloseTerminalDelay;

        CloseTerminal();
    }

    public void NextPage()
    {
        if (pages == null || pages.Count == 0)
            return;

        // With 5 pages on index 4, next becomes 4 when clamped (unchanged, so nothing is shown) or
        // 0 when wrapping.
        int next = CurrentPageIndex + 1;
        if (next >= pages.Count)
            next = clampNavigation ? pages.Count - 1 : 0;

        // Skips reshowing the same page, which would restart the typing and the page sound; this
        // also covers a single page with wrapping on.
        if (next != CurrentPageIndex)
            ShowPage(next, instant: false);
    }

    public void PrevPage()
    {
        if (pages == null || pages.Count == 0)
            return;

        // Mirror of NextPage: from index 0 with 5 pages, prev is 0 when clamped (no change) or 4
        // when wrapping.
        int prev = CurrentPageIndex - 1;
        if (prev < 0)
            prev = clampNavigation ? 0 : pages.Count - 1;

        if (prev != CurrentPageIndex)
            ShowPage(prev, instant: false);
    }

    public void ShowPage(int index, bool instant)
    {
        // The page-change sound starts only if it is not already playing, so rapid flips do not
        // restart it.
        if (!changePageSound.isPlaying)
            changePageSound.Play();

        if (pages == null || pages.Count == 0)
            return;
        // Out-of-range requests are clamped, so 10 with 8 pages shows index 7.
        index = Mathf.Clamp(index, 0, pages.Count - 1);

        CurrentPageIndex = index;
        UpdatePageLabel();

        // Stopping the old coroutine first keeps two routines from appending to bodyText at once;
        // with caretOnlyWhileTyping it also strips the caret.
        StopTyping();

        // instant sets the translated text at once; otherwise the coroutine is stored in
        // typingRoutine so the next ShowPage can stop it.
        if (instant)
            SetBodyInstant(pages[index].translationKey);
        else
            typingRoutine = StartCoroutine(
                TypePageRoutine(pages[index].translationKey)
            );
    }

    private IEnumerator TypePageRoutine(string translationKey)
    {
        // Without a body text nothing is typed, and the page's lock updates and typing events are
        // skipped as well.
        if (!bodyText)
            yield break;

        if (clearBeforeTyping)
        {
            // ForceMeshUpdate makes the cleared text render before the clearDelay pause.
            VXRLTranslationHandler.ClearImmediate(bodyText);
            bodyText.ForceMeshUpdate();
            yield return new WaitForSeconds(clearDelay);
        }

        // Start caret (always-on or typing-start)
        if (showCaret && !caretOnlyWhileTyping)
            StartCaretBlink();
        else if (showCaret && caretOnlyWhileTyping)
            StartCaretBlink(); // we'll stop after typing

        // Max(1, …) keeps the divisor at least 1, so the base delay is at most 1 s; 45 chars/s
        // gives about 0.0222 s.
        float baseDelay = 1f / Mathf.Max(1f, charsPerSecond);

        // initialize caret state for this page
        caretVisible = showCaret;

        // Seed first frame with caret
        VXRLTranslationHandler.ClearImmediate(bodyText);
        UpdateCaretText();

        // --- parse tags as whole tokens ---
        TerminalPage page = pages[CurrentPageIndex];

        // Lock flags are applied as typing starts, using the cached values so the buttons are
        // touched only when a page changes them.
        if (
            page.lockForwardPage
            != this.cachedForwardLockedStatus
        )
        {
            UpdateForwardLockedStatus(
                lockForward: page.lockForwardPage
            );
            this.cachedForwardLockedStatus = page.lockForwardPage;
        }

        if (
            page.lockBackwardPage
            != this.cachedBackwardLockedStatus
        )
        {
            UpdateBackwardLockedStatus(
                lockBackward: page.lockBackwardPage
            );
            this.cachedBackwardLockedStatus = page.lockBackwardPage;
        }

        // OnTypingStart fires after the lock icons are updated, so listeners already see the
        // page's lock state.
        page.OnTypingStart?.Invoke();
        typingSound.Play();

        string pageText = VXRLTranslationHandler.Translate(translationKey);

        int i = 0;
        while (i < pageText.Length)
        {
            // Rich-text tags such as <b> are appended whole and without delay, so TextMeshPro
            // never shows half a tag; a '<' with no later '>' is typed as a normal character.
            if (pageText[i] == '<')
            {
                int tagEnd = pageText.IndexOf('>', i);
                if (tagEnd != -1)
                {
                    string tag = pageText.Substring(i, tagEnd - i + 1);
                    // The caret is stripped before every append and re-added afterwards, which
                    // keeps it at the end of the text.
                    RemoveCaretIfPresent();
                    bodyText.text += tag;
                    UpdateCaretText();
                    i = tagEnd + 1;
                    continue;
                }
            }

            char c = pageText[i];
            // Carriage returns are dropped without delay, so CRLF text pauses only once, on the
            // '\n'.
            if (c == '\r')
            {
                i++;
                continue;
            }

            RemoveCaretIfPresent();
            bodyText.text += c;
            UpdateCaretText();

            if (enablePop)
                DoPop();

            // After a '.', a base of 0.0222 s with jitter 1.0 plus periodPause 0.10 waits about
            // 0.122 s.
            float wait =
                baseDelay * Random.Range(perCharJitter.x, perCharJitter.y)
                + GetExtraPause(c);
            yield return new WaitForSeconds(wait);

            i++;
        }

        // In typing-only caret mode the blink is stopped and the caret stripped before the final
        // text is set.
        if (showCaret && caretOnlyWhileTyping)
        {
            StopCaretBlink();
            caretVisible = false;
            UpdateCaretText();
        }

        // Once typing ends and the caret is gone, the body and key are passed to the translation
        // handler again.
        VXRLTranslationHandler.Translate(bodyText, translationKey);

        page?.OnTypingComplete?.Invoke();
        typingSound.Stop();

        // Marks that no typing is running any more.
        typingRoutine = null;
    }

    /// <summary>
    /// Adds a pause after punctuation on top of the jittered base delay: commaPause for , and ;,
    /// periodPause for . ! ? and :, newlinePause for '\n', and nothing for any other character.
    /// </summary>
    private float GetExtraPause(char c)
    {
        switch (c)
        {
            case ',':
            case ';':
                return commaPause;

            case '.':
            case '!':
            case '?':
            case ':':
                return periodPause;

            case '\n':
                return newlinePause;

            default:
                return 0f;
        }
    }

    private void UpdatePageLabel()
    {
        if (!pageLabel)
            return;
        if (pages == null || pages.Count == 0)
        {
            pageLabel.text = "";
            return;
        }

        // Shown 1-based, so index 2 of 12 pages reads PAGE 3/12.
        pageLabel.text = $"PAGE {CurrentPageIndex + 1}/{pages.Count}";
    }

    private void SetBodyInstant(string translationKey)
    {
        // The caret is stopped and hidden before the full text is set, and comes back only in
        // always-on caret mode.
        StopCaretBlink();

        caretVisible = false;
        VXRLTranslationHandler.TranslateImmediate(bodyText, translationKey);
        bodyText.ForceMeshUpdate();

        if (showCaret && !caretOnlyWhileTyping)
        {
            caretVisible = true;
            StartCaretBlink();
        }
    }

    private void DoPop()
    {
        var rt = bodyText.rectTransform;
        // Cancelling any running pop and resetting to scale 1 keeps pops from rapid characters
        // from compounding the scale.
        LeanTween.cancel(rt);
        rt.localScale = Vector3.one;
        LeanTween
            .scale(rt, Vector3.one * popScale, popDuration)
            .setEase(LeanTweenType.easeOutQuad)
            .setOnComplete(() =>
            {
                if (rt) // may be null if component destroyed
                    LeanTween.scale(rt, Vector3.one, popDuration).setEase(
                        LeanTweenType.easeInQuad
                    );
            });
    }

    // -------- Caret helpers (single true glyph) --------
    private void StartCaretBlink()
    {
        // Stops any earlier blink so only one repeating toggle exists; the caret shows at once,
        // then ToggleCaret runs every caretBlinkInterval seconds without end (setRepeat(-1)) until
        // cancelled by id.
        StopCaretBlink();
        caretVisible = true;
        UpdateCaretText();
        caretTweenId = LeanTween
            .delayedCall(
                gameObject,
                caretBlinkInterval,
                ToggleCaret
            )
            .setRepeat(-1)
            .id;
    }

    private void StopCaretBlink()
    {
        if (caretTweenId != -1)
        {
            LeanTween.cancel(caretTweenId);
            caretTweenId = -1;
        }
    }

    private void ToggleCaret()
    {
        caretVisible = !caretVisible;
        UpdateCaretText();
    }

    private void UpdateCaretText()
    {
        if (!bodyText)
            return;

        // Removes at most one trailing caret and re-appends it only when showCaret and
        // caretVisible are both true, so repeated calls never stack carets.
        string text = bodyText.text ?? "";

        // strip any caret(s) from the end
        if (!string.IsNullOrEmpty(caretGlyph) && text.EndsWith(caretGlyph))
            text = text[..^caretGlyph.Length];

        if (showCaret && caretVisible)
            text += caretGlyph;

        bodyText.text = text;
        bodyText.ForceMeshUpdate();
    }

    /// <summary>
    /// Strips the caret without adding it back; called just before appending a character so the
    /// caret is not left in the middle of the text.
    /// </summary>
    private void RemoveCaretIfPresent()
    {
        if (!bodyText)
            return;
        string t = bodyText.text ?? "";
        if (!string.IsNullOrEmpty(caretGlyph) && t.EndsWith(caretGlyph))
        {
            bodyText.text = t[..^caretGlyph.Length];
            bodyText.ForceMeshUpdate();
        }
    }

    /// <summary>
    /// Called at the start of every ShowPage; with caretOnlyWhileTyping false, the blink keeps
    /// running across pages.
    /// </summary>
    private void StopTyping()
    {
        if (typingRoutine != null)
        {
            StopCoroutine(typingRoutine);
            typingRoutine = null;
        }
        if (caretOnlyWhileTyping)
        {
            StopCaretBlink();
            caretVisible = false;
            if (bodyText)
                UpdateCaretText();
        }
    }

    /// <summary>
    /// The right button is the forward control: locking disables it and swaps its arrow for the
    /// lock icon, and UpdateBackwardLockedStatus does the same for the left one.
    /// </summary>
    private void UpdateForwardLockedStatus(bool lockForward)
    {
        rightPanelButton.interactable = !lockForward;
        rightArrowImage.gameObject.SetActive(!lockForward);
        rightLockedImage.gameObject.SetActive(lockForward);
    }

    private void UpdateBackwardLockedStatus(bool lockBackward)
    {
        leftPanelButton.interactable = !lockBackward;
        leftArrowImage.gameObject.SetActive(!lockBackward);
        leftLockedImage.gameObject.SetActive(lockBackward);
    }

    /// <summary>
    /// Only the four listed names are forwarded to LevelRegulator; any other string is ignored
    /// there but still removes the difficulty listeners.
    /// </summary>
    public void SelectDifficulty(string difficulty)
    {
        switch (difficulty)
        {
            case "Easy":
                levelRegulator.SelectDifficultyLevel(difficulty);
                break;

            case "Medium":
                levelRegulator.SelectDifficultyLevel(difficulty);
                break;

            case "Hard":
                levelRegulator.SelectDifficultyLevel(difficulty);
                break;

            case "Expert":
                levelRegulator.SelectDifficultyLevel(difficulty);
                break;
        }

        // Removing both lambdas makes the choice one-shot; the null checks cover a call made
        // before SwapTopPanelsToDifficultyMode has run.
        if (selectEasyAction != null)
            leftPanelButton.onClick.RemoveListener(selectEasyAction);
        if (selectMediumAction != null)
            rightPanelButton.onClick.RemoveListener(selectMediumAction);
    }

    // --------------------------------------------
    // Method for activating and hiding / swapping back the side panels for difficulty selection
    public void ActivateDifficultyPanels()
    {
        SwapTopPanelsToDifficultyMode();

        ActivatePanel(rightDifficultyPanelHover);
        ActivatePanel(leftDifficultyPanelHover);
    }

    private void SwapTopPanelsToDifficultyMode()
    {
        rightArrowImage.gameObject.SetActive(false);
        leftArrowImage.gameObject.SetActive(false);

        rightLockedImage.gameObject.SetActive(false);
        leftLockedImage.gameObject.SetActive(false);

        skipImage.gameObject.SetActive(false);
        tutorialImage.gameObject.SetActive(false);

        easyDifficultyImage.gameObject.SetActive(true);
        mediumDifficultyImage.gameObject.SetActive(true);

        // Left picks Easy and right picks Medium, with the delegates kept in fields for later
        // removal.
        selectEasyAction = () => SelectDifficulty(difficulty: "Easy");
        selectMediumAction = () => SelectDifficulty(difficulty: "Medium");

        leftPanelButton.onClick.AddListener(selectEasyAction);
        rightPanelButton.onClick.AddListener(selectMediumAction);
    }

    private void ActivatePanel(HoverScreenFollower panel)
    {
        if (panel == null)
            return;

        // The hover follower stays off while the panel scales and is turned back on in the tween's
        // completion callback.
        panel.enabled = false;
        GameObject panelObj = panel.gameObject;

        // Cancelling tweens on the object, such as HidePanels' shrink, keeps them from fighting
        // the grow-in.
        LeanTween.cancel(panelObj);

        panelObj.SetActive(true);
        // The panel starts at zero scale and waits 8 s before growing to full size over
        // panelScaleTime.
        panel.transform.localScale = Vector3.zero;

        // we can now scale individual panel at a time
        LeanTween.delayedCall(
            8.0f,
            () =>
            {
                LeanTween
                    .scale(panelObj, Vector3.one, panelScaleTime)
                    .setEase(panelEase)
                    .setOnComplete(() => panel.enabled = true);
            }
        );
    }
}
