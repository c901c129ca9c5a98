/*
 * Shows a placeholder marker at a toolbelt slot while the assigned tool is held and its slot is
 * empty, and hides it otherwise. Occupancy changes on the tool's grab and return events or through
 * the public setters; other tool events only re-evaluate. LeanTween grows the marker when shown
 * and shrinks it before hiding. Listeners are attached on enable and removed on disable.
 */
using UnityEngine;

public class ToolbeltPlaceholderController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private NonInstantReturnToolbeltObject assignedTool;
    [SerializeField] private GameObject placeholderVisual;

    [Header("Slot State")]
    [SerializeField] private bool slotStartsOccupied = true;
    [SerializeField] private bool slotEnabled = true;

    [Header("Animation")]
    [SerializeField] private bool animateScale = true;
    [SerializeField] private float shownScaleMultiplier = 1.35f;
    [SerializeField] private float scaleDuration = 0.2f;
    [SerializeField] private LeanTweenType showEase = LeanTweenType.easeOutBack;
    [SerializeField] private LeanTweenType hideEase = LeanTweenType.easeInOutQuad;

    private bool isSlotOccupied;
    private Vector3 originalScale;

    /// <summary>
    /// The original scale is captured before any tween changes it, and the marker starts hidden.
    /// </summary>
    private void Awake()
    {
        isSlotOccupied = slotStartsOccupied;

        if (placeholderVisual != null)
        {
            originalScale = placeholderVisual.transform.localScale;
            placeholderVisual.SetActive(false);
        }
    }

    private void OnEnable()
    {
        if (assignedTool == null)
            return;

        // Release and zone events leave occupancy unchanged and only re-check whether the marker
        // should show.
        assignedTool.onGrab.AddListener(HandleToolGrabbed);
        assignedTool.onRelease.AddListener(RefreshPlaceholder);
        assignedTool.onEnterToolbeltZone.AddListener(RefreshPlaceholder);
        assignedTool.onExitToolbeltZone.AddListener(RefreshPlaceholder);
        assignedTool.onReturnedToToolbelt.AddListener(HandleToolReturned);

        // Brings the marker in line with the tool's state at enable time.
        RefreshPlaceholder();
    }

    private void OnDisable()
    {
        if (assignedTool == null)
            return;

        assignedTool.onGrab.RemoveListener(HandleToolGrabbed);
        assignedTool.onRelease.RemoveListener(RefreshPlaceholder);
        assignedTool.onEnterToolbeltZone.RemoveListener(RefreshPlaceholder);
        assignedTool.onExitToolbeltZone.RemoveListener(RefreshPlaceholder);
        assignedTool.onReturnedToToolbelt.RemoveListener(HandleToolReturned);
    }

    private void HandleToolReturned()
    {
        isSlotOccupied = true;
        RefreshPlaceholder();
    }

    public void SetSlotOccupied()
    {
        isSlotOccupied = true;
        RefreshPlaceholder();
    }

    public void SetSlotEmpty()
    {
        isSlotOccupied = false;
        RefreshPlaceholder();
    }

    public void SetSlotEnabled(bool value)
    {
        slotEnabled = value;
        RefreshPlaceholder();
    }

    private void HandleToolGrabbed()
    {
        isSlotOccupied = false;
        RefreshPlaceholder();
    }

    public void RefreshPlaceholder()
    {
        if (placeholderVisual == null || assignedTool == null)
            return;

        bool shouldShow = ShouldShowPlaceholder();

        if (shouldShow)
            ShowPlaceholder();
        else
            HidePlaceholder();
    }

    /// <summary>
    /// All three must hold: slot enabled, slot empty, and the tool currently grabbed.
    /// </summary>
    private bool ShouldShowPlaceholder()
    {
        return slotEnabled &&
               !isSlotOccupied &&
               assignedTool.IsGrabbed;
    }

    private void ShowPlaceholder()
    {
        placeholderVisual.SetActive(true);

        if (!animateScale)
            return;

        // Cancelling first stops any running tween on the marker, so two tweens do not fight over
        // its scale.
        LeanTween.cancel(placeholderVisual);

        // Each show restarts from the original scale, so every refresh while shown replays the
        // grow: with the defaults, scale 1 tweens to 1.35 over 0.2 seconds.
        placeholderVisual.transform.localScale = originalScale;

        LeanTween.scale(
            placeholderVisual,
            originalScale * shownScaleMultiplier,
            scaleDuration
        ).setEase(showEase);
    }

    private void HidePlaceholder()
    {
        // An already hidden marker needs no work, and no shrink tween is started.
        if (!placeholderVisual.activeSelf)
            return;

        if (!animateScale)
        {
            placeholderVisual.SetActive(false);
            return;
        }

        LeanTween.cancel(placeholderVisual);

        LeanTween.scale(
            placeholderVisual,
            originalScale,
            scaleDuration
        )
        .setEase(hideEase)
        .setOnComplete(() =>
        {
            // State may change during the shrink, so the marker is only deactivated if it still
            // should not be shown.
            if (!ShouldShowPlaceholder())
                placeholderVisual.SetActive(false);
        });
    }
}
