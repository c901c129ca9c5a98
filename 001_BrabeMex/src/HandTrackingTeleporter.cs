/*
 * Drives a teleport source from hand-tracking gestures through three public entry points that take
 * a hand and gesture data: StartTeleport, ExecuteTeleport and
 * CancelTeleportUnlessNearExecuteGesture. While a teleport is active, the source's aimer is
 * swapped for a hidden proxy transform. The proxy is re-aimed on every Update and again before
 * render, using a head gaze raycast, then a flattened head-yaw target, then the original aimer
 * rotation. After execute, a coroutine restores the original aimer and waits out a lockout. Start
 * attempts blocked in that window are queued and later replayed by re-arming the show gesture.
 * Availability is recomputed when the linker reports a mode change on the teleport hand, and
 * teleporting is turned off whenever that hand is not tracked.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Handles instant, hold-to-aim hand-tracking teleportation for the teleporter prefab.
///
/// Current behavior:
/// - only the configured teleport hand may start teleport
/// - show gesture starts teleport
/// - execute gesture commits teleport
/// - losing show gesture cancels teleport, except for a brief grace window if the
///   hand is already close to the execute gesture
/// - teleport field's internal Aimer Transform is temporarily replaced by a proxy
///   during active hand tracking aiming
/// - proxy position stays fixed while position freezing is enabled
/// - proxy rotation comes from the player's headset/camera ray
/// - if the ray does not land on ground, it falls back to a horizontal ray based on
///   the player's head yaw
/// - after execute, keep the proxy alive briefly and re-arm only once the show gesture
///   is held again and the execute gesture is no longer active
/// </summary>
public class HandTrackingTeleporter : MonoBehaviour
{
    /// <summary>
    /// Supplies the current teleport hand and its tracking component. When it is null, OnEnable
    /// subscribes to nothing and IsTeleportHandTracked always returns false, so teleporting never
    /// becomes enabled.
    /// </summary>
    [Header("References")]
    [SerializeField] private HandTrackingLinker handTrackingLinker;

    /// <summary>
    /// Read only when replaying a queued start. When it is null, queued starts are consumed and
    /// dropped.
    /// </summary>
    [SerializeField] private BoneDrivenHandGestureEvent showTeleportGesture;
    /// <summary>
    /// Supplies the gesture-difference score used by the grace check. When it is null,
    /// IsNearExecuteGesture returns false, so losing the show gesture always cancels at once.
    /// </summary>
    [SerializeField] private BoneDrivenHandGestureEvent executeTeleportGesture;

    [Header("Execute Transition")]
    [SerializeField] private float postExecuteLockoutDuration = 0.15f;
    /// <summary>
    /// StartCoroutine runs the routine up to its first yield, so a value of 0 or less restores the
    /// original aimer inside ExecuteTeleport itself.
    /// </summary>
    [SerializeField] private float restoreAimerDelay = 0.05f;

    [Header("Gesture Transition Settings")]
    [Tooltip("If the show gesture is lost, do not cancel teleport if the hand is already this close to the execute gesture.")]
    [SerializeField] private float executeGestureGraceThreshold = 0.35f;

    [Tooltip("How long we keep teleport alive while waiting for the execute gesture to fully activate.")]
    [SerializeField] private float executeGestureGraceDuration = 0.15f;

    /// <summary>
    /// A squared length of 0.0001 is a length of 0.01; shorter vectors are treated as having no
    /// usable direction.
    /// </summary>
    private const float MinDirectionSqrMagnitude = 0.0001f;

    [Header("Aimer Proxy")]
    [Tooltip("Freeze teleport origin position when teleport starts. Recommended for hand tracking so the execute gesture does not move the ray origin.")]
    [SerializeField] private bool freezePosition = true;

    [Header("Head Projected Aim")]
    [Tooltip("Aim the teleport proxy toward the world point hit by the player's headset gaze ray.")]
    [SerializeField] private bool useHeadProjectedAim = true;

    [Tooltip("Layers the headset gaze ray is allowed to hit. Ideally only ground/teleportable surfaces.")]
    [SerializeField] private LayerMask headAimLayerMask = ~0;

    [Tooltip("Maximum distance for the headset gaze ray.")]
    [SerializeField] private float headAimMaxDistance = 25f;

    [Tooltip("If the head gaze ray does not hit ground, aim this far outward using flattened head yaw.")]
    [SerializeField] private float fallbackHeadAimDistance = 8f;

    [Tooltip("Used only if we cannot find ground below the player's head.")]
    [SerializeField] private float fallbackGroundY = 0f;

    [Tooltip("Ignore gaze hits that are extremely close to the head.")]
    [SerializeField] private float minHeadAimHitDistance = 0.15f;

    [Tooltip("Ignore target points that are too close to the teleport aimer origin.")]
    [SerializeField] private float minAimerToTargetDistance = 0.05f;

    [SerializeField] private QueryTriggerInteraction headAimTriggerInteraction = QueryTriggerInteraction.Ignore;

    [Header("Ground Origin Fallback")]
    [Tooltip("When using yaw fallback, first try to find the ground below the player's head.")]
    [SerializeField] private bool useGroundBelowHeadForFallbackOrigin = true;

    /// <summary>
    /// The downward ray starts this far above the head and travels groundFindDistance. With 1.5 and
    /// 5 it finds ground down to 3.5 below the head.
    /// </summary>
    [SerializeField] private float groundFindUpOffset = 1.5f;
    [SerializeField] private float groundFindDistance = 5f;

    [Header("Aim Smoothing")]
    [SerializeField] private bool smoothHeadAim = true;
    /// <summary>
    /// Exponential smoothing rate. At 72 frames per second, t = 1 - e^(-24/72) ≈ 0.28 of the
    /// remaining angle is covered each frame.
    /// </summary>
    [SerializeField] private float aimSmoothSpeed = 24f;
    /// <summary>
    /// Angles at or above this, in degrees, are applied instantly instead of slerped.
    /// </summary>
    [SerializeField] private float aimSnapIfAngleGreaterThan = 35f;

    /// <summary>
    /// True from ExecuteTeleport until FinishExecuteAfterDelay ends. While true, CancelTeleport
    /// does nothing and StartTeleport only queues.
    /// </summary>
    private bool executeInProgress;
    /// <summary>
    /// Time.time before which StartTeleport queues instead of starting.
    /// </summary>
    private float blockStartTeleportUntilTime;
    /// <summary>
    /// The hand that started the current teleport; execute and show-loss calls from any other hand
    /// are ignored.
    /// </summary>
    private Autohand.Hand activeTeleportHand;

    /// <summary>
    /// Found lazily by FindAnyObjectByType in ReevaluateTeleportAvailability and kept once found.
    /// </summary>
    private VXRLTeleportSource teleporter;

    private bool teleportingEnabled;
    /// <summary>
    /// True once settings are ready and a teleport hand exists, even an untracked one.
    /// SetTeleportingEnabled(true) is ignored until then.
    /// </summary>
    private bool initialized;
    private bool teleportActive;

    /// <summary>
    /// The source's own aimer, restored after aiming. The proxy is never stored here.
    /// </summary>
    private Transform originalAimer;
    private Transform teleportAimerProxy;
    private bool usingTeleportAimerProxy;
    /// <summary>
    /// False means the next ApplyProxyRotation snaps instead of smoothing.
    /// </summary>
    private bool proxyAimInitialized;
    private Vector3 lockedAimerPosition;
    private Transform cachedHeadTransform;

    private bool pendingExecuteGrace;
    private float executeGraceExpireTime;
    private Autohand.Hand pendingExecuteGraceHand;

    /// <summary>
    /// Holds at most one pending start; a newer queued hand overwrites the older one.
    /// </summary>
    private bool queuedShowStartAfterTeleportCleanup;
    private Autohand.Hand queuedShowStartHand;

    private Coroutine finishExecuteRoutine;

    /// <summary>
    /// Resets all gesture state, then hooks the before-render pass. That hook is added even without
    /// a linker; it only acts while a teleport is active.
    /// </summary>
    private void OnEnable()
    {
        initialized = false;
        teleportingEnabled = false;
        teleportActive = false;
        executeInProgress = false;
        blockStartTeleportUntilTime = 0f;
        activeTeleportHand = null;
        pendingExecuteGrace = false;
        executeGraceExpireTime = 0f;
        pendingExecuteGraceHand = null;
        queuedShowStartAfterTeleportCleanup = false;
        queuedShowStartHand = null;

        Application.onBeforeRender += HandleBeforeRender;

        if (handTrackingLinker == null)
            return;

        handTrackingLinker.LeftHandInputModeChanged += HandleHandInputModeChanged;
        handTrackingLinker.RightHandInputModeChanged += HandleHandInputModeChanged;

        // Availability is evaluated here only when a linker exists, so without one initialized
        // stays false.
        ReevaluateTeleportAvailability();
    }

    /// <summary>
    /// Stops the execute coroutine first so it cannot later restore the aimer or re-enable starts
    /// on a disabled component.
    /// </summary>
    private void OnDisable()
    {
        Application.onBeforeRender -= HandleBeforeRender;

        if (handTrackingLinker != null)
        {
            handTrackingLinker.LeftHandInputModeChanged -= HandleHandInputModeChanged;
            handTrackingLinker.RightHandInputModeChanged -= HandleHandInputModeChanged;
        }

        if (finishExecuteRoutine != null)
        {
            StopCoroutine(finishExecuteRoutine);
            finishExecuteRoutine = null;
        }

        executeInProgress = false;
        blockStartTeleportUntilTime = 0f;
        ClearPendingExecuteGrace();
        ClearQueuedShowStart();

        // Cancels while teleportActive is still true; it is cleared only after the source is told
        // to cancel and the aimer is restored.
        if (teleportActive && teleporter != null)
            teleporter.ManualCancelTeleport();

        RestoreOriginalAimer();

        initialized = false;
        teleportingEnabled = false;
        teleportActive = false;
        activeTeleportHand = null;
    }

    /// <summary>
    /// The proxy uses HideAndDontSave, so it is not cleaned up with the scene and must be destroyed
    /// here.
    /// </summary>
    private void OnDestroy()
    {
        if (teleportAimerProxy != null)
            Destroy(teleportAimerProxy.gameObject);
    }

    /// <summary>
    /// Runs the proxy update with scaled time, then advances the grace window and the queued-start
    /// replay in that order.
    /// </summary>
    private void Update()
    {
        if (teleportActive && usingTeleportAimerProxy)
        {
            UpdateTeleportAimerProxyTransform(Time.deltaTime);
        }

        ProcessPendingExecuteGrace();
        ProcessQueuedShowStartAfterTeleportCleanup();
    }

    /// <summary>
    /// Re-aims the proxy just before rendering so the ray follows the latest head pose. Outside
    /// play mode deltaTime is 0, which makes ApplyProxyRotation snap.
    /// </summary>
    private void HandleBeforeRender()
    {
        if (!teleportActive || !usingTeleportAimerProxy)
            return;

        float deltaTime = Application.isPlaying ? Time.unscaledDeltaTime : 0f;
        UpdateTeleportAimerProxyTransform(deltaTime);
    }

    /// <summary>
    /// Checks gates in a fixed order. The three "not yet" cases (execute running, lockout, source
    /// not ready) queue the hand before it is checked against the teleport hand. Any hand can
    /// therefore be queued, but the replay re-checks tracking, and that check only passes for the
    /// current teleport hand.
    /// </summary>
    public void StartTeleport(Autohand.Hand hand, BoneGestureRuntimeData gestureData)
    {
        if (!teleportingEnabled || teleporter == null || hand == null)
            return;

        if (teleportActive)
            return;

        if (executeInProgress)
        {
            QueueShowStartAfterTeleportCleanup(hand);
            return;
        }

        if (Time.time < blockStartTeleportUntilTime)
        {
            QueueShowStartAfterTeleportCleanup(hand);
            return;
        }

        if (!teleporter.IsManualTeleportReady)
        {
            QueueShowStartAfterTeleportCleanup(hand);
            return;
        }

        Autohand.Hand teleportHand = handTrackingLinker != null
            ? handTrackingLinker.GetTeleportHand()
            : null;

        if (hand != teleportHand)
            return;

        if (!IsTeleportHandTracked(hand))
            return;

        // A hand holding an object may not start a teleport.
        if (hand.holdingObj != null)
            return;

        ClearPendingExecuteGrace();

        activeTeleportHand = hand;

        // The aimer is swapped before ManualStartTeleport so the source starts with the proxy's
        // head-based rotation.
        ActivateTeleportAimerProxy();

        // If the source is not ready after the swap, the aimer and active hand are rolled back and
        // the start is queued, leaving state as before the call.
        if (!teleporter.IsManualTeleportReady)
        {
            RestoreOriginalAimer();
            activeTeleportHand = null;
            QueueShowStartAfterTeleportCleanup(hand);
            return;
        }

        teleporter.ManualStartTeleport();

        // If ManualStartTeleport did not leave the source teleporting, the same rollback is done
        // and the attempt is queued for retry.
        if (!teleporter.IsTeleporting())
        {
            RestoreOriginalAimer();
            teleportActive = false;
            activeTeleportHand = null;
            QueueShowStartAfterTeleportCleanup(hand);
            return;
        }

        // A successful start discards any earlier queued start.
        ClearQueuedShowStart();
        teleportActive = true;
    }

    /// <summary>
    /// Only the hand that started the teleport, while still tracked, can commit it.
    /// </summary>
    public void ExecuteTeleport(Autohand.Hand hand, BoneGestureRuntimeData gestureData)
    {
        if (!teleportingEnabled || teleporter == null || !teleportActive)
            return;

        if (hand != activeTeleportHand)
            return;

        if (!IsTeleportHandTracked(hand))
            return;

        ClearPendingExecuteGrace();
        ClearQueuedShowStart();

        // A deltaTime of 0 makes ApplyProxyRotation assign the target directly, so the commit uses
        // the current aim rather than a partly smoothed rotation.
        UpdateTeleportAimerProxyTransform(0f);

        teleporter.ManualExecuteTeleport();

        executeInProgress = true;
        teleportActive = false;
        // For example, executing at t=10.00 blocks starts until t=10.15.
        blockStartTeleportUntilTime = Time.time + postExecuteLockoutDuration;

        // Restarting the coroutine keeps only one finish sequence running.
        if (finishExecuteRoutine != null)
            StopCoroutine(finishExecuteRoutine);

        finishExecuteRoutine = StartCoroutine(FinishExecuteAfterDelay());
    }

    /// <summary>
    /// Hard cancel. Used for manual cancel or legacy code paths that really want immediate abort.
    /// </summary>
    public void CancelTeleport()
    {
        // Ignored while an execute is finishing, so the coroutine alone restores the aimer after a
        // commit.
        if (executeInProgress)
            return;

        if (teleporter == null || !teleportActive)
            return;

        ClearPendingExecuteGrace();
        ClearQueuedShowStart();

        teleporter.ManualCancelTeleport();
        RestoreOriginalAimer();

        teleportActive = false;
        activeTeleportHand = null;
    }

    /// <summary>
    /// Called when the show gesture stops.
    /// If the hand is already near the execute gesture, give it a very short grace window.
    /// Otherwise cancel immediately.
    /// </summary>
    public void CancelTeleportUnlessNearExecuteGesture(Autohand.Hand hand, BoneGestureRuntimeData gestureData)
    {
        // Ignores calls unless they come from the active hand of a running teleport.
        if (!teleportActive || hand == null || hand != activeTeleportHand)
            return;

        // An untracked hand cannot reach the execute pose, so the teleport is cancelled at once.
        if (!IsTeleportHandTracked(hand))
        {
            ClearPendingExecuteGrace();
            CancelTeleport();
            return;
        }

        // A near-execute pose starts or restarts the grace timer. ProcessPendingExecuteGrace then
        // decides each frame whether to cancel.
        if (IsNearExecuteGesture(hand))
        {
            BeginPendingExecuteGrace(hand);
            return;
        }

        ClearPendingExecuteGrace();
        CancelTeleport();
    }

    /// <summary>
    /// Enabling re-runs the full availability check. A disable request is refused while the
    /// teleport hand is still tracked, and teleportingEnabled is forced back to true.
    /// </summary>
    public void SetTeleportingEnabled(bool enabled)
    {
        if (!initialized && enabled)
            return;

        if (enabled)
        {
            ReevaluateTeleportAvailability();
            return;
        }

        Autohand.Hand teleportHand = handTrackingLinker != null
            ? handTrackingLinker.GetTeleportHand()
            : null;

        if (IsTeleportHandTracked(teleportHand))
        {
            teleportingEnabled = true;
            return;
        }

        teleportingEnabled = false;
        ClearPendingExecuteGrace();
        ClearQueuedShowStart();

        if (teleportActive)
        {
            CancelTeleport();
        }

        activeTeleportHand = null;
    }

    public void ForceRecheck()
    {
        ReevaluateTeleportAvailability();
    }

    /// <summary>
    /// Restores the original aimer after restoreAimerDelay, then waits out whatever lockout
    /// remains. With the defaults: restore at +0.05 s, then about 0.10 s more before
    /// executeInProgress clears. Finally it re-evaluates availability and replays any queued start.
    /// </summary>
    private IEnumerator FinishExecuteAfterDelay()
    {
        if (restoreAimerDelay > 0f)
            yield return new WaitForSeconds(restoreAimerDelay);

        RestoreOriginalAimer();
        activeTeleportHand = null;

        float remainingLockout = blockStartTeleportUntilTime - Time.time;
        if (remainingLockout > 0f)
            yield return new WaitForSeconds(remainingLockout);

        executeInProgress = false;
        finishExecuteRoutine = null;

        ReevaluateTeleportAvailability();
        ProcessQueuedShowStartAfterTeleportCleanup();
    }

    /// <summary>
    /// A null hand is never queued.
    /// </summary>
    private void QueueShowStartAfterTeleportCleanup(Autohand.Hand hand)
    {
        if (hand == null)
            return;

        queuedShowStartAfterTeleportCleanup = true;
        queuedShowStartHand = hand;
    }

    private void ClearQueuedShowStart()
    {
        queuedShowStartAfterTeleportCleanup = false;
        queuedShowStartHand = null;
    }

    /// <summary>
    /// Keeps the entry while an execute is running, the lockout is active or the source is not
    /// ready. Past those checks the entry is consumed once, even if a later check fails.
    /// </summary>
    private void ProcessQueuedShowStartAfterTeleportCleanup()
    {
        if (!queuedShowStartAfterTeleportCleanup)
            return;

        if (teleporter == null)
        {
            ClearQueuedShowStart();
            return;
        }

        if (executeInProgress)
            return;

        if (Time.time < blockStartTeleportUntilTime)
            return;

        if (!teleporter.IsManualTeleportReady)
            return;

        Autohand.Hand pendingHand = queuedShowStartHand;
        ClearQueuedShowStart();

        if (pendingHand == null)
            return;

        if (!teleportingEnabled)
            return;

        if (teleportActive)
            return;

        if (!IsTeleportHandTracked(pendingHand))
            return;

        if (pendingHand.holdingObj != null)
            return;

        if (showTeleportGesture == null)
            return;

        // The show gesture must still be held with a valid pose and allowed to activate.
        BoneGestureRuntimeData showData = showTeleportGesture.GetCurrentGestureData(pendingHand);
        if (showData == null)
            return;

        if (!showData.currentPoseState)
            return;

        if (!showData.canActivate)
            return;

        if (!showData.validPoseDirection)
            return;

        // Replay waits until the execute gesture is no longer active for this hand.
        if (executeTeleportGesture != null && executeTeleportGesture.IsGestureActive(pendingHand))
            return;

        // Hands the start back to the show gesture instead of calling StartTeleport directly.
        showTeleportGesture.RearmActivationWithoutStopEvent(pendingHand);
    }

    /// <summary>
    /// Reacts only to mode changes of the current teleport hand.
    /// </summary>
    private void HandleHandInputModeChanged(
        Autohand.Hand changedHand,
        HandInputMode previousMode,
        HandInputMode newMode)
    {
        if (handTrackingLinker == null)
            return;

        Autohand.Hand teleportHand = handTrackingLinker.GetTeleportHand();

        if (changedHand != teleportHand)
            return;

        ReevaluateTeleportAvailability();
    }

    /// <summary>
    /// Finds and caches the teleport source and prepares the proxy. It then sets teleportingEnabled
    /// from whether the teleport hand is tracked. When settings are not ready or the hand is not
    /// tracked, it cancels any active teleport and clears grace and queue state.
    /// </summary>
    private void ReevaluateTeleportAvailability()
    {
        if (teleporter == null)
        {
            teleporter = FindAnyObjectByType<VXRLTeleportSource>();
        }

        if (teleporter == null)
        {
            initialized = false;
            teleportingEnabled = false;
            return;
        }

        CacheOriginalAimerReference();
        EnsureTeleportAimerProxyExists();

        if (!BrabeMex.Startup.VXRSettingsManager.IsReady)
        {
            initialized = false;
            teleportingEnabled = false;
            ClearPendingExecuteGrace();
            ClearQueuedShowStart();

            if (teleportActive)
                CancelTeleport();

            activeTeleportHand = null;
            return;
        }

        Autohand.Hand teleportHand = handTrackingLinker != null
            ? handTrackingLinker.GetTeleportHand()
            : null;

        bool teleportHandActive = IsTeleportHandTracked(teleportHand);

        // initialized depends only on a teleport hand existing; teleportingEnabled additionally
        // requires tracking.
        initialized = teleportHand != null;
        teleportingEnabled = teleportHandActive;

        if (!teleportHandActive)
        {
            ClearPendingExecuteGrace();
            ClearQueuedShowStart();

            if (teleportActive)
                CancelTeleport();

            activeTeleportHand = null;
        }
    }

    /// <summary>
    /// A hand counts as tracked only if it is the linker's current teleport hand and the
    /// TeleportHand-role tracking component is active and enabled. That component must also belong
    /// to this same hand and have a non-null controllerLink.
    /// </summary>
    private bool IsTeleportHandTracked(Autohand.Hand teleportHand)
    {
        if (teleportHand == null || handTrackingLinker == null)
            return false;

        Autohand.Hand currentTeleportHand = handTrackingLinker.GetTeleportHand();
        if (teleportHand != currentTeleportHand)
            return false;

        Autohand.OpenXRAutoHandTracking tracking =
            handTrackingLinker.GetTrackingForRole(HandTrackingRole.TeleportHand);

        if (tracking == null)
            return false;

        if (!tracking.isActiveAndEnabled)
            return false;

        return tracking.hand == teleportHand && tracking.controllerLink != null;
    }

    /// <summary>
    /// Each frame of grace re-checks, in order: still active and not executing, same hand, tracked,
    /// empty-handed, not expired, still near execute. Any failure ends the grace and cancels. Grace
    /// never ends in success here; a successful commit clears it inside ExecuteTeleport.
    /// </summary>
    private void ProcessPendingExecuteGrace()
    {
        if (!pendingExecuteGrace)
            return;

        // After a commit or cancel the grace is simply dropped, without cancelling.
        if (!teleportActive || executeInProgress)
        {
            ClearPendingExecuteGrace();
            return;
        }

        Autohand.Hand hand = pendingExecuteGraceHand;

        if (hand == null || hand != activeTeleportHand)
        {
            ClearPendingExecuteGrace();
            CancelTeleport();
            return;
        }

        if (!IsTeleportHandTracked(hand))
        {
            ClearPendingExecuteGrace();
            CancelTeleport();
            return;
        }

        if (hand.holdingObj != null)
        {
            ClearPendingExecuteGrace();
            CancelTeleport();
            return;
        }

        if (Time.time >= executeGraceExpireTime)
        {
            ClearPendingExecuteGrace();
            CancelTeleport();
            return;
        }

        if (!IsNearExecuteGesture(hand))
        {
            ClearPendingExecuteGrace();
            CancelTeleport();
        }
    }

    /// <summary>
    /// Calling again restarts the timer from the current time.
    /// </summary>
    private void BeginPendingExecuteGrace(Autohand.Hand hand)
    {
        if (hand == null)
            return;

        pendingExecuteGrace = true;
        pendingExecuteGraceHand = hand;
        executeGraceExpireTime = Time.time + executeGestureGraceDuration;
    }

    private void ClearPendingExecuteGrace()
    {
        pendingExecuteGrace = false;
        executeGraceExpireTime = 0f;
        pendingExecuteGraceHand = null;
    }

    /// <summary>
    /// The hand is near the execute pose only when execute tracking is running, the hand is empty
    /// and the pose direction is valid. Its difference score must also be at or under
    /// executeGestureGraceThreshold.
    /// </summary>
    private bool IsNearExecuteGesture(Autohand.Hand hand)
    {
        if (executeTeleportGesture == null || hand == null)
            return false;

        if (!executeTeleportGesture.IsTrackingActive())
            return false;

        if (hand.holdingObj != null)
            return false;

        BoneGestureRuntimeData executeData = executeTeleportGesture.GetCurrentGestureData(hand);
        if (executeData == null)
            return false;

        if (!executeData.validPoseDirection)
            return false;

        return executeData.currentGestureDifference <= executeGestureGraceThreshold;
    }

    /// <summary>
    /// Never records the proxy as the original. If the source already points at the proxy and no
    /// original is known, originalAimer stays unchanged.
    /// </summary>
    private void CacheOriginalAimerReference()
    {
        if (teleporter == null)
            return;

        if (teleporter.aimer == null)
            return;

        if (teleporter.aimer == teleportAimerProxy && originalAimer != null)
            return;

        if (teleporter.aimer != teleportAimerProxy)
            originalAimer = teleporter.aimer;
    }

    /// <summary>
    /// Creates the proxy once and reuses it across teleports. HideAndDontSave keeps it out of the
    /// hierarchy and out of saved scenes.
    /// </summary>
    private void EnsureTeleportAimerProxyExists()
    {
        if (teleportAimerProxy != null)
            return;

        GameObject proxyObject = new GameObject("Head Projected Teleport Aimer Proxy");
        proxyObject.hideFlags = HideFlags.HideAndDontSave;
        teleportAimerProxy = proxyObject.transform;
    }

    /// <summary>
    /// Places the proxy at the original aimer with an already-computed rotation before handing it
    /// to the source. Because proxyAimInitialized is set here, later updates smooth from a sensible
    /// starting rotation.
    /// </summary>
    private void ActivateTeleportAimerProxy()
    {
        if (teleporter == null)
            return;

        CacheOriginalAimerReference();
        EnsureTeleportAimerProxyExists();

        if (originalAimer == null || teleportAimerProxy == null)
            return;

        // Captured on every activation, so a frozen origin is the aimer position at the moment
        // this teleport started.
        lockedAimerPosition = originalAimer.position;

        Vector3 aimerPosition = freezePosition
            ? lockedAimerPosition
            : originalAimer.position;

        Quaternion bestAimRotation = GetBestTeleportAimerRotation(aimerPosition, originalAimer.rotation);

        teleportAimerProxy.SetPositionAndRotation(aimerPosition, bestAimRotation);
        proxyAimInitialized = true;

        teleporter.aimer = teleportAimerProxy;
        usingTeleportAimerProxy = true;
    }

    private void UpdateTeleportAimerProxyTransform(float deltaTime)
    {
        // If any reference is missing the proxy is left where it was.
        if (teleporter == null || teleportAimerProxy == null || originalAimer == null)
            return;

        Vector3 aimerPosition = freezePosition
            ? lockedAimerPosition
            : originalAimer.position;

        Quaternion targetRotation = GetBestTeleportAimerRotation(aimerPosition, originalAimer.rotation);

        teleportAimerProxy.position = aimerPosition;
        ApplyProxyRotation(targetRotation, deltaTime);
    }

    /// <summary>
    /// Does nothing unless the proxy is in use. The proxy object is kept for the next teleport.
    /// </summary>
    private void RestoreOriginalAimer()
    {
        if (!usingTeleportAimerProxy || teleporter == null)
            return;

        if (originalAimer != null)
            teleporter.aimer = originalAimer;

        usingTeleportAimerProxy = false;
        proxyAimInitialized = false;
    }

    /// <summary>
    /// When head aim is off or fails, the proxy copies the original aimer's rotation.
    /// </summary>
    private Quaternion GetBestTeleportAimerRotation(
        Vector3 aimerPosition,
        Quaternion fallbackRotation)
    {
        if (useHeadProjectedAim &&
            TryGetHeadProjectedAimRotation(aimerPosition, out Quaternion headAimRotation))
        {
            return headAimRotation;
        }

        return fallbackRotation;
    }

    /// <summary>
    /// Raycasts from the head along its forward vector. A hit at least minHeadAimHitDistance away
    /// becomes the target the proxy looks at. Misses, near hits and targets too close to the aimer
    /// all fall through to the head-yaw fallback.
    /// </summary>
    private bool TryGetHeadProjectedAimRotation(
        Vector3 aimerPosition,
        out Quaternion targetRotation)
    {
        targetRotation = Quaternion.identity;

        Transform head = ResolveHeadTransform();
        if (head == null)
            return false;

        Vector3 gazeDirection = head.forward;
        if (gazeDirection.sqrMagnitude < MinDirectionSqrMagnitude)
            return false;

        Ray gazeRay = new Ray(head.position, gazeDirection.normalized);

        if (Physics.Raycast(
            gazeRay,
            out RaycastHit gazeHit,
            headAimMaxDistance,
            headAimLayerMask,
            headAimTriggerInteraction))
        {
            if (gazeHit.distance >= minHeadAimHitDistance &&
                TryCreateLookRotationToTarget(aimerPosition, gazeHit.point, out targetRotation))
            {
                return true;
            }
        }

        return TryGetFallbackHeadYawAimRotation(aimerPosition, head, out targetRotation);
    }

    /// <summary>
    /// Aims at a point fallbackHeadAimDistance ahead of the ground below the head, along the head's
    /// horizontal facing. For example, with the head at (0,1.7,0) facing +z and ground hit at
    /// (0,0,0), the target is (0,0,8).
    /// </summary>
    private bool TryGetFallbackHeadYawAimRotation(
        Vector3 aimerPosition,
        Transform head,
        out Quaternion targetRotation)
    {
        targetRotation = Quaternion.identity;

        if (head == null)
            return false;

        Vector3 flattenedHeadForward = Vector3.ProjectOnPlane(head.forward, Vector3.up);

        if (flattenedHeadForward.sqrMagnitude < MinDirectionSqrMagnitude)
        {
            flattenedHeadForward = Vector3.ProjectOnPlane(head.rotation * Vector3.forward, Vector3.up);
        }

        // Looking straight up or down leaves no horizontal facing, so the fallback fails.
        if (flattenedHeadForward.sqrMagnitude < MinDirectionSqrMagnitude)
            return false;

        flattenedHeadForward.Normalize();

        Vector3 groundOrigin = GetFallbackGroundOrigin(head.position);

        Vector3 fallbackTarget =
            groundOrigin +
            flattenedHeadForward * fallbackHeadAimDistance;

        return TryCreateLookRotationToTarget(
            aimerPosition,
            fallbackTarget,
            out targetRotation);
    }

    /// <summary>
    /// Returns the first downward hit within groundFindDistance. Otherwise it returns a point at
    /// fallbackGroundY directly under the head.
    /// </summary>
    private Vector3 GetFallbackGroundOrigin(Vector3 headPosition)
    {
        if (useGroundBelowHeadForFallbackOrigin)
        {
            Vector3 rayOrigin = headPosition + Vector3.up * groundFindUpOffset;

            if (Physics.Raycast(
                rayOrigin,
                Vector3.down,
                out RaycastHit groundHit,
                groundFindDistance,
                headAimLayerMask,
                headAimTriggerInteraction))
            {
                return groundHit.point;
            }
        }

        return new Vector3(
            headPosition.x,
            fallbackGroundY,
            headPosition.z);
    }

    /// <summary>
    /// Builds a rotation facing the target, with world up projected perpendicular to the forward
    /// vector as the roll reference. For vertical aims that projection vanishes, so the head's up
    /// is used, then world forward. The call fails only when the target is within
    /// minAimerToTargetDistance of the origin.
    /// </summary>
    private bool TryCreateLookRotationToTarget(
        Vector3 origin,
        Vector3 target,
        out Quaternion rotation)
    {
        rotation = Quaternion.identity;

        Vector3 toTarget = target - origin;

        if (toTarget.sqrMagnitude < minAimerToTargetDistance * minAimerToTargetDistance)
            return false;

        Vector3 forward = toTarget.normalized;

        Vector3 rollReference = Vector3.ProjectOnPlane(Vector3.up, forward);

        if (rollReference.sqrMagnitude < MinDirectionSqrMagnitude)
        {
            Transform head = ResolveHeadTransform();
            if (head != null)
                rollReference = Vector3.ProjectOnPlane(head.up, forward);
        }

        if (rollReference.sqrMagnitude < MinDirectionSqrMagnitude)
        {
            rollReference = Vector3.forward;
        }

        rotation = Quaternion.LookRotation(forward, rollReference.normalized);
        return true;
    }

    /// <summary>
    /// Snaps when smoothing is off, on the first update after activation, or when deltaTime is zero
    /// or negative. Otherwise it snaps for large angle changes and slerps for small ones.
    /// </summary>
    private void ApplyProxyRotation(Quaternion targetRotation, float deltaTime)
    {
        if (teleportAimerProxy == null)
            return;

        if (!smoothHeadAim || !proxyAimInitialized || deltaTime <= 0f)
        {
            teleportAimerProxy.rotation = targetRotation;
            proxyAimInitialized = true;
            return;
        }

        float angle = Quaternion.Angle(teleportAimerProxy.rotation, targetRotation);
        if (angle >= aimSnapIfAngleGreaterThan)
        {
            teleportAimerProxy.rotation = targetRotation;
            return;
        }

        // Frame-rate independent: two frames of dt/2 cover the same fraction as one frame of dt.
        float t = 1f - Mathf.Exp(-aimSmoothSpeed * deltaTime);
        teleportAimerProxy.rotation = Quaternion.Slerp(
            teleportAimerProxy.rotation,
            targetRotation,
            t);
    }

    /// <summary>
    /// Caches the main camera's transform. A destroyed camera compares equal to null, so a later
    /// call looks up Camera.main again.
    /// </summary>
    private Transform ResolveHeadTransform()
    {
        if (cachedHeadTransform != null)
            return cachedHeadTransform;

        Camera mainCamera = Camera.main;

        if (mainCamera != null)
        {
            cachedHeadTransform = mainCamera.transform;
            return cachedHeadTransform;
        }

        return null;
    }
}
