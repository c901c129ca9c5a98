/*
 * Shows a hand-following indicator for one bone-driven hand gesture, fading a canvas group in as
 * the tracked pose nears the target and filling a ring image to show how close or how ready the
 * gesture is. Update resolves the local player's left or right hand, reads that hand's runtime
 * gesture data, decides visibility and target fill, then eases alpha and fill toward them each
 * frame. Gesture start and stop events and tracking-ready and tracking-lost events from the linker
 * change shared state (the hand, the post-trigger show window, the edge flags) that Update reads
 * on the next frame. The foreground icon follows either gesture activation edges or the local
 * player's mute flag, depending on the chosen source.
 */
using UnityEngine;
using UnityEngine.UI;

public class GestureIndicatorUI : MonoBehaviour
{
    [Header("Gesture Source")]
    [SerializeField] private BoneDrivenHandGestureEvent gestureEvent;
    [SerializeField] private bool useLeftHand = true;

    [Header("UI References")]
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Image foregroundIcon;
    [SerializeField] private Image ringFillImage;

    [Header("Indicator Visibility")]
    [Tooltip("Show the indicator when currentGestureDifference is at or below this value.")]
    [SerializeField] private float showThreshold = 0.35f;
    [SerializeField] private float alphaLerpSpeed = 10f;
    /// <summary>
    /// Length in seconds of the window after an accepted activation during which the indicator
    /// stays eligible to show even if the preview checks fail.
    /// </summary>
    [SerializeField] private float hideDelayAfterTrigger = 0.15f;

    [Header("Ring Fill")]
    [SerializeField] private RingFillMode ringFillMode = RingFillMode.PoseProgress;
    [SerializeField] private float fillLerpSpeed = 12f;
    [SerializeField] private bool requireValidDirectionForPreview = true;
    [SerializeField] private bool requireEmptyHandForPreview = true;

    [Header("Foreground Behavior")]
    [SerializeField] private bool manageForeground = true;

    [Tooltip("Choose whether the foreground is driven by gesture activation or the local player's mute state.")]
    [SerializeField] private ForegroundStateSource foregroundStateSource = ForegroundStateSource.GestureActivation;

    [Tooltip("Optional inversion for the external bool source.")]
    [SerializeField] private bool invertMuteState = false;

    [Tooltip("If true, apply different colors for default and triggered states.")]
    [SerializeField] private bool adjustForegroundColor = false;

    [SerializeField] private Sprite defaultIcon;

    [Tooltip("If true, swap between default and triggered sprite.")]
    [SerializeField] private bool swapForegroundSprite = true;

    [SerializeField] private Sprite triggeredIcon;
    [SerializeField] private Color defaultForegroundColor = Color.white;
    [SerializeField] private Color triggeredForegroundColor = Color.white;
    /// <summary>
    /// SetTriggered always shows the triggered look on activation; Toggle flips the current look on
    /// each activation edge.
    /// </summary>
    [SerializeField] private ForegroundTriggerMode foregroundTriggerMode = ForegroundTriggerMode.SetTriggered;

    [Tooltip("If true, reset to the default sprite/color when the gesture stops.")]
    [SerializeField] private bool restoreDefaultForegroundOnStop = true;

    [Tooltip("If true, reset to the default sprite/color whenever the indicator becomes visible again.")]
    [SerializeField] private bool restoreDefaultForegroundOnShow = true;

    /// <summary>
    /// Last state passed to SetForegroundState; Toggle mode reads it to decide which way to flip.
    /// </summary>
    private bool foregroundTriggeredState = false;

    [Header("Follow Settings")]
    [SerializeField] private Vector3 localOffset = new Vector3(0f, 0.3f, 0f);
    [SerializeField] private bool followHandRotation = true;

    [Header("Linker")]
    [SerializeField] private HandTrackingLinker linker;

    [Header("Performance")]
    [SerializeField] private float hiddenAlphaEpsilon = 0.001f;
    [SerializeField] private float hiddenFillEpsilon = 0.001f;

    private Autohand.Hand targetHand;
    /// <summary>
    /// Fill value eased toward the target; kept separately so the ring animates instead of jumping.
    /// </summary>
    private float currentDisplayedFill = 0f;
    /// <summary>
    /// Time.time until which the indicator may stay shown after an activation; 0 means no window is
    /// open.
    /// </summary>
    private float hideUntilTime = 0f;
    /// <summary>
    /// Previous activation state, used to act only on the frame where activation starts or stops.
    /// </summary>
    private bool wasActivatedLastFrame = false;
    private bool wasShowingLastFrame = false;
    private bool lastExternalBoolState = false;
    /// <summary>
    /// Lets the first mute reading apply even if it equals the default false in
    /// lastExternalBoolState.
    /// </summary>
    private bool hasResolvedInitialExternalState = false;

    /// <summary>
    /// Handle to the running show-window coroutine so a new activation or disabling can stop it.
    /// </summary>
    private Coroutine hideAfterTriggerRoutine;

    /// <summary>
    /// Unity calls this when the component is added or reset in the editor, giving the gesture
    /// source a default.
    /// </summary>
    private void Reset()
    {
        gestureEvent = GetComponent<BoneDrivenHandGestureEvent>();
    }

    /// <summary>
    /// Starts fully transparent and empty so nothing flashes before the first Update decides
    /// visibility.
    /// </summary>
    private void Awake()
    {
        if (gestureEvent == null)
        {
            gestureEvent = GetComponent<BoneDrivenHandGestureEvent>();
        }

        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
        }

        currentDisplayedFill = 0f;
        if (ringFillImage != null)
        {
            ringFillImage.fillAmount = 0f;
        }

        ApplyInitialForegroundState();
    }

    /// <summary>
    /// Subscriptions added here are removed in OnDisable, so toggling the component does not stack
    /// duplicate listeners.
    /// </summary>
    private void OnEnable()
    {
        if (gestureEvent == null)
        {
            gestureEvent = GetComponent<BoneDrivenHandGestureEvent>();
        }

        if (linker == null)
        {
            linker = FindFirstObjectByType<HandTrackingLinker>();
        }

        if (gestureEvent != null)
        {
            gestureEvent.OnGestureStartEvent.AddListener(HandleGestureActivated);
            gestureEvent.OnGestureStopEvent.AddListener(HandleGestureStopped);
        }

        if (linker != null)
        {
            linker.TrackingReady += HandleTrackingReady;
            linker.TrackingLost += HandleTrackingLost;

            // If tracking became ready before this subscription, the event has already fired, so
            // the handler runs directly to pick up the hand.
            if (linker.IsTrackingReady)
            {
                HandleTrackingReady();
            }
        }

        // Forced so the icon matches the current mute flag even if it has not changed since the
        // last reading.
        if (UsesLocalPlayerMuteState())
        {
            RefreshLocalPlayerMuteForegroundState(true);
        }
    }

    private void OnDisable()
    {
        if (gestureEvent != null)
        {
            gestureEvent.OnGestureStartEvent.RemoveListener(HandleGestureActivated);
            gestureEvent.OnGestureStopEvent.RemoveListener(HandleGestureStopped);
        }

        if (linker != null)
        {
            linker.TrackingReady -= HandleTrackingReady;
            linker.TrackingLost -= HandleTrackingLost;
        }

        // Stops the show-window coroutine so it does not outlive the disabled component.
        if (hideAfterTriggerRoutine != null)
        {
            StopCoroutine(hideAfterTriggerRoutine);
            hideAfterTriggerRoutine = null;
        }
    }

    /// <summary>
    /// Runs the per-frame decision: bail out and fade if there is no source, hand or tracking data,
    /// otherwise compute visibility and fill, move to the hand if anything is visible, then update
    /// the foreground.
    /// </summary>
    private void Update()
    {
        // Without a gesture source there is nothing to preview, so alpha and fill jump to zero
        // instead of easing.
        if (gestureEvent == null)
        {
            SnapHidden();
            return;
        }

        // Also re-resolves when the Unity object has been destroyed, since the reference can
        // outlive it.
        if (targetHand == null || targetHand.gameObject == null)
        {
            TryResolveTargetHand();
            if (targetHand == null)
            {
                UpdateCanvasAlpha(false);
                UpdateRingFill(0f);
                wasShowingLastFrame = false;

                if (UsesLocalPlayerMuteState())
                {
                    RefreshLocalPlayerMuteForegroundState(false);
                }

                return;
            }
        }

        BoneGestureRuntimeData runtimeData = gestureEvent.GetCurrentGestureData(targetHand);
        // With no data or inactive tracking, the indicator fades out rather than snapping, so a
        // brief dropout looks smooth.
        if (runtimeData == null || !gestureEvent.IsTrackingActive())
        {
            UpdateCanvasAlpha(false);
            UpdateRingFill(0f);
            wasShowingLastFrame = false;

            if (UsesLocalPlayerMuteState())
            {
                RefreshLocalPlayerMuteForegroundState(false);
            }

            return;
        }

        // Each check passes automatically when its require flag is off.
        bool directionValid = !requireValidDirectionForPreview || runtimeData.validPoseDirection;
        bool handValid = !requireEmptyHandForPreview || targetHand.holdingObj == null;
        bool passesPreviewThreshold = runtimeData.currentGestureDifference <= showThreshold;

        bool resolverManaged = gestureEvent.IsResolverManaged();
        // These two only matter when a resolver manages the gesture; otherwise they are forced
        // false.
        bool aggregateSelected = resolverManaged && gestureEvent.IsSelectedByResolver();
        bool isOwner = resolverManaged && gestureEvent.IsOwnedByResolver();
        bool currentActivated = runtimeData.currentActivatedPoseState;

        // When several gestures are arbitrated, only the selected or owning one may preview; an
        // unmanaged gesture always may.
        bool aggregationAllowed = !resolverManaged || aggregateSelected || isOwner;

        // An active pose always shows; otherwise it shows during the post-trigger window or when
        // all preview checks pass, and only if aggregation allows.
        bool shouldShow =
            currentActivated ||
            (aggregationAllowed && (Time.time < hideUntilTime || (passesPreviewThreshold && directionValid && handValid)));

        // Non-selected, non-owning resolver-managed gestures drive the ring toward zero unless
        // activated.
        float targetFill = (currentActivated || aggregationAllowed)
            ? GetTargetFillAmount(runtimeData, directionValid, handValid)
            : 0f;

        // In mute mode the icon reflects the mute flag, so it is never reset to default on show.
        bool shouldResetDefaultOnShow = restoreDefaultForegroundOnShow && !UsesLocalPlayerMuteState();

        if (shouldShow && !wasShowingLastFrame && shouldResetDefaultOnShow)
        {
            ApplyDefaultForegroundInstant();
        }

        // Moving is skipped only when the indicator is not due to show, is already transparent,
        // and has no fill shown or pending.
        bool needsTransformUpdate =
            shouldShow ||
            (canvasGroup != null && canvasGroup.alpha > hiddenAlphaEpsilon) ||
            currentDisplayedFill > hiddenFillEpsilon ||
            targetFill > hiddenFillEpsilon;

        if (needsTransformUpdate)
        {
            UpdateIndicatorTransform();
        }

        UpdateCanvasAlpha(shouldShow);
        UpdateRingFill(targetFill);

        // Mute mode polls the flag every frame; the activation edge logic below runs only in
        // gesture mode, so wasActivatedLastFrame stays unchanged while in mute mode.
        if (UsesLocalPlayerMuteState())
        {
            RefreshLocalPlayerMuteForegroundState(false);
        }
        else if (currentActivated != wasActivatedLastFrame)
        {
            // Recorded before acting so the branch runs once per change, not every frame the state
            // holds.
            wasActivatedLastFrame = currentActivated;

            if (currentActivated)
            {
                ApplyTriggerForegroundBehavior();
            }
            else if (restoreDefaultForegroundOnStop)
            {
                ApplyDefaultForegroundInstant();
            }
        }

        // Lets the next frame detect the hidden-to-shown edge for restoreDefaultForegroundOnShow.
        wasShowingLastFrame = shouldShow;
    }

    /// <summary>
    /// Leaves targetHand null when the manager, the chosen hand wrapper or its Hand is missing;
    /// Update then fades out and retries next frame.
    /// </summary>
    private void TryResolveTargetHand()
    {
        LocalPlayerManager manager = LocalPlayerManager.GetInstance;
        if (manager == null)
        {
            targetHand = null;
            return;
        }

        targetHand = useLeftHand
            ? manager.LeftHand?.Hand
            : manager.RightHand?.Hand;
    }

    private void UpdateIndicatorTransform()
    {
        if (targetHand == null)
        {
            return;
        }

        Transform handTransform = targetHand.transform;
        // The offset is in the hand's local space, so with the default (0, 0.3, 0) the indicator
        // sits 0.3 units along the hand's up axis, scaled by the hand transform.
        transform.position = handTransform.TransformPoint(localOffset);

        if (followHandRotation)
        {
            transform.rotation = handTransform.rotation;
        }
    }

    /// <summary>
    /// Returns a fill between 0 and 1; Update eases the displayed ring toward it.
    /// </summary>
    private float GetTargetFillAmount(BoneGestureRuntimeData runtimeData, bool directionValid, bool handValid)
    {
        if (runtimeData == null || gestureEvent == null)
        {
            return 0f;
        }

        // Match the main gesture hold behavior rather than the preview-difference behavior.
        if (ringFillMode == RingFillMode.ActivationReadiness)
        {
            // Already active reads as full; a pose that cannot activate reads as empty.
            if (runtimeData.currentActivatedPoseState)
            {
                return 1f;
            }

            if (!runtimeData.canActivate)
            {
                return 0f;
            }

            // A non-positive hold time means activation needs no hold, so readiness is full at
            // once.
            float requiredHoldTime = gestureEvent.requiredPoseHoldActivationTime;
            if (requiredHoldTime <= 0f)
            {
                return 1f;
            }

            // Elapsed time since the gesture began over the hold time; for a 0.5 s hold, 0.25 s in
            // gives 0.5.
            float progress = Time.time - runtimeData.gestureStartTime;
            return Mathf.Clamp01(progress / requiredHoldTime);
        }

        // Original similarity/distance preview behavior
        if (!directionValid || !handValid)
        {
            // Direction or hand checks failing give an empty ring even if the pose itself is
            // close.
            return 0f;
        }

        if (gestureEvent.maximumAllowedDifference <= 0f)
        {
            return 0f;
        }

        if (runtimeData.currentGestureDifference >= gestureEvent.maximumAllowedDifference)
        {
            return 0f;
        }

        // Linear closeness: with a maximum of 0.5 and a difference of 0.2, fill is 1 - 0.4 = 0.6;
        // a difference of 0 gives full.
        return Mathf.Clamp01(1f - (runtimeData.currentGestureDifference / gestureEvent.maximumAllowedDifference));
    }

    private void UpdateCanvasAlpha(bool visible)
    {
        if (canvasGroup == null)
        {
            return;
        }

        float targetAlpha = visible ? 1f : 0f;
        // MoveTowards gives a constant rate: at speed 10 a full fade takes 0.1 s regardless of
        // frame rate.
        canvasGroup.alpha = Mathf.MoveTowards(
            canvasGroup.alpha,
            targetAlpha,
            alphaLerpSpeed * Time.deltaTime
        );
    }

    private void UpdateRingFill(float targetFill)
    {
        if (ringFillImage == null)
        {
            return;
        }

        // Same constant-rate easing as alpha; at the default speed 12 the ring goes from empty to
        // full in about 0.083 s.
        currentDisplayedFill = Mathf.MoveTowards(
            currentDisplayedFill,
            targetFill,
            fillLerpSpeed * Time.deltaTime
        );

        ringFillImage.fillAmount = currentDisplayedFill;
    }

    /// <summary>
    /// Instant counterpart to the eased updates, used when there is no gesture source at all.
    /// </summary>
    private void SnapHidden()
    {
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
        }

        currentDisplayedFill = 0f;
        if (ringFillImage != null)
        {
            ringFillImage.fillAmount = 0f;
        }
    }

    /// <summary>
    /// Only the tracked hand's events count, and under a resolver only the owning gesture opens the
    /// show window.
    /// </summary>
    private void HandleGestureActivated(Autohand.Hand hand, BoneGestureRuntimeData runtimeData)
    {
        if (hand == null || hand != targetHand)
        {
            return;
        }

        if (gestureEvent != null && gestureEvent.IsResolverManaged() && !gestureEvent.IsOwnedByResolver())
        {
            return;
        }

        // Restarting replaces any running window so repeated activations extend it from the latest
        // one.
        if (hideAfterTriggerRoutine != null)
        {
            StopCoroutine(hideAfterTriggerRoutine);
        }

        hideAfterTriggerRoutine = StartCoroutine(HideAfterTriggerDelay());
    }

    /// <summary>
    /// Closes the show window at once; the coroutine may still be pending and will clear
    /// hideUntilTime again when it ends.
    /// </summary>
    private void HandleGestureStopped(Autohand.Hand hand, BoneGestureRuntimeData runtimeData)
    {
        if (hand == null || hand != targetHand)
        {
            return;
        }

        if (gestureEvent != null && gestureEvent.IsResolverManaged() && !gestureEvent.IsOwnedByResolver())
        {
            return;
        }

        hideUntilTime = 0f;

        if (!UsesLocalPlayerMuteState() && restoreDefaultForegroundOnStop)
        {
            ApplyDefaultForegroundInstant();
        }
    }

    /// <summary>
    /// Opens the show window, waits it out, then clears both the window and the stored handle.
    /// </summary>
    private System.Collections.IEnumerator HideAfterTriggerDelay()
    {
        hideUntilTime = Time.time + hideDelayAfterTrigger;
        yield return new WaitForSeconds(hideDelayAfterTrigger);
        hideUntilTime = 0f;
        hideAfterTriggerRoutine = null;
    }

    /// <summary>
    /// Re-resolves the hand and forces the mute icon so a reconnect shows the current flag.
    /// </summary>
    private void HandleTrackingReady()
    {
        TryResolveTargetHand();

        if (UsesLocalPlayerMuteState())
        {
            RefreshLocalPlayerMuteForegroundState(true);
        }
    }

    /// <summary>
    /// Clears the hand and edge flags so the next frame re-resolves and treats any activation as a
    /// fresh edge.
    /// </summary>
    private void HandleTrackingLost()
    {
        targetHand = null;
        hideUntilTime = 0f;
        wasActivatedLastFrame = false;
        wasShowingLastFrame = false;

        if (UsesLocalPlayerMuteState())
        {
            RefreshLocalPlayerMuteForegroundState(true);
            return;
        }

        if (restoreDefaultForegroundOnStop)
        {
            ApplyDefaultForegroundInstant();
        }
    }

    private bool UsesLocalPlayerMuteState()
    {
        return foregroundStateSource == ForegroundStateSource.LocalPlayerMuteState;
    }

    /// <summary>
    /// Called from Awake; in mute mode it may do nothing if the network player is not yet
    /// available, leaving the icon until OnEnable or Update retries.
    /// </summary>
    private void ApplyInitialForegroundState()
    {
        if (UsesLocalPlayerMuteState())
        {
            RefreshLocalPlayerMuteForegroundState(true);
            return;
        }

        ApplyDefaultForegroundInstant();
    }

    /// <summary>
    /// Applies the mute-derived state only when forced, on the first successful reading, or when
    /// the reading changes; a failed reading leaves everything as is.
    /// </summary>
    private void RefreshLocalPlayerMuteForegroundState(bool forceApply)
    {
        if (!UsesLocalPlayerMuteState())
        {
            return;
        }

        if (!TryGetLocalPlayerMuteState(out bool isMuted))
        {
            return;
        }

        if (invertMuteState)
        {
            isMuted = !isMuted;
        }

        // With invertMuteState on, muted shows the default look and unmuted shows the triggered
        // look.
        if (forceApply || !hasResolvedInitialExternalState || isMuted != lastExternalBoolState)
        {
            lastExternalBoolState = isMuted;
            hasResolvedInitialExternalState = true;
            SetForegroundState(isMuted);
        }
    }

    /// <summary>
    /// Returns false while the local network player or its nametag manager is unavailable.
    /// </summary>
    private bool TryGetLocalPlayerMuteState(out bool value)
    {
        value = false;

        NetworkPlayer networkPlayer = LocalPlayerManager.NetworkPlayerRef;
        if (networkPlayer == null || networkPlayer.NametagManager == null)
        {
            return false;
        }

        value = networkPlayer.NametagManager.IsMuted;
        return true;
    }

    private bool TryGetExternalBoolState(out bool value)
    {
        value = false;

        NetworkPlayer networkPlayer = LocalPlayerManager.NetworkPlayerRef;
        if (networkPlayer == null || networkPlayer.NametagManager == null)
        {
            return false;
        }

        value = networkPlayer.NametagManager.IsMuted;
        return true;
    }

    /// <summary>
    /// The state is stored even when foreground management is off or the icon is missing, so Toggle
    /// keeps a consistent base.
    /// </summary>
    private void SetForegroundState(bool triggered)
    {
        foregroundTriggeredState = triggered;

        if (!manageForeground || foregroundIcon == null)
        {
            return;
        }

        if (swapForegroundSprite)
        {
            Sprite targetSprite = triggered ? triggeredIcon : defaultIcon;

            // A missing sprite for that state leaves the current sprite instead of clearing it.
            if (targetSprite != null)
            {
                foregroundIcon.sprite = targetSprite;
            }
        }

        if (adjustForegroundColor)
        {
            foregroundIcon.color = triggered
                ? triggeredForegroundColor
                : defaultForegroundColor;
        }
    }

    private void ApplyDefaultForegroundInstant()
    {
        SetForegroundState(false);
    }

    /// <summary>
    /// With restoreDefaultForegroundOnStop on, each stop resets the stored state to default, so a
    /// Toggle activation starts from default again.
    /// </summary>
    private void ApplyTriggerForegroundBehavior()
    {
        if (!manageForeground)
        {
            return;
        }

        switch (foregroundTriggerMode)
        {
            case ForegroundTriggerMode.SetTriggered:
                SetForegroundState(true);
                break;

            case ForegroundTriggerMode.Toggle:
                SetForegroundState(!foregroundTriggeredState);
                break;
        }
    }
}
