/*
 * Drives Autohand's HandDistanceGrabber components from bone-gesture events while hands are
 * hand-tracked, placing each grabber at the index fingertip and aiming it where the main camera
 * looks. Gesture callbacks start pointing, stop it (possibly after a short grace window), or
 * select a target. Update then re-poses any active grabber each frame and ends grace windows that
 * expire or drift away from the execute pose. HandTrackingLinker input-mode events and the spawn
 * point's hand options control readiness. Each grabber's local pose and the spawn point's
 * distance-grab range are cached before they are overridden, and restored when hand tracking ends
 * or the component is disabled.
 */
using UnityEngine;
using Autohand;
using BrabeMex;

/// <summary>
/// Bridges HandTrackingLinker with Autohand's HandDistanceGrabber so that
/// the hands' distance grabbers can be pointed and selected via
/// bone-gesture events (it drives StartPointing / StopPointing / SelectTarget directly).
///
/// Required ACTIONS_EVENTS on the show-distance-grab gesture:
///   Left hand show  -> ActivateDistancePoint(Autohand.Hand, BoneGestureRuntimeData)
///   Right hand show -> ActivateDistancePoint(Autohand.Hand, BoneGestureRuntimeData)
///   Left hand hide  -> CancelDistancePoint(Autohand.Hand, BoneGestureRuntimeData)
///   Right hand hide -> CancelDistancePoint(Autohand.Hand, BoneGestureRuntimeData)
///
/// Required ACTIONS_EVENTS on the execute-distance-grab gesture:
///   Left hand execute  -> SelectDistanceGrabTarget(Autohand.Hand, BoneGestureRuntimeData)
///   Right hand execute -> SelectDistanceGrabTarget(Autohand.Hand, BoneGestureRuntimeData)
///
/// Usage:
///   Distance grab range and pointer pose are tracking-only overrides.
///   Pointing/selection is disabled on controllers.
///   On OnEnable, the component seeds from the current spawn point, then gesture
///   events and HandTrackingLinker mode changes refresh this component.
///
///   Call ForceRecheck to force a refresh.
/// </summary>
public class HandTrackingDistanceGrabber : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private HandTrackingLinker handTrackingLinker;

    /// <summary>
    /// Offset applied in the index tip's local space by TransformPoint, so it follows the tip's
    /// rotation and scale.
    /// </summary>
    [Header("Grabber Init")]
    [SerializeField] private Vector3 grabberOffset = new Vector3(0.0023f, 0.0134f, 0.1132f);

    [Header("Distance Grabbers")]
    private HandDistanceGrabber leftDistanceGrabber;
    private HandDistanceGrabber rightDistanceGrabber;
    /// <summary>
    /// Layers taken from the last resolved grabber; it is the only mask used by the camera raycast
    /// in GetCameraLookTarget.
    /// </summary>
    private LayerMask grabbableMask;

    [Header("Gesture References")]
    [Tooltip("Used to rearm the show gesture after execute so rapid show/execute/show loops do not lock out.")]
    [SerializeField] private BoneDrivenHandGestureEvent leftShowDistanceGrabGesture;
    [Tooltip("Used to rearm the show gesture after execute so rapid show/execute/show loops do not lock out.")]
    [SerializeField] private BoneDrivenHandGestureEvent rightShowDistanceGrabGesture;
    [SerializeField] private BoneDrivenHandGestureEvent leftExecuteDistanceGrabGesture;
    [SerializeField] private BoneDrivenHandGestureEvent rightExecuteDistanceGrabGesture;
    [Tooltip("Distance-grab ray range used only while hand tracking is active. The controller range is cached before this override is applied and restored when hand tracking ends.")]
    [SerializeField, Min(0f)] private float handTrackingDistanceGrabRange = 10f;

    [Header("Gesture Transition Settings")]
    [Tooltip("If the show gesture is lost, do not cancel immediately if the hand is already this close to the execute gesture.")]
    [SerializeField] private float executeGestureGraceThreshold = 0.35f;
    [Tooltip("How long to delay show-gesture cancellation once grace begins.")]
    [SerializeField] private float executeGestureGraceDuration = 0.15f;

    // ---- cached state ----

    private VXRLPlayerSpawnPoint spawnPoint;
    /// <summary>
    /// True when at least one bound hand passes IsHandTrackedForDistanceGrab; it is recomputed on
    /// every ReevaluateReadiness.
    /// </summary>
    private bool initialized = false;
    /// <summary>
    /// Gate checked by every gesture entry point and by Update. ReevaluateReadiness resets it to
    /// initialized, so a SetDistanceGrabEnabled(false) lasts only until the next readiness check.
    /// </summary>
    private bool distanceGrabEnabled = false;

    /// <summary>
    /// Cached per hand and kept while its tip Transform is non-null; see GetIndexFinger.
    /// </summary>
    private Finger cachedLeftIndexFinger;
    private Finger cachedRightIndexFinger;

    /// <summary>
    /// While a grace flag is set, pointing continues after the show gesture was lost, and
    /// ProcessPendingGrace decides each frame whether to stop it.
    /// </summary>
    private bool leftPendingGrace = false;
    private bool rightPendingGrace = false;
    private float leftGraceExpireTime = 0f;
    private float rightGraceExpireTime = 0f;
    /// <summary>
    /// Tracks whether this component started pointing on each grabber; Update only re-poses
    /// grabbers whose flag is set.
    /// </summary>
    private bool leftPointingActive = false;
    private bool rightPointingActive = false;

    private Camera cachedMainCamera;
    private Transform cachedMainCameraTransform;

    /// <summary>
    /// Local pose recorded before the first override of each grabber, so it can be restored under
    /// the same parent when tracking ends.
    /// </summary>
    private HandDistanceGrabber cachedLeftOriginalGrabber;
    private Vector3 cachedLeftOriginalLocalPosition;
    private Quaternion cachedLeftOriginalLocalRotation;
    private Vector3 cachedLeftOriginalLocalScale;
    private bool leftOriginalGrabberPoseCached = false;

    private HandDistanceGrabber cachedRightOriginalGrabber;
    private Vector3 cachedRightOriginalLocalPosition;
    private Quaternion cachedRightOriginalLocalRotation;
    private Vector3 cachedRightOriginalLocalScale;
    private bool rightOriginalGrabberPoseCached = false;

    /// <summary>
    /// Spawn point whose range was overridden; restoring writes back to this one even if spawnPoint
    /// changes later.
    /// </summary>
    private VXRLPlayerSpawnPoint cachedDistanceGrabSettingsSpawnPoint;
    private bool originalDistanceGrabSettingsCached = false;
    private Flaggable<float> originalDistanceGrabRange;

    /// <summary>
    /// Maximum camera raycast length, and the fallback aim distance when nothing is hit.
    /// </summary>
    private const float AimRayDistance = 100f;
    /// <summary>
    /// Aim vectors shorter than 0.01 units (squared length below 0.0001) are treated as degenerate;
    /// LookRotation would give no stable direction.
    /// </summary>
    private const float MinAimDirectionSqrMagnitude = 0.0001f;

    private void Awake()
    {
        // Runs early so a spawn point that disables distance grab turns the component off before
        // OnEnable/Start do any work.
        DisableIfSpawnPointDisablesDistanceGrab();
    }

    private void OnEnable()
    {
        // Setting enabled = false inside OnEnable stops setup here; OnDisable then runs its own
        // restore path.
        if (DisableIfSpawnPointDisablesDistanceGrab())
            return;

        // State is reset on each enable so flags from a previous enable cycle cannot leave a
        // grabber pointing.
        initialized = false;
        distanceGrabEnabled = false;
        leftPointingActive = false;
        rightPointingActive = false;
        ClearAllPendingGrace();
        CacheMainCamera();

        // Without a linker nothing can be tracked, so no subscriptions are made and the component
        // stays uninitialized.
        if (handTrackingLinker == null)
            return;

        handTrackingLinker.LeftHandInputModeChanged += HandleHandInputModeChanged;
        handTrackingLinker.RightHandInputModeChanged += HandleHandInputModeChanged;

        // Seeds readiness immediately, because no mode-change event may arrive if both hands are
        // already in their final mode.
        ReevaluateReadiness();
    }

    private void Start()
    {
        if (DisableIfSpawnPointDisablesDistanceGrab())
            return;

        // Re-run in Start because the spawn point and bound hands may only exist after every
        // Awake/OnEnable in the scene has run.
        ReevaluateReadiness();
    }

    private void OnDisable()
    {
        // Order matters: unsubscribe first so no mode event arrives mid-teardown, stop pointing,
        // then put grabber poses and the spawn range back to their cached values.
        if (handTrackingLinker != null)
        {
            handTrackingLinker.LeftHandInputModeChanged -= HandleHandInputModeChanged;
            handTrackingLinker.RightHandInputModeChanged -= HandleHandInputModeChanged;
        }

        ClearAllPendingGrace();
        StopAllPointing();
        RestoreAllOriginalGrabberPoses();
        RestoreOriginalDistanceGrabSettings();

        initialized = false;
        distanceGrabEnabled = false;
        leftPointingActive = false;
        rightPointingActive = false;
    }

    private void Update()
    {
        // Grace is processed before re-posing so a pointer that grace just ended is not moved
        // again this frame.
        ProcessPendingGrace(handTrackingLinker != null ? handTrackingLinker.BoundLeftHand : null);
        ProcessPendingGrace(handTrackingLinker != null ? handTrackingLinker.BoundRightHand : null);

        UpdateActivePointingGrabber(leftDistanceGrabber, leftPointingActive);
        UpdateActivePointingGrabber(rightDistanceGrabber, rightPointingActive);
    }

    // ================================================================
    //  PUBLIC GESTURE EVENT METHODS
    // ================================================================

    public void ActivateDistancePoint(Autohand.Hand hand, BoneGestureRuntimeData data)
    {
        // Show gesture: only for a tracked hand while enabled. A new show cancels any grace left
        // from an earlier hide.
        if (!distanceGrabEnabled || hand == null) return;
        if (!IsHandTrackedForDistanceGrab(hand)) return;

        ClearPendingGrace(hand);

        var grabber = GetGrabberForHand(hand);
        if (grabber == null) return;

        // InitializeGrabber fails when the index tip or main camera is missing, or the aim is
        // degenerate; pointing is then not started.
        if (!InitializeGrabber(grabber)) return;

        grabber.StartPointing();
        SetPointingActive(hand, true);
    }

    public void CancelDistancePoint(Autohand.Hand hand, BoneGestureRuntimeData data)
    {
        if (hand == null) return;

        var grabber = GetGrabberForHand(hand);
        if (grabber == null) return;

        // When distance grab is off or the hand is not tracked, no grace is given and pointing
        // stops at once.
        if (!distanceGrabEnabled || !IsHandTrackedForDistanceGrab(hand))
        {
            ClearPendingGrace(hand);
            grabber.StopPointing();
            SetPointingActive(hand, false);
            return;
        }

        // If the execute pose is already close (difference at most executeGestureGraceThreshold),
        // pointing continues for up to executeGestureGraceDuration so the transition show→execute
        // does not drop the pointer.
        if (IsNearExecuteDistanceGrabGesture(hand))
        {
            BeginPendingGrace(hand);
            return;
        }

        ClearPendingGrace(hand);
        grabber.StopPointing();
        SetPointingActive(hand, false);
    }

    public void SelectDistanceGrabTarget(Autohand.Hand hand, BoneGestureRuntimeData data)
    {
        if (!distanceGrabEnabled || hand == null) return;
        if (!IsHandTrackedForDistanceGrab(hand)) return;

        var grabber = GetGrabberForHand(hand);
        if (grabber == null) return;

        ClearPendingGrace(hand);

        // Starts pointing on the spot if execute arrives without an active show, so selection
        // still has a freshly aimed ray. Otherwise the pose is refreshed so the ray matches this
        // frame's fingertip and gaze.
        if (!IsPointingActive(hand))
        {
            if (!InitializeGrabber(grabber)) return;
            grabber.StartPointing();
            SetPointingActive(hand, true);
        }
        else
        {
            UpdateGrabberPose(grabber);
        }

        // Select, then stop pointing. The show gesture is rearmed without its stop event so the
        // next show can fire again right away without calling CancelDistancePoint.
        grabber.SelectTarget();
        grabber.StopPointing();
        SetPointingActive(hand, false);
        RearmShowGestureActivationLatch(hand);
    }

    public void SetDistanceGrabEnabled(bool enabled)
    {
        // Enabling is refused until readiness found a tracked hand and the spawn point allows
        // distance grab; disabling is always accepted.
        if (enabled && (!initialized || !IsDistanceGrabEnabledOnSpawnPoint()))
            return;

        distanceGrabEnabled = enabled;
        if (!enabled)
        {
            ClearAllPendingGrace();
            StopAllPointing();
        }
    }

    public void ForceRecheck()
    {
        // Readiness is re-evaluated even when inactive, so spawn settings and the cached grabbers
        // stay current.
        ReevaluateReadiness();

        if (!isActiveAndEnabled)
            return;

        // initialized being true implies handTrackingLinker is non-null, since
        // IsHandTrackedForDistanceGrab returns false without it; the bound-hand access below
        // relies on this.
        if (!initialized)
        {
            ClearAllPendingGrace();
            StopAllPointing();
            return;
        }

        ValidateHandState(handTrackingLinker.BoundLeftHand);
        ValidateHandState(handTrackingLinker.BoundRightHand);
    }

    private void HandleHandInputModeChanged(Autohand.Hand changedHand, HandInputMode previousMode, HandInputMode newMode)
    {
        // Readiness runs first, so the spawn range and distanceGrabEnabled reflect the new mode
        // before per-hand cleanup.
        ReevaluateReadiness();

        if (!isActiveAndEnabled)
            return;

        if (changedHand == null)
            return;

        // A hand leaving hand tracking loses its pointer, pose override and cached finger/grabber.
        // The spawn range is restored only once both hands are off tracking.
        if (newMode != HandInputMode.HandTracking)
        {
            ClearPendingGrace(changedHand);
            CancelHand(changedHand);
            RestoreOriginalGrabberPose(changedHand);
            ClearCachedReferencesForHand(changedHand);

            if (handTrackingLinker == null || handTrackingLinker.AreBothHandsNotTracked())
                RestoreOriginalDistanceGrabSettings();
        }
        else
        {
            ValidateHandState(changedHand);
        }
    }

    /// <summary>
    /// Called from OnEnable, Start, ForceRecheck and every mode change, so it must be repeatable.
    /// </summary>
    private void ReevaluateReadiness()
    {
        if (spawnPoint == null)
            spawnPoint = FindAnyObjectByType<VXRLPlayerSpawnPoint>();

        if (DisableIfSpawnPointDisablesDistanceGrab())
            return;

        // Example: the spawn range is 5 and both hands use controllers. When one hand becomes
        // tracked, 5 is cached and the range becomes handTrackingDistanceGrabRange (10 by
        // default). When both hands stop being tracked, 5 is written back.
        if (IsDistanceGrabEnabledOnSpawnPoint())
        {
            if (handTrackingLinker != null && !handTrackingLinker.AreBothHandsNotTracked())
            {
                CacheOriginalDistanceGrabSettingsIfNeeded();
                spawnPoint.handOptions.distanceGrabRange = handTrackingDistanceGrabRange;
            }
            else
            {
                RestoreOriginalDistanceGrabSettings();
            }
        }
        else
        {
            ClearAllPendingGrace();
            StopAllPointing();
            RestoreAllOriginalGrabberPoses();
            RestoreOriginalDistanceGrabSettings();
        }

        // Grabbers are resolved after the settings step, so the lookup happens on every readiness
        // pass even when distance grab is off.
        CacheDistanceGrabbers();

        bool leftReady = IsHandTrackedForDistanceGrab(handTrackingLinker != null ? handTrackingLinker.BoundLeftHand : null);
        bool rightReady = IsHandTrackedForDistanceGrab(handTrackingLinker != null ? handTrackingLinker.BoundRightHand : null);

        initialized = leftReady || rightReady;
        distanceGrabEnabled = initialized;

        // A hand that is not ready loses any pending grace; its pointing is stopped by other paths
        // (CancelHand or ProcessPendingGrace).
        if (!leftReady)
            ClearPendingGrace(true);
        if (!rightReady)
            ClearPendingGrace(false);
    }

    private bool IsDistanceGrabEnabledOnSpawnPoint()
    {
        return spawnPoint != null && spawnPoint.handOptions.enableDistGrab;
    }

    /// <summary>
    /// A missing spawn point returns false, so the component stays enabled; only a found spawn
    /// point with enableDistGrab off disables it.
    /// </summary>
    private bool DisableIfSpawnPointDisablesDistanceGrab()
    {
        if (spawnPoint == null)
            spawnPoint = FindAnyObjectByType<VXRLPlayerSpawnPoint>();

        if (spawnPoint == null || spawnPoint.handOptions.enableDistGrab)
            return false;

        enabled = false;
        return true;
    }

    /// <summary>
    /// A hand counts as tracked only when all of these hold: the spawn point allows distance grab,
    /// the linker's tracking component for that side is active, it is bound to this exact hand, and
    /// it has a controllerLink.
    /// </summary>
    private bool IsHandTrackedForDistanceGrab(Autohand.Hand hand)
    {
        if (hand == null || handTrackingLinker == null)
            return false;

        if (!IsDistanceGrabEnabledOnSpawnPoint())
            return false;

        OpenXRAutoHandTracking trackingHand = hand.left
            ? handTrackingLinker.LeftTrackingHand
            : handTrackingLinker.RightTrackingHand;

        if (trackingHand == null)
            return false;

        if (!trackingHand.isActiveAndEnabled)
            return false;

        if (trackingHand.hand != hand)
            return false;

        if (trackingHand.controllerLink == null)
            return false;

        return true;
    }

    private void ValidateHandState(Autohand.Hand hand)
    {
        if (hand == null)
            return;

        // Untracked hands are torn down the same way as in HandleHandInputModeChanged; tracked
        // hands get their grabber initialized, which caches the original pose.
        if (!IsHandTrackedForDistanceGrab(hand))
        {
            ClearPendingGrace(hand);
            CancelHand(hand);
            RestoreOriginalGrabberPose(hand);
            ClearCachedReferencesForHand(hand);
            return;
        }

        var grabber = GetGrabberForHand(hand);
        if (grabber == null)
            return;

        InitializeGrabber(grabber);
    }

    /// <summary>
    /// Stops pointing even when the grabber lookup fails, by still clearing the pointing flag.
    /// </summary>
    private void CancelHand(Autohand.Hand hand)
    {
        if (hand == null)
            return;

        ClearPendingGrace(hand);

        var grabber = GetGrabberForHand(hand);
        if (grabber != null)
            grabber.StopPointing();

        SetPointingActive(hand, false);
    }

    /// <summary>
    /// Clearing these references makes GetGrabberForHand and GetIndexFinger look them up again the
    /// next time this hand is used.
    /// </summary>
    private void ClearCachedReferencesForHand(Autohand.Hand hand)
    {
        if (hand == null)
            return;

        if (hand.left)
        {
            leftDistanceGrabber = null;
            cachedLeftIndexFinger = null;
            leftPointingActive = false;
        }
        else
        {
            rightDistanceGrabber = null;
            cachedRightIndexFinger = null;
            rightPointingActive = false;
        }
    }

    // ================================================================
    //  SHOW GESTURE LATCH REARM
    // ================================================================

    private void RearmShowGestureActivationLatch(Autohand.Hand hand)
    {
        BoneDrivenHandGestureEvent showGesture = GetShowGestureForHand(hand);
        if (showGesture == null)
            return;

        // Lets the show gesture fire again without emitting its hide event, which would otherwise
        // call CancelDistancePoint.
        showGesture.RearmActivationWithoutStopEvent(hand);
    }

    private BoneDrivenHandGestureEvent GetShowGestureForHand(Autohand.Hand hand)
    {
        if (hand == null)
            return null;

        return hand.left ? leftShowDistanceGrabGesture : rightShowDistanceGrabGesture;
    }

    // ================================================================
    //  GRACE PERIOD
    // ================================================================

    private void ProcessPendingGrace(Autohand.Hand hand)
    {
        // Runs each frame per bound hand. Grace ends with StopPointing when the grabber is gone,
        // distance grab is off, the hand is untracked, the time has run out, or the hand moved
        // away from the execute pose.
        if (hand == null)
            return;

        if (!IsPendingGraceActive(hand))
            return;

        var grabber = GetGrabberForHand(hand);
        if (grabber == null)
        {
            ClearPendingGrace(hand);
            SetPointingActive(hand, false);
            return;
        }

        if (!distanceGrabEnabled || !IsHandTrackedForDistanceGrab(hand))
        {
            ClearPendingGrace(hand);
            grabber.StopPointing();
            SetPointingActive(hand, false);
            return;
        }

        // Example: hide at Time.time 12.00 with duration 0.15 sets expiry 12.15. At 12.15 or later
        // pointing stops unless execute already selected.
        if (Time.time >= GetGraceExpireTime(hand))
        {
            ClearPendingGrace(hand);
            grabber.StopPointing();
            SetPointingActive(hand, false);
            return;
        }

        if (!IsNearExecuteDistanceGrabGesture(hand))
        {
            ClearPendingGrace(hand);
            grabber.StopPointing();
            SetPointingActive(hand, false);
        }
    }

    /// <summary>
    /// Calling this again while grace is pending pushes the expiry time forward from the current
    /// time.
    /// </summary>
    private void BeginPendingGrace(Autohand.Hand hand)
    {
        if (hand == null)
            return;

        if (hand.left)
        {
            leftPendingGrace = true;
            leftGraceExpireTime = Time.time + executeGestureGraceDuration;
        }
        else
        {
            rightPendingGrace = true;
            rightGraceExpireTime = Time.time + executeGestureGraceDuration;
        }
    }

    private bool IsPendingGraceActive(Autohand.Hand hand)
    {
        if (hand == null) return false;
        return hand.left ? leftPendingGrace : rightPendingGrace;
    }

    private float GetGraceExpireTime(Autohand.Hand hand)
    {
        if (hand == null) return 0f;
        return hand.left ? leftGraceExpireTime : rightGraceExpireTime;
    }

    private void ClearPendingGrace(Autohand.Hand hand)
    {
        if (hand == null) return;
        ClearPendingGrace(hand.left);
    }

    private void ClearPendingGrace(bool isLeft)
    {
        if (isLeft)
        {
            leftPendingGrace = false;
            leftGraceExpireTime = 0f;
        }
        else
        {
            rightPendingGrace = false;
            rightGraceExpireTime = 0f;
        }
    }

    private void ClearAllPendingGrace()
    {
        ClearPendingGrace(true);
        ClearPendingGrace(false);
    }

    /// <summary>
    /// Near means the execute gesture is tracking, the hand holds nothing, the pose direction is
    /// valid, and currentGestureDifference ≤ threshold. For example 0.30 against 0.35 starts grace,
    /// 0.50 stops at once.
    /// </summary>
    private bool IsNearExecuteDistanceGrabGesture(Autohand.Hand hand)
    {
        BoneDrivenHandGestureEvent executeGesture = GetExecuteGestureForHand(hand);
        if (executeGesture == null || hand == null)
            return false;

        if (!executeGesture.IsTrackingActive())
            return false;

        // A hand that already holds an object gets no grace, so its pointer stops as soon as the
        // show gesture ends.
        if (hand.holdingObj != null)
            return false;

        BoneGestureRuntimeData data = executeGesture.GetCurrentGestureData(hand);
        if (data == null)
            return false;

        if (!data.validPoseDirection)
            return false;

        return data.currentGestureDifference <= executeGestureGraceThreshold;
    }

    private BoneDrivenHandGestureEvent GetExecuteGestureForHand(Autohand.Hand hand)
    {
        if (hand == null)
            return null;

        return hand.left ? leftExecuteDistanceGrabGesture : rightExecuteDistanceGrabGesture;
    }

    // ================================================================
    //  GRABBER CACHE
    // ================================================================

    private HandDistanceGrabber GetGrabberForHand(Autohand.Hand hand)
    {
        if (hand == null)
            return null;

        // A cached grabber is kept while its primaryHand still has the right side; otherwise the
        // hand's children are searched again.
        if (hand.left)
        {
            if (!IsValidGrabber(leftDistanceGrabber, true))
                leftDistanceGrabber = CacheGrabberFromHand(hand);

            return leftDistanceGrabber;
        }

        if (!IsValidGrabber(rightDistanceGrabber, false))
            rightDistanceGrabber = CacheGrabberFromHand(hand);

        return rightDistanceGrabber;
    }

    private void CacheDistanceGrabbers()
    {
        if (handTrackingLinker == null)
            return;

        var leftHand = handTrackingLinker.BoundLeftHand;
        var rightHand = handTrackingLinker.BoundRightHand;

        // Only replaces invalid cache entries, so repeated readiness passes do not search the
        // hierarchy each time.
        if (!IsValidGrabber(leftDistanceGrabber, true) && leftHand != null)
            leftDistanceGrabber = CacheGrabberFromHand(leftHand);

        if (!IsValidGrabber(rightDistanceGrabber, false) && rightHand != null)
            rightDistanceGrabber = CacheGrabberFromHand(rightHand);
    }

    private HandDistanceGrabber CacheGrabberFromHand(Autohand.Hand hand)
    {
        if (hand == null)
            return null;

        // Includes inactive children, so a grabber whose GameObject is disabled is still found.
        HandDistanceGrabber grabber = hand.GetComponentInChildren<HandDistanceGrabber>(true);
        if (grabber == null)
            return null;

        if (grabber.primaryHand == null)
            return null;

        // A grabber belonging to a different hand object is rejected, and null is returned.
        if (grabber.primaryHand != hand)
            return null;

        grabbableMask = grabber.layers;
        return grabber;
    }

    /// <summary>
    /// Checks handedness only, not that primaryHand is the currently bound hand.
    /// </summary>
    private static bool IsValidGrabber(HandDistanceGrabber grabber, bool isLeft)
    {
        return grabber != null
            && grabber.primaryHand != null
            && grabber.primaryHand.left == isLeft;
    }

    private void CacheOriginalGrabberPoseIfNeeded(HandDistanceGrabber grabber)
    {
        if (grabber == null || grabber.primaryHand == null)
            return;

        Transform t = grabber.transform;

        if (grabber.primaryHand.left)
        {
            // The pose is recorded once per grabber instance; a different grabber on the same side
            // replaces the record.
            if (leftOriginalGrabberPoseCached && cachedLeftOriginalGrabber == grabber)
                return;

            cachedLeftOriginalGrabber = grabber;
            cachedLeftOriginalLocalPosition = t.localPosition;
            cachedLeftOriginalLocalRotation = t.localRotation;
            cachedLeftOriginalLocalScale = t.localScale;
            leftOriginalGrabberPoseCached = true;
            return;
        }

        if (rightOriginalGrabberPoseCached && cachedRightOriginalGrabber == grabber)
            return;

        cachedRightOriginalGrabber = grabber;
        cachedRightOriginalLocalPosition = t.localPosition;
        cachedRightOriginalLocalRotation = t.localRotation;
        cachedRightOriginalLocalScale = t.localScale;
        rightOriginalGrabberPoseCached = true;
    }

    private void RestoreOriginalGrabberPose(Autohand.Hand hand)
    {
        if (hand == null)
            return;

        if (hand.left)
        {
            // The cache flags are cleared even when the grabber was destroyed, so a later grabber
            // records its own pose afresh.
            if (leftOriginalGrabberPoseCached && cachedLeftOriginalGrabber != null)
            {
                Transform t = cachedLeftOriginalGrabber.transform;
                t.localPosition = cachedLeftOriginalLocalPosition;
                t.localRotation = cachedLeftOriginalLocalRotation;
                t.localScale = cachedLeftOriginalLocalScale;
            }

            cachedLeftOriginalGrabber = null;
            leftOriginalGrabberPoseCached = false;
        }
        else
        {
            if (rightOriginalGrabberPoseCached && cachedRightOriginalGrabber != null)
            {
                Transform t = cachedRightOriginalGrabber.transform;
                t.localPosition = cachedRightOriginalLocalPosition;
                t.localRotation = cachedRightOriginalLocalRotation;
                t.localScale = cachedRightOriginalLocalScale;
            }

            cachedRightOriginalGrabber = null;
            rightOriginalGrabberPoseCached = false;
        }
    }

    /// <summary>
    /// Unlike the per-hand version, this restores both sides without needing Hand references, for
    /// use in OnDisable and when the spawn point disables distance grab.
    /// </summary>
    private void RestoreAllOriginalGrabberPoses()
    {
        if (leftOriginalGrabberPoseCached && cachedLeftOriginalGrabber != null)
        {
            Transform t = cachedLeftOriginalGrabber.transform;
            t.localPosition = cachedLeftOriginalLocalPosition;
            t.localRotation = cachedLeftOriginalLocalRotation;
            t.localScale = cachedLeftOriginalLocalScale;
        }

        if (rightOriginalGrabberPoseCached && cachedRightOriginalGrabber != null)
        {
            Transform t = cachedRightOriginalGrabber.transform;
            t.localPosition = cachedRightOriginalLocalPosition;
            t.localRotation = cachedRightOriginalLocalRotation;
            t.localScale = cachedRightOriginalLocalScale;
        }

        cachedLeftOriginalGrabber = null;
        cachedRightOriginalGrabber = null;
        leftOriginalGrabberPoseCached = false;
        rightOriginalGrabberPoseCached = false;
    }

    private void CacheOriginalDistanceGrabSettingsIfNeeded()
    {
        if (spawnPoint == null)
            return;

        // The first value seen for a spawn point is kept, so repeated readiness passes never
        // record the overridden range as the original.
        if (originalDistanceGrabSettingsCached && cachedDistanceGrabSettingsSpawnPoint == spawnPoint)
            return;

        cachedDistanceGrabSettingsSpawnPoint = spawnPoint;
        originalDistanceGrabRange = spawnPoint.handOptions.distanceGrabRange;
        originalDistanceGrabSettingsCached = true;
    }

    private void RestoreOriginalDistanceGrabSettings()
    {
        // Does nothing when nothing was cached, so repeated calls never write a stale value.
        if (!originalDistanceGrabSettingsCached)
            return;

        if (cachedDistanceGrabSettingsSpawnPoint != null)
            cachedDistanceGrabSettingsSpawnPoint.handOptions.distanceGrabRange = originalDistanceGrabRange;

        cachedDistanceGrabSettingsSpawnPoint = null;
        originalDistanceGrabSettingsCached = false;
    }

    // ================================================================
    //  POINTING STATE
    // ================================================================

    private void StopAllPointing()
    {
        // The pointing flags are cleared even for null grabbers, so Update cannot re-pose a
        // grabber afterwards.
        if (leftDistanceGrabber != null) leftDistanceGrabber.StopPointing();
        if (rightDistanceGrabber != null) rightDistanceGrabber.StopPointing();

        leftPointingActive = false;
        rightPointingActive = false;
    }

    private void SetPointingActive(Autohand.Hand hand, bool active)
    {
        if (hand == null) return;

        if (hand.left)
            leftPointingActive = active;
        else
            rightPointingActive = active;
    }

    private bool IsPointingActive(Autohand.Hand hand)
    {
        if (hand == null) return false;
        return hand.left ? leftPointingActive : rightPointingActive;
    }

    // ================================================================
    //  GRABBER ORIENTATION
    // ================================================================

    /// <summary>
    /// Per-frame update — called only while pointing is active.
    /// Positions the grabber at the offset index tip and aims it at the camera look target.
    /// Uses the already-initialized grabber.primaryHand instead of resolving handedness.
    /// </summary>
    private void UpdateActivePointingGrabber(HandDistanceGrabber grabber, bool isActive)
    {
        if (!isActive || grabber == null || grabber.primaryHand == null)
            return;

        // Checks are repeated each frame because tracking can be lost between mode events.
        if (!distanceGrabEnabled)
            return;

        if (!IsHandTrackedForDistanceGrab(grabber.primaryHand))
            return;

        UpdateGrabberPose(grabber);
    }

    /// <summary>
    /// Setup call — caches the original pose, grabs the layer mask and confirms the index finger
    /// is available before updating the pose.
    /// </summary>
    private bool InitializeGrabber(HandDistanceGrabber grabber)
    {
        if (grabber == null || grabber.primaryHand == null)
            return false;

        // The original pose is recorded before UpdateGrabberPose moves the grabber, so the restore
        // returns to the unmodified pose.
        CacheOriginalGrabberPoseIfNeeded(grabber);

        grabbableMask = grabber.layers;

        var indexFinger = GetIndexFinger(grabber.primaryHand);
        if (indexFinger?.tip == null)
            return false;

        return UpdateGrabberPose(grabber);
    }

    /// <summary>
    /// Cached per-hand index finger lookup.
    /// </summary>
    private Finger GetIndexFinger(Autohand.Hand hand)
    {
        if (hand == null)
            return null;

        Finger cached = hand.left ? cachedLeftIndexFinger : cachedRightIndexFinger;
        if (cached != null && cached.tip != null)
            return cached;

        // Takes the first non-null finger whose fingerType is index; null when the hand has none.
        Finger[] fingers = hand.fingers;
        if (fingers == null)
            return null;

        for (int i = 0; i < fingers.Length; i++)
        {
            Finger finger = fingers[i];
            if (finger == null)
                continue;

            if (finger.fingerType != FingerEnum.index)
                continue;

            if (hand.left)
                cachedLeftIndexFinger = finger;
            else
                cachedRightIndexFinger = finger;

            return finger;
        }

        return null;
    }

    /// <summary>
    /// Sets the grabber position from the index tip and its aim orientation from the camera.
    /// </summary>
    private bool UpdateGrabberPose(HandDistanceGrabber grabber)
    {
        if (grabber == null || grabber.primaryHand == null)
            return false;

        // Fails when Camera.main is absent; the grabber is then left where it was.
        if (!TryGetMainCameraTransform(out Transform camTransform))
            return false;

        Finger indexFinger = GetIndexFinger(grabber.primaryHand);
        if (indexFinger?.tip == null)
            return false;

        Transform indexTip = indexFinger.tip;
        Transform grabberTransform = grabber.transform;

        // Position is written before the aim check, so a degenerate aim still moves the grabber
        // but keeps its previous rotation.
        Vector3 finalPosition = indexTip.TransformPoint(grabberOffset);
        grabberTransform.position = finalPosition;

        Vector3 aimTarget = GetCameraLookTarget(camTransform, finalPosition);
        Vector3 aimDirection = aimTarget - finalPosition;

        if (aimDirection.sqrMagnitude < MinAimDirectionSqrMagnitude)
            return false;

        // Uses the camera's up as the reference so the grabber's roll follows the head rather than
        // the finger.
        grabberTransform.rotation = Quaternion.LookRotation(aimDirection.normalized, camTransform.up);
        return true;
    }

    private Vector3 GetCameraLookTarget(Transform camTransform, Vector3 originForFallback)
    {
        Vector3 rayOrigin = camTransform.position;
        Vector3 rayForward = camTransform.forward;

        // Raycast along the camera forward and use the hit point as the pointer target.
        // If no hit, fall back to a fixed distance along the same camera-forward ray
        // so the pointer still visibly aims with the head.
        if (Physics.Raycast(rayOrigin, rayForward, out RaycastHit hit, AimRayDistance, grabbableMask, QueryTriggerInteraction.Ignore))
            return hit.point;

        return rayOrigin + rayForward * AimRayDistance;
    }


    private bool TryGetMainCameraTransform(out Transform camTransform)
    {
        // Camera.main is queried again when the cached camera was destroyed or never found, such
        // as after a scene change.
        if (cachedMainCamera == null || cachedMainCameraTransform == null)
            CacheMainCamera();

        if (cachedMainCamera == null || cachedMainCameraTransform == null)
        {
            camTransform = null;
            return false;
        }

        camTransform = cachedMainCameraTransform;
        return true;
    }

    private void CacheMainCamera()
    {
        cachedMainCamera = Camera.main;
        cachedMainCameraTransform = cachedMainCamera != null ? cachedMainCamera.transform : null;
    }
}
