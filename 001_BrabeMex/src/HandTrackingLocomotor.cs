/*
 * Turns a pinch-and-drag gesture on a tracked hand into a 2D move axis for the player.
 * BeginPinchLocomotion records the pinch point, the midpoint of two fingertips, relative to the
 * player root. While Update runs and a hand is active, it measures how far that point has moved,
 * projects the drag onto the flattened head right and forward directions, scales it between a dead
 * zone and a maximum distance, and passes the result to AutoHandPlayer.Move. Each hand keeps its
 * own PinchMoveState, and the two axes are averaged when both are active. A shared LineRenderer is
 * parented under the player to show the drag and is returned to its original parent on reset.
 */
using Autohand;
using System;
using UnityEngine;

public class HandTrackingLocomotor : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private HandTrackingLinker handTrackingLinker;
    [SerializeField] private LineRenderer dragLine;

    [Header("Movement")]
    [SerializeField] private float deadZone = 0.02f;
    /// <summary>
    /// Drag length at which the axis reaches full magnitude 1. It also caps how long the drag line
    /// can grow.
    /// </summary>
    [SerializeField] private float maxDragDistance = 0.15f;

    [Header("Pinch Point")]
    [SerializeField] private FingerEnum pinchFingerA = FingerEnum.thumb; 
    [SerializeField] private FingerEnum pinchFingerB = FingerEnum.middle;

    [Header("Drag Line Visual")]
    [SerializeField] private bool useDragLine = true;
    [SerializeField] private float lineMinVisibleDistance = 0.005f;
    /// <summary>
    /// Rate of the exponential smoothing used for the drag line's end point. Higher values follow
    /// the hand more tightly.
    /// </summary>
    [SerializeField] private float lineFollowSharpness = 20f;

    [Header("Debug")]
    [SerializeField] private bool debugLogs = false;
    /// <summary>
    /// Serialized copy of currentMoveAxis, kept only so the value can be watched in the inspector.
    /// </summary>
    [SerializeField] private Vector2 debugCurrentAxis;

    private AutoHandPlayer autoHandPlayer;
    private Transform headTransform;
    /// <summary>
    /// Captured in OnEnable so that ResetState and OnDisable can put the line back where it
    /// started.
    /// </summary>
    private Transform dragLineOriginalParent;
    /// <summary>
    /// Set to true only by ReevaluateReadiness once a player is found. OnEnable is its only caller,
    /// so if no player exists at enable time, pinches are ignored until the component is enabled
    /// again.
    /// </summary>
    private bool initialized;

    private PinchMoveState leftState;
    private PinchMoveState rightState;
    private Vector2 currentMoveAxis;

    private void OnEnable()
    {
        initialized = false;
        autoHandPlayer = null;
        headTransform = null;

        currentMoveAxis = Vector2.zero;
        debugCurrentAxis = currentMoveAxis;

        DisableLineRenderer(dragLine);

        if (dragLine != null)
        {
            // The parent is captured before anything reparents the line under the player.
            dragLineOriginalParent = dragLine.transform.parent;
        }

        if (handTrackingLinker == null)
        {
            // Without a linker, ReevaluateReadiness is never reached and initialized stays false.
            return;
        }

        handTrackingLinker.LeftHandInputModeChanged += HandleHandInputModeChanged;
        handTrackingLinker.RightHandInputModeChanged += HandleHandInputModeChanged;

        ReevaluateReadiness();
    }

    private void OnDisable()
    {
        if (handTrackingLinker != null)
        {
            handTrackingLinker.LeftHandInputModeChanged -= HandleHandInputModeChanged;
            handTrackingLinker.RightHandInputModeChanged -= HandleHandInputModeChanged;
        }

        // Cancelling runs before autoHandPlayer is cleared, so the player still receives a final
        // zero axis.
        CancelAllLocomotion();
        DisableLineRenderer(dragLine);

        if (dragLine != null)
        {
            dragLine.transform.SetParent(dragLineOriginalParent, true);
        }

        initialized = false;
        autoHandPlayer = null;
        headTransform = null;
    }

    private void Update()
    {
        if (!initialized || autoHandPlayer == null) return;
        // No Move call is made while neither hand is active. The zero axis is sent by the cancel
        // paths instead.
        if (!leftState.active && !rightState.active) return;

        if (leftState.active)
        {
            UpdateHandDragAxis(ref leftState);
        }

        if (rightState.active)
        {
            UpdateHandDragAxis(ref rightState);
        }

        // Only one line exists, so the left hand's drag is shown whenever both hands are active.
        if (leftState.active)
        {
            UpdateDragLine(ref leftState);
        }
        else if (rightState.active)
        {
            UpdateDragLine(ref rightState);
        }
        else
        {
            DisableLineRenderer(dragLine);
        }

        currentMoveAxis = ResolveFinalMoveAxis();
        debugCurrentAxis = currentMoveAxis;

        autoHandPlayer.Move(currentMoveAxis, jumping: false, useHeadDirection: false);

        if (debugLogs)
        {
            Debug.LogError($"[HandTrackingLocomotor] Move axis: {currentMoveAxis}");
        }
    }

    public void BeginPinchLocomotion(Hand hand, BoneGestureRuntimeData gestureData)
    {
        if (!initialized || hand == null) return;

        if (!IsHandTrackedForLocomotion(hand))
        {
            if (debugLogs)
            {
                Debug.LogError($"[HandTrackingLocomotor] Ignoring begin locomotion on {(hand.left ? "left" : "right")} hand because it is not in hand-tracking mode.");
            }

            return;
        }

        // A ref into the field, so the writes below persist in leftState or rightState rather than
        // in a copy.
        ref PinchMoveState state = ref GetState(hand);

        Transform trackedTransform = GetTrackedTransform(hand);
        if (trackedTransform == null) return;

        // The start point is stored in player-root space. As the player moves, the hand moves with
        // it, and that shared motion cancels out of later local deltas, so only the hand's own
        // drag counts.
        Transform anchorReference = autoHandPlayer != null
            ? autoHandPlayer.transform
            : transform;

        state.active = true;
        state.hand = hand;
        state.trackedTransform = trackedTransform;
        state.anchorReference = anchorReference;
        state.pinchFingerA = GetFinger(hand, pinchFingerA);
        state.pinchFingerB = GetFinger(hand, pinchFingerB);

        // If either fingertip is missing, the palm or the hand root stands in for the pinch point.
        Vector3 startPinchWorldPosition = GetPinchWorldPositionOrFallback(state, trackedTransform.position);

        state.startLocalPinchPosition =
            anchorReference.InverseTransformPoint(startPinchWorldPosition);

        state.currentAxis = Vector2.zero;

        if (dragLine != null && autoHandPlayer != null)
        {
            Transform lineRoot = dragLine.transform;

            // The parent is set without keeping the world position, and the local transform is
            // reset, so the line's local positions match player-root coordinates.
            lineRoot.SetParent(autoHandPlayer.transform, false);
            lineRoot.localPosition = Vector3.zero;
            lineRoot.localRotation = Quaternion.identity;
            lineRoot.localScale = Vector3.one;
        }

        Vector3 anchorWorldPosition = startPinchWorldPosition;

        // Equal to startLocalPinchPosition whenever anchorReference is the player root.
        state.lineAnchorLocalPosition = autoHandPlayer != null
            ? autoHandPlayer.transform.InverseTransformPoint(anchorWorldPosition)
            : anchorReference.InverseTransformPoint(anchorWorldPosition);

        // Starting the smoothed end at the anchor makes the line grow out from zero length.
        state.smoothedLineEndLocalPosition = state.lineAnchorLocalPosition;

        // The line stays hidden until UpdateDragLine finds it longer than lineMinVisibleDistance.
        DisableLineRenderer(dragLine);

        if (debugLogs)
        {
            Debug.LogError($"[HandTrackingLocomotor] Begin locomotion on {(hand.left ? "left" : "right")} hand." +
                           $" | StartLocalPinchPosition={state.startLocalPinchPosition}" +
                           $" | LineAnchorLocalPosition={state.lineAnchorLocalPosition}" +
                           $" | PinchFingerA={pinchFingerA}" +
                           $" | PinchFingerB={pinchFingerB}");
        }
    }

    public void EndPinchLocomotion(Hand hand, BoneGestureRuntimeData gestureData)
    {
        if (hand == null) return;

        // This also pushes the other hand's axis, or zero, right away. Otherwise Update would
        // return early once no hand is active, and the last nonzero axis would never be
        // overwritten.
        CancelLocomotionForHand(hand);

        if (debugLogs)
        {
            Debug.LogError($"[HandTrackingLocomotor] End locomotion on {(hand.left ? "left" : "right")} hand.");
        }
    }

    public void CancelAllLocomotion()
    {
        ResetState(ref leftState);
        ResetState(ref rightState);

        currentMoveAxis = Vector2.zero;
        debugCurrentAxis = currentMoveAxis;

        if (autoHandPlayer != null)
        {
            autoHandPlayer.Move(Vector2.zero, jumping: false, useHeadDirection: false);
        }

        DisableLineRenderer(dragLine);

        if (debugLogs)
        {
            Debug.LogError("[HandTrackingLocomotor] Cancel all locomotion.");
        }
    }

    /// <summary>
    /// Example with deadZone 0.02 and maxDragDistance 0.15: a 0.09 drag to the right gives
    /// rawAxis/0.15 = 0.6. InverseLerp(0.133, 1, 0.6) ≈ 0.54, so the axis is (0.54, 0). A 0.3 drag
    /// clamps to 1. The magnitude therefore ramps from 0 at the dead-zone edge to 1 at the maximum,
    /// with no jump.
    /// </summary>
    private void UpdateHandDragAxis(ref PinchMoveState state)
    {
        if (!state.active || state.trackedTransform == null || state.anchorReference == null)
        {
            state.currentAxis = Vector2.zero;
            return;
        }

        Vector3 currentPinchWorldPosition = GetPinchWorldPositionOrFallback(state, state.trackedTransform.position);

        Vector3 currentLocalPinchPosition =
            state.anchorReference.InverseTransformPoint(currentPinchWorldPosition);

        Vector3 localDragDelta = currentLocalPinchPosition - state.startLocalPinchPosition;

        // Converts the local delta back into a world vector, including the player root's rotation
        // and scale.
        Vector3 worldDragDelta = state.anchorReference.TransformVector(localDragDelta);

        Transform headReference = headTransform != null
            ? headTransform
            : transform;

        Vector3 headForward = headReference.forward;
        // Flattening keeps looking up or down from shrinking the forward component of the drag.
        headForward.y = 0f;

        if (headForward.sqrMagnitude > 0.0001f)
        {
            headForward.Normalize();
        }
        else
        {
            // When the head looks nearly straight up or down, the flattened forward vector
            // vanishes, so this component's own forward is used as it is.
            headForward = transform.forward;
        }

        Vector3 headRight = headReference.right;
        headRight.y = 0f;

        if (headRight.sqrMagnitude > 0.0001f)
        {
            headRight.Normalize();
        }
        else
        {
            headRight = transform.right;
        }

        float rightAmount = Vector3.Dot(worldDragDelta, headRight);
        float forwardAmount = Vector3.Dot(worldDragDelta, headForward);

        Vector2 rawAxis = new Vector2(rightAmount, forwardAmount);
        float rawDistance = rawAxis.magnitude;

        if (debugLogs)
        {
            Debug.LogError($"[Drag] RawAxis={rawAxis} | Distance={rawDistance}");
        }

        if (rawDistance < deadZone)
        {
            state.currentAxis = Vector2.zero;
            return;
        }

        // Guards the division below against a zero or negative maxDragDistance.
        float safeMax = Mathf.Max(maxDragDistance, 0.0001f);

        Vector2 clampedAxis = Vector2.ClampMagnitude(rawAxis / safeMax, 1f);

        float normalizedMagnitude = Mathf.InverseLerp(
            deadZone / safeMax,
            1f,
            clampedAxis.magnitude
        );

        // The direction comes from the clamped axis, and its length is replaced by the
        // dead-zone-remapped magnitude.
        state.currentAxis = clampedAxis.sqrMagnitude > 0.0001f
            ? clampedAxis.normalized * normalizedMagnitude
            : Vector2.zero;
    }

    private Vector2 ResolveFinalMoveAxis()
    {
        if (leftState.active && rightState.active)
        {
            // Example: (1,0) and (0,1) average to (0.5,0.5), with magnitude about 0.71. Opposite
            // drags cancel to zero.
            return Vector2.ClampMagnitude((leftState.currentAxis + rightState.currentAxis) * 0.5f, 1f);
        }
        else if (leftState.active)
        {
            return leftState.currentAxis;
        }
        else if (rightState.active)
        {
            return rightState.currentAxis;
        }

        return Vector2.zero;
    }

    /// <summary>
    /// Used by the cancel path so the player gets the new axis in the same frame instead of waiting
    /// for Update.
    /// </summary>
    private void PushCurrentMoveAxis()
    {
        currentMoveAxis = ResolveFinalMoveAxis();
        debugCurrentAxis = currentMoveAxis;

        if (autoHandPlayer != null)
        {
            autoHandPlayer.Move(currentMoveAxis, jumping: false, useHeadDirection: false);
        }
    }

    private void UpdateDragLine(ref PinchMoveState state)
    {
        if (!useDragLine || dragLine == null || state.trackedTransform == null || state.anchorReference == null || autoHandPlayer == null)
        {
            return;
        }

        Transform autoHandRoot = autoHandPlayer.transform;

        // ResetState for one hand returns the shared line to its original parent even while the
        // other hand is still dragging. This puts the line back under the player.
        if (dragLine.transform.parent != autoHandRoot)
        {
            Transform lineRoot = dragLine.transform;
            lineRoot.SetParent(autoHandRoot, false);
            lineRoot.localPosition = Vector3.zero;
            lineRoot.localRotation = Quaternion.identity;
            lineRoot.localScale = Vector3.one;
        }

        Vector3 currentPinchWorldPosition = GetPinchWorldPositionOrFallback(state, state.trackedTransform.position);

        Vector3 currentLocalPinchPosition =
            state.anchorReference.InverseTransformPoint(currentPinchWorldPosition);

        Vector3 localDragDelta = currentLocalPinchPosition - state.startLocalPinchPosition;

        float safeMax = Mathf.Max(maxDragDistance, 0.0001f);
        // The full 3D local drag is clamped, including its vertical part, so the line stops
        // growing at the full-speed distance.
        Vector3 clampedLocalDrag = Vector3.ClampMagnitude(localDragDelta, safeMax);

        Vector3 lineEndWorldPosition = autoHandRoot.TransformPoint(state.lineAnchorLocalPosition) +
                                       state.anchorReference.TransformVector(clampedLocalDrag);

        Vector3 lineEndLocalPosition = autoHandRoot.InverseTransformPoint(lineEndWorldPosition);

        // Frame-rate independent smoothing. With sharpness 20 at 60 fps (deltaTime ≈ 0.0167), t =
        // 1 − e^−0.33 ≈ 0.28 of the remaining gap is closed each frame.
        float t = 1f - Mathf.Exp(-lineFollowSharpness * Time.deltaTime);
        state.smoothedLineEndLocalPosition = Vector3.Lerp(
            state.smoothedLineEndLocalPosition,
            lineEndLocalPosition,
            t
        );

        float lineDistance = Vector3.Distance(
            state.lineAnchorLocalPosition,
            state.smoothedLineEndLocalPosition
        );

        // Example: with the default 0.005, the line stays hidden until the smoothed end is at
        // least that far from the anchor.
        if (lineDistance < lineMinVisibleDistance)
        {
            DisableLineRenderer(dragLine);
            return;
        }

        if (!dragLine.enabled)
        {
            dragLine.enabled = true;
        }

        // Positions are local because the line is a child of the player root, so it moves with the
        // player.
        dragLine.useWorldSpace = false;
        dragLine.positionCount = 2;
        dragLine.SetPosition(0, state.lineAnchorLocalPosition);
        dragLine.SetPosition(1, state.smoothedLineEndLocalPosition);
    }

    private void DisableLineRenderer(LineRenderer line)
    {
        if (line == null) return;
        if (line.enabled)
        {
            line.enabled = false;
        }
    }

    private Transform GetTrackedTransform(Hand hand)
    {
        if (hand == null) return null;
        // This transform also serves as the fallback pinch position when fingertips are
        // unavailable.
        return hand.palmTransform != null ? hand.palmTransform : hand.transform;
    }

    /// <summary>
    /// Returns the first non-null finger whose type matches. It returns null for FingerEnum.none,
    /// for a missing fingers array, or when no finger matches.
    /// </summary>
    private Finger GetFinger(Hand hand, FingerEnum fingerType)
    {
        if (hand == null || hand.fingers == null || fingerType == FingerEnum.none) return null;

        for (int i = 0; i < hand.fingers.Length; i++)
        {
            Finger finger = hand.fingers[i];
            if (finger == null) continue;

            if (finger.fingerType == fingerType)
            {
                return finger;
            }
        }

        return null;
    }

    private Vector3 GetPinchWorldPositionOrFallback(PinchMoveState state, Vector3 fallbackWorldPosition)
    {
        if (TryGetPinchWorldPosition(state, out Vector3 pinchWorldPosition))
        {
            return pinchWorldPosition;
        }

        return fallbackWorldPosition;
    }

    private bool TryGetPinchWorldPosition(PinchMoveState state, out Vector3 pinchWorldPosition)
    {
        pinchWorldPosition = Vector3.zero;

        Transform tipA = GetFingerTipTransform(state.pinchFingerA);
        Transform tipB = GetFingerTipTransform(state.pinchFingerB);

        if (tipA == null || tipB == null)
        {
            return false;
        }

        // The pinch point is the midpoint of the two fingertips, and it is reported only when both
        // tips exist.
        pinchWorldPosition = (tipA.position + tipB.position) * 0.5f;
        return true;
    }

    private Transform GetFingerTipTransform(Finger finger)
    {
        if (finger == null) return null;
        return finger.tip;
    }

    /// <summary>
    /// Returns a reference to the field itself. Callers check hand for null before calling.
    /// </summary>
    private ref PinchMoveState GetState(Hand hand)
    {
        if (hand.left)
        {
            return ref leftState;
        }

        return ref rightState;
    }

    private void ResetState(ref PinchMoveState state)
    {
        // The line is shared, so resetting either hand hides it and returns it to its original
        // parent. UpdateDragLine reattaches it if the other hand is still active.
        DisableLineRenderer(dragLine);

        state.active = false;
        state.hand = null;
        state.trackedTransform = null;
        state.anchorReference = null;
        state.pinchFingerA = null;
        state.pinchFingerB = null;
        state.startLocalPinchPosition = Vector3.zero;
        state.currentAxis = Vector2.zero;
        state.lineAnchorLocalPosition = Vector3.zero;
        state.smoothedLineEndLocalPosition = Vector3.zero;

        if (dragLine != null)
        {
            dragLine.transform.SetParent(dragLineOriginalParent, true);
        }
    }

    private void CancelLocomotionForHand(Hand hand)
    {
        if (hand == null) return;
        ref PinchMoveState state = ref GetState(hand);
        ResetState(ref state);
        PushCurrentMoveAxis();
    }

    /// <summary>
    /// The linker's tracking hand for this side must be active and enabled, bound to this exact
    /// Hand, and have a controllerLink.
    /// </summary>
    private bool IsHandTrackedForLocomotion(Hand hand)
    {
        if (hand == null || handTrackingLinker == null)
        {
            return false;
        }

        OpenXRAutoHandTracking trackingHand = hand.left
            ? handTrackingLinker.LeftTrackingHand
            : handTrackingLinker.RightTrackingHand;

        return trackingHand != null
            && trackingHand.isActiveAndEnabled
            && trackingHand.hand == hand
            && trackingHand.controllerLink != null;
    }

    private void HandleHandInputModeChanged(Hand changedHand, HandInputMode previousMode, HandInputMode newMode)
    {
        if (changedHand == null)
        {
            return;
        }

        // Any switch away from HandTracking cancels that hand's drag. Switching into HandTracking
        // starts nothing until a new pinch begins.
        if (newMode != HandInputMode.HandTracking)
        {
            CancelLocomotionForHand(changedHand);
        }
    }

    private void ReevaluateReadiness()
    {
        LocalPlayerManager manager = LocalPlayerManager.GetInstance;
        if (manager == null || manager.aHPlayer == null)
        {
            return;
        }

        autoHandPlayer = manager.aHPlayer;
        // Camera.main is sampled once here. If it is null, UpdateHandDragAxis uses this
        // component's transform as the head.
        headTransform = Camera.main != null ? Camera.main.transform : null;
        initialized = true;
    }

    /// <summary>
    /// A value type held in fields. Changes go through ref parameters so they stick, while the
    /// by-value copies passed to the pinch lookups are only read.
    /// </summary>
    private struct PinchMoveState
    {
        public bool active;
        public Hand hand;
        public Transform trackedTransform;
        public Transform anchorReference;
        public Finger pinchFingerA;
        public Finger pinchFingerB;
        public Vector3 startLocalPinchPosition;
        public Vector2 currentAxis;
        public Vector3 lineAnchorLocalPosition;
        public Vector3 smoothedLineEndLocalPosition;
    }
}
