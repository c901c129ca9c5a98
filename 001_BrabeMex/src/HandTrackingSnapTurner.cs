/*
 * Turns the AutoHand player rig in snap steps when a hand-tracked hand swipes sideways during a
 * gesture, and draws a line from the gesture's start to the hand. Outside code calls BeginGesture
 * and EndGesture with a Hand. While a gesture is active, Update samples the hand's position in the
 * camera's local space, and UpdateGesture starts the PulseTurn coroutine once the sideways
 * distance and speed pass their thresholds. PulseTurn can force snap mode, holds the turn input
 * briefly, and moves the gesture baseline to the hand one frame after the turn. Per-hand tracking
 * flags come from the linker's mode-changed events. ReevaluateSnapTurnAvailability finds the
 * player and camera on first use and tears the gesture down whenever the linker, player or camera
 * is missing.
 */
using System.Collections;
using Autohand;
using UnityEngine;

public class HandTrackingSnapTurner : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private HandTrackingLinker handTrackingLinker;
    [SerializeField] private LineRenderer dragLine;

    [Header("Swipe")]
    [SerializeField] private float turnThreshold = 0.08f;
    /// <summary>
    /// Per-second x speed between two consecutive samples; it must have the same sign as the swipe,
    /// so a slow drift past turnThreshold does not turn.
    /// </summary>
    [SerializeField] private float minimumSwipeSpeed = 0.3f;

    [Header("Rearm")]
    [SerializeField] private float resetThreshold = 0.04f;

    [Header("Snap Turn")]
    [SerializeField] private bool forceSnapMode = true;
    [SerializeField] private float forcedSnapAngle = 45f;
    /// <summary>
    /// Seconds the turn input stays held after the rebaseline frame, before Turn(0) releases it.
    /// </summary>
    [SerializeField] private float turnPulseDuration = 0.05f;

    [Header("Drag Line Visual")]
    [SerializeField] private bool useDragLine = true;
    /// <summary>
    /// Upper length of the hand offset drawn by the line; longer offsets are scaled down to this
    /// length.
    /// </summary>
    [SerializeField] private float maxDragVisualDistance = 0.15f;
    [SerializeField] private float lineMinVisibleDistance = 0.005f;
    /// <summary>
    /// Rate of the exponential smoothing; at 20 and a 1/60 s frame the line end covers about 28% of
    /// the remaining gap each frame.
    /// </summary>
    [SerializeField] private float lineFollowSharpness = 20f;
    /// <summary>
    /// Offset along the tracked transform's up axis where the line anchor sits; a negative value
    /// puts it on the down side.
    /// </summary>
    [SerializeField] private float lineAnchorOffset = -0.02f;

    private AutoHandPlayer player;
    private Transform swipeReference;
    /// <summary>
    /// Parent captured in OnEnable, so the line can be put back when the gesture ends or the
    /// component is disabled.
    /// </summary>
    private Transform dragLineOriginalParent;

    private bool initialized;
    private bool gestureActive;
    /// <summary>
    /// Rearm latch: false from the moment a turn fires until the hand returns within resetThreshold
    /// of the baseline.
    /// </summary>
    private bool canTurn;
    /// <summary>
    /// True while PulseTurn runs; Update skips sampling for that time.
    /// </summary>
    private bool turnInProgress;
    /// <summary>
    /// Set by linker mode events, or forced true by BeginGesture.
    /// </summary>
    private bool leftHandTrackingActive;
    private bool rightHandTrackingActive;

    private Hand activeHand;
    private Transform activeTrackedTransform;
    /// <summary>
    /// Both positions are local to swipeReference.
    /// </summary>
    private Vector3 gestureStartLocalPosition;
    private Vector3 lastHandLocalPosition;
    private float lastSampleTime;
    /// <summary>
    /// Both line points are local to the rig, because the line is parented to the player's
    /// transform.
    /// </summary>
    private Vector3 lineAnchorLocalPosition;
    private Vector3 smoothedLineEndLocalPosition;

    /// <summary>
    /// Resets all gesture state. Events are subscribed only when a linker is assigned; without one,
    /// initialized stays false.
    /// </summary>
    private void OnEnable()
    {
        initialized = false;
        gestureActive = false;
        canTurn = true;
        turnInProgress = false;
        leftHandTrackingActive = false;
        rightHandTrackingActive = false;
        activeHand = null;
        activeTrackedTransform = null;
        gestureStartLocalPosition = Vector3.zero;
        lastHandLocalPosition = Vector3.zero;
        lastSampleTime = 0f;
        lineAnchorLocalPosition = Vector3.zero;
        smoothedLineEndLocalPosition = Vector3.zero;

        DisableLineRenderer(dragLine);
        if (dragLine != null)
        {
            dragLineOriginalParent = dragLine.transform.parent;
        }

        if (handTrackingLinker == null)
        {
            return;
        }

        // One handler serves both hands and uses changedHand.left to tell them apart.
        handTrackingLinker.LeftHandInputModeChanged += HandleHandInputModeChanged;
        handTrackingLinker.RightHandInputModeChanged += HandleHandInputModeChanged;
        ReevaluateSnapTurnAvailability();
    }

    private void OnDisable()
    {
        if (handTrackingLinker != null)
        {
            handTrackingLinker.LeftHandInputModeChanged -= HandleHandInputModeChanged;
            handTrackingLinker.RightHandInputModeChanged -= HandleHandInputModeChanged;
        }

        // Ends any pending pulse; the Turn(0) call below releases the turn input it may still
        // hold.
        StopAllCoroutines();

        initialized = false;
        gestureActive = false;
        canTurn = true;
        turnInProgress = false;
        leftHandTrackingActive = false;
        rightHandTrackingActive = false;
        activeHand = null;
        activeTrackedTransform = null;
        gestureStartLocalPosition = Vector3.zero;
        lastHandLocalPosition = Vector3.zero;
        lastSampleTime = 0f;
        lineAnchorLocalPosition = Vector3.zero;
        smoothedLineEndLocalPosition = Vector3.zero;

        DisableLineRenderer(dragLine);
        if (dragLine != null)
        {
            dragLine.transform.SetParent(dragLineOriginalParent, true);
        }
        if (player != null)
        {
            player.Turn(0f);
        }
    }

    private void Update()
    {
        // The player or camera may not exist yet, so initialization is retried every frame until
        // both are found.
        if (!initialized)
        {
            ReevaluateSnapTurnAvailability();
            if (!initialized)
            {
                return;
            }
        }

        // Sampling pauses during a pulse, so the rig's rotation is not read as hand motion.
        if (!gestureActive || activeHand == null || turnInProgress)
        {
            return;
        }

        // Ends the gesture once the hand has left hand-tracking mode.
        if (!IsTrackedHandActive(activeHand))
        {
            EndGesture(activeHand, null);
            return;
        }

        UpdateGesture();
        UpdateDragLine();
    }

    /// <summary>
    /// Ignores the call until initialized. Marks the hand as tracking if no mode event has set its
    /// flag yet, so the next Update does not end the gesture straight away.
    /// </summary>
    public void BeginGesture(Hand hand, BoneGestureRuntimeData gestureData)
    {
        if (!initialized)
        {
            ReevaluateSnapTurnAvailability();
        }

        if (!initialized || hand == null)
        {
            return;
        }

        if (!IsTrackedHandActive(hand))
        {
            if (hand.left) leftHandTrackingActive = true;
            else rightHandTrackingActive = true;
        }

        activeHand = hand;
        // The palm is preferred; without a tracked transform the gesture does not start.
        activeTrackedTransform = GetTrackedTransform(hand);
        if (activeTrackedTransform == null)
        {
            activeHand = null;
            return;
        }

        gestureActive = true;
        canTurn = true;

        Vector3 startLocal = GetTrackedLocalPosition(activeTrackedTransform);
        gestureStartLocalPosition = startLocal;
        lastHandLocalPosition = startLocal;
        lastSampleTime = Time.time;

        // Set up line anchor as local offset from rig at gesture start
        Vector3 anchorWorld = activeTrackedTransform.position + (activeTrackedTransform.up * lineAnchorOffset);

        // Parenting the line to the rig with an identity local transform makes its local positions
        // rig-local, so the line moves with the rig.
        if (dragLine != null && player != null)
        {
            Transform lineTransform = dragLine.transform;
            lineTransform.SetParent(player.transform, false);
            lineTransform.localPosition = Vector3.zero;
            lineTransform.localRotation = Quaternion.identity;
            lineTransform.localScale = Vector3.one;
        }

        // Convert anchorWorld into rig-local space
        lineAnchorLocalPosition = player != null
            ? player.transform.InverseTransformPoint(anchorWorld)
            : transform.InverseTransformPoint(anchorWorld);

        // The line starts at zero length; UpdateDragLine's smoothing grows it out from the anchor.
        smoothedLineEndLocalPosition = lineAnchorLocalPosition;

        // Don't turn visible yet until we get a frame update
        DisableLineRenderer(dragLine);
    }

    /// <summary>
    /// An end call from a different hand is ignored while one hand is active; a null hand always
    /// ends the gesture. A running PulseTurn is not stopped here.
    /// </summary>
    public void EndGesture(Hand hand, BoneGestureRuntimeData gestureData)
    {
        if (hand != null && activeHand != null && hand != activeHand)
        {
            return;
        }

        gestureActive = false;
        canTurn = true;
        activeHand = null;
        activeTrackedTransform = null;
        gestureStartLocalPosition = Vector3.zero;
        lastHandLocalPosition = Vector3.zero;
        lastSampleTime = 0f;
        lineAnchorLocalPosition = Vector3.zero;
        smoothedLineEndLocalPosition = Vector3.zero;

        DisableLineRenderer(dragLine);
        if (dragLine != null)
        {
            dragLine.transform.SetParent(dragLineOriginalParent, true);
        }
        if (player != null)
        {
            player.Turn(0f);
        }
    }

    /// <summary>
    /// Public entry for rerunning the initialization and teardown check.
    /// </summary>
    public void ForceRecheck()
    {
        ReevaluateSnapTurnAvailability();
    }

    private void HandleHandInputModeChanged(Hand changedHand, HandInputMode previousMode, HandInputMode newMode)
    {
        if (changedHand == null)
        {
            return;
        }

        bool trackingActive = newMode == HandInputMode.HandTracking;

        if (changedHand.left)
        {
            leftHandTrackingActive = trackingActive;
        }
        else
        {
            rightHandTrackingActive = trackingActive;
        }

        // Leaving hand tracking ends the gesture on that hand; a change on the other hand only
        // updates its flag.
        if (activeHand != null && changedHand == activeHand && !trackingActive)
        {
            EndGesture(activeHand, null);
        }

        ReevaluateSnapTurnAvailability();
    }

    /// <summary>
    /// Player and camera are looked up only while still unset, and are kept once found.
    /// </summary>
    private void ReevaluateSnapTurnAvailability()
    {
        if (player == null)
        {
            LocalPlayerManager playerManager = LocalPlayerManager.GetInstance;
            if (playerManager != null)
            {
                player = playerManager.aHPlayer;
            }
        }

        if (swipeReference == null && Camera.main != null)
        {
            swipeReference = Camera.main.transform;
        }

        initialized = handTrackingLinker != null && player != null && swipeReference != null;

        // Without all three references, any gesture is dropped, the line is hidden and returned to
        // its parent, and the turn input is released.
        if (!initialized)
        {
            gestureActive = false;
            activeHand = null;
            activeTrackedTransform = null;

            DisableLineRenderer(dragLine);
            if (dragLine != null)
            {
                dragLine.transform.SetParent(dragLineOriginalParent, true);
            }

            if (player != null)
            {
                player.Turn(0f);
            }
        }
    }

    private bool IsTrackedHandActive(Hand hand)
    {
        if (hand == null)
        {
            return false;
        }

        return hand.left ? leftHandTrackingActive : rightHandTrackingActive;
    }

    /// <summary>
    /// Example with turnThreshold 0.08 and minimumSwipeSpeed 0.3: start x 0.00, last x 0.09,
    /// current x 0.10, dt 0.0167 gives a swipe of 0.10 and a speed of about 0.6, so PulseTurn(+1)
    /// starts.
    /// </summary>
    private void UpdateGesture()
    {
        if (activeTrackedTransform == null)
        {
            return;
        }

        Vector3 currentHandLocal = GetTrackedLocalPosition(activeTrackedTransform);
        // Clamped so two samples taken at the same Time.time do not divide by zero.
        float dt = Mathf.Max(0.0001f, Time.time - lastSampleTime);

        // Negative = left, positive = right
        float signedSwipe = currentHandLocal.x - gestureStartLocalPosition.x;
        float swipeSpeed = (currentHandLocal.x - lastHandLocalPosition.x) / dt;
        float deliberateDistance = Mathf.Abs(currentHandLocal.x - gestureStartLocalPosition.x);

        // While disarmed, only the return toward the baseline is checked; no turn can fire.
        if (!canTurn)
        {
            if (deliberateDistance <= resetThreshold)
            {
                canTurn = true;
            }
        }
        else
        {
            if (signedSwipe >= turnThreshold && swipeSpeed >= minimumSwipeSpeed)
            {
                canTurn = false;
                StartCoroutine(PulseTurn(1f));
            }
            else if (signedSwipe <= -turnThreshold && swipeSpeed <= -minimumSwipeSpeed)
            {
                canTurn = false;
                StartCoroutine(PulseTurn(-1f));
            }
        }

        // The last sample is updated every call, whether or not a turn fired.
        lastHandLocalPosition = currentHandLocal;
        lastSampleTime = Time.time;
    }

    private void UpdateDragLine()
    {
        if (!useDragLine || dragLine == null || activeTrackedTransform == null || swipeReference == null || player == null)
        {
            return;
        }

        Transform rigTransform = player.transform;

        // Puts the line back under the rig if something has reparented it since BeginGesture.
        if (dragLine.transform.parent != rigTransform)
        {
            Transform lineTransform = dragLine.transform;
            lineTransform.SetParent(rigTransform, false);
            lineTransform.localPosition = Vector3.zero;
            lineTransform.localRotation = Quaternion.identity;
            lineTransform.localScale = Vector3.one;
        }

        // Delta in the same local space as gestureStartLocalPosition
        Vector3 currentHandLocal = GetTrackedLocalPosition(activeTrackedTransform);
        Vector3 localDelta = currentHandLocal - gestureStartLocalPosition;

        float clampDistance = Mathf.Max(maxDragVisualDistance, 0.0001f);
        // Example: with maxDragVisualDistance 0.15, a 0.3 offset is drawn at 0.15 in the same
        // direction.
        Vector3 scaledLocalDelta = Vector3.ClampMagnitude(localDelta, clampDistance);

        // Convert that local delta back to world space
        Vector3 currentDragEndWorld =
            rigTransform.TransformPoint(lineAnchorLocalPosition) +
            swipeReference.TransformVector(scaledLocalDelta);

        // Convert back to rig-local for the line renderer
        Vector3 target = rigTransform.InverseTransformPoint(currentDragEndWorld);

        // The exponential form keeps the smoothing the same at any frame rate.
        float smooth = 1f - Mathf.Exp(-lineFollowSharpness * Time.deltaTime);
        smoothedLineEndLocalPosition = Vector3.Lerp(smoothedLineEndLocalPosition, target, smooth);

        // The line stays hidden until its smoothed end is far enough from the anchor.
        if (Vector3.Distance(lineAnchorLocalPosition, smoothedLineEndLocalPosition) < lineMinVisibleDistance)
        {
            DisableLineRenderer(dragLine);
            return;
        }

        if (!dragLine.enabled)
        {
            dragLine.enabled = true;
        }

        // Positions are given in the line's local space, which is the rig's space after the
        // reparenting above.
        dragLine.useWorldSpace = false;
        dragLine.positionCount = 2;
        dragLine.SetPosition(0, lineAnchorLocalPosition);
        dragLine.SetPosition(1, smoothedLineEndLocalPosition);
    }

    private Transform GetTrackedTransform(Hand hand)
    {
        if (hand == null)
        {
            return null;
        }

        return hand.palmTransform != null ? hand.palmTransform : hand.transform;
    }

    /// <summary>
    /// Falls back to this component's transform when no camera has been found.
    /// </summary>
    private Vector3 GetTrackedLocalPosition(Transform trackedTransform)
    {
        Transform reference = swipeReference != null ? swipeReference : transform;
        return reference.InverseTransformPoint(trackedTransform.position);
    }

    private void DisableLineRenderer(LineRenderer line)
    {
        if (line == null)
        {
            return;
        }

        if (line.enabled)
        {
            line.enabled = false;
        }
    }

    /// <summary>
    /// The axis is +1 for a right swipe and -1 for a left swipe.
    /// </summary>
    private IEnumerator PulseTurn(float axis)
    {
        if (player == null)
        {
            yield break;
        }

        turnInProgress = true;

        // These defaults are used only when forceSnapMode is false, and are never written back in
        // that case.
        RotationType originalRotationType = RotationType.snap;
        float originalSnapAngle = 45f;

        if (forceSnapMode)
        {
            originalRotationType = player.rotationType;
            originalSnapAngle = player.snapTurnAngle;
            player.rotationType = RotationType.snap;
            player.snapTurnAngle = forcedSnapAngle;
        }

        player.Turn(axis);

        // One frame later, the rig has hopped; rebaseline anchor to new hand position
        yield return null;
        RefreshAnchorAfterTurn();

        // The turn input stays held for this time after the rebaseline.
        yield return new WaitForSeconds(turnPulseDuration);

        player.Turn(0f);

        // Puts back the rotation type and snap angle the player had before the pulse.
        if (forceSnapMode)
        {
            player.rotationType = originalRotationType;
            player.snapTurnAngle = originalSnapAngle;
        }

        turnInProgress = false;
    }

    /// <summary>
    /// The turn shifts the hand's position relative to the camera and the rig. Moving the baseline
    /// and the line anchor to the hand's new position keeps that shift from counting as a swipe and
    /// keeps the line attached to the hand.
    /// </summary>
    private void RefreshAnchorAfterTurn()
    {
        if (!gestureActive || activeTrackedTransform == null)
        {
            return;
        }

        Vector3 currentLocal = GetTrackedLocalPosition(activeTrackedTransform);
        gestureStartLocalPosition = currentLocal;
        lastHandLocalPosition = currentLocal;
        lastSampleTime = Time.time;

        Vector3 anchorWorld = activeTrackedTransform.position + (activeTrackedTransform.up * lineAnchorOffset);
        lineAnchorLocalPosition = player != null
            ? player.transform.InverseTransformPoint(anchorWorld)
            : transform.InverseTransformPoint(anchorWorld);

        smoothedLineEndLocalPosition = lineAnchorLocalPosition;
        DisableLineRenderer(dragLine);
    }
}
