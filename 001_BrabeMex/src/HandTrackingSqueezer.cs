/*
 * Lets a hand-tracked empty hand squeeze the object held by the other hand. When exactly one hand
 * holds something, only the recognizer on the empty hand is activated. Its start and stop events
 * call Squeeze and Unsqueeze on the holding hand, and currentlySqueezedHand records which hand is
 * squeezed so that at most one is. State is checked again every frame in Update and on each linker
 * event. Both recognizers are deactivated and unbound whenever the hands are not bound, tracking
 * is lost, or the component is disabled.
 */
using UnityEngine;

public class HandTrackingSqueezer : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private HandTrackingLinker handTrackingLinker;

    /// <summary>
    /// The left recognizer is active only while the right hand holds and the left is empty, and its
    /// gesture squeezes the right hand; the right recognizer mirrors this.
    /// </summary>
    [SerializeField] private BoneDrivenHandGestureEvent leftHandSqueezeGesture;
    [SerializeField] private BoneDrivenHandGestureEvent rightHandSqueezeGesture;

    [Header("Debug")]
    [SerializeField] private bool debugLogs = false;

    /// <summary>
    /// Cached from the linker in TryInitialize; initialized is true only when both are non-null.
    /// </summary>
    private Autohand.Hand leftHand;
    private Autohand.Hand rightHand;

    /// <summary>
    /// The hand currently squeezed, or null. Only StartSqueeze sets it and only StopCurrentSqueeze
    /// clears it, so each Squeeze is paired with one Unsqueeze.
    /// </summary>
    private Autohand.Hand currentlySqueezedHand;

    private bool initialized;

    /// <summary>
    /// True only after this component enabled the recognizer and bound its listeners.
    /// SetGestureSystemEnabled acts only when the requested state differs from it, and the gesture
    /// handlers ignore events while it is false.
    /// </summary>
    private bool leftGestureActiveInSystem;
    private bool rightGestureActiveInSystem;

    private void OnEnable()
    {
        initialized = false;
        currentlySqueezedHand = null;
        leftGestureActiveInSystem = false;
        rightGestureActiveInSystem = false;

        if (handTrackingLinker != null)
        {
            handTrackingLinker.TrackingReadyChanged += HandleTrackingReadyChanged;
            handTrackingLinker.LeftHandInputModeChanged += HandleHandInputModeChanged;
            handTrackingLinker.RightHandInputModeChanged += HandleHandInputModeChanged;
        }

        // Starts with both recognizers off and unbound so the flags match the objects before
        // RefreshState turns one on.
        ForceDisableGesture(leftHandSqueezeGesture, true);
        ForceDisableGesture(rightHandSqueezeGesture, false);

        // The hands may already be bound, so this does not wait for a linker event.
        TryInitialize();
        RefreshState();
    }

    private void OnDisable()
    {
        if (handTrackingLinker != null)
        {
            handTrackingLinker.TrackingReadyChanged -= HandleTrackingReadyChanged;
            handTrackingLinker.LeftHandInputModeChanged -= HandleHandInputModeChanged;
            handTrackingLinker.RightHandInputModeChanged -= HandleHandInputModeChanged;
        }

        // Releases any squeeze so a hand is not left squeezed after this component stops.
        StopCurrentSqueeze();

        ForceDisableGesture(leftHandSqueezeGesture, true);
        ForceDisableGesture(rightHandSqueezeGesture, false);

        initialized = false;
    }

    private void Update()
    {
        // Polls every frame until the linker exposes both hands, keeping everything off until
        // then.
        if (!initialized)
        {
            TryInitialize();
            if (!initialized)
            {
                ForceDisableGesture(leftHandSqueezeGesture, true);
                ForceDisableGesture(rightHandSqueezeGesture, false);
                StopCurrentSqueeze();
                return;
            }
        }

        // A hand can grab or release without any linker event, so holding state is checked every
        // frame.
        RefreshState();
    }

    private void TryInitialize()
    {
        if (handTrackingLinker == null)
        {
            return;
        }

        // Read again on each call, so hands rebound by the linker replace the cached ones.
        leftHand = handTrackingLinker.BoundLeftHand;
        rightHand = handTrackingLinker.BoundRightHand;

        initialized = leftHand != null && rightHand != null;

        if (debugLogs)
        {
            Debug.LogError(
                $"[HandTrackingOppositeHandSqueezer] TryInitialize | initialized:{initialized} left:{leftHand != null} right:{rightHand != null}");
        }
    }

    private void HandleTrackingReadyChanged(bool ready)
    {
        if (debugLogs)
        {
            Debug.LogError($"[HandTrackingOppositeHandSqueezer] TrackingReadyChanged | ready:{ready}");
        }

        // Tracking lost. The squeeze is still released because currentlySqueezedHand keeps its own
        // reference after leftHand and rightHand are cleared.
        if (!ready)
        {
            initialized = false;
            leftHand = null;
            rightHand = null;
            StopCurrentSqueeze();
            ForceDisableGesture(leftHandSqueezeGesture, true);
            ForceDisableGesture(rightHandSqueezeGesture, false);
            return;
        }

        TryInitialize();
        RefreshState();
    }

    private void HandleHandInputModeChanged(
        Autohand.Hand changedHand,
        HandInputMode previousMode,
        HandInputMode newMode)
    {
        if (debugLogs)
        {
            Debug.LogError(
                $"[HandTrackingOppositeHandSqueezer] HandInputModeChanged | hand:{(changedHand ? changedHand.name : "null")} previous:{previousMode} new:{newMode}");
        }

        // A mode change may rebind hands, so they are read again before re-evaluating.
        TryInitialize();
        RefreshState();
    }

    private void RefreshState()
    {
        if (!initialized)
        {
            ForceDisableGesture(leftHandSqueezeGesture, true);
            ForceDisableGesture(rightHandSqueezeGesture, false);
            StopCurrentSqueeze();
            return;
        }

        // Example: right holding and left empty gives enableLeftGesture true and
        // enableRightGesture false. Both holding, or neither, turns both recognizers off.
        bool leftHandIsHoldingObject = IsHoldingObject(leftHand);
        bool rightHandIsHoldingObject = IsHoldingObject(rightHand);

        // Only enable the LEFT recognizer when RIGHT is holding and LEFT is not.
        // So this gesture represents "gesture made by the empty hand".
        bool enableLeftGesture = rightHandIsHoldingObject && !leftHandIsHoldingObject;

        // Only enable the RIGHT recognizer when LEFT is holding and RIGHT is not.
        bool enableRightGesture = leftHandIsHoldingObject && !rightHandIsHoldingObject;

        SetGestureSystemEnabled(leftHandSqueezeGesture, enableLeftGesture, true);
        SetGestureSystemEnabled(rightHandSqueezeGesture, enableRightGesture, false);

        // A squeeze survives only while the squeezed hand still holds and the other is empty. If
        // the empty left hand grabs something while the right is squeezed, both are holding, this
        // is false, and the right hand is unsqueezed. With nothing squeezed it is also false, and
        // StopCurrentSqueeze then does nothing.
        bool squeezeIsStillValid =
            (currentlySqueezedHand == leftHand && leftHandIsHoldingObject && !rightHandIsHoldingObject) ||
            (currentlySqueezedHand == rightHand && rightHandIsHoldingObject && !leftHandIsHoldingObject);

        if (!squeezeIsStillValid)
        {
            StopCurrentSqueeze();
        }

        if (debugLogs)
        {
            Debug.LogError(
                $"[HandTrackingOppositeHandSqueezer] RefreshState | " +
                $"leftHolding:{leftHandIsHoldingObject} rightHolding:{rightHandIsHoldingObject} " +
                $"enableLeftGesture:{enableLeftGesture} enableRightGesture:{enableRightGesture} " +
                $"leftGestureGO:{(leftHandSqueezeGesture != null && leftHandSqueezeGesture.gameObject.activeSelf)} " +
                $"rightGestureGO:{(rightHandSqueezeGesture != null && rightHandSqueezeGesture.gameObject.activeSelf)} " +
                $"currentlySqueezed:{(currentlySqueezedHand ? currentlySqueezedHand.name : "null")}");
        }
    }

    // Happens when a gesture recognizer gets an event.
    // It must be event-gated and role-gated.
    private void HandleLeftGestureStarted(Autohand.Hand hand, BoneGestureRuntimeData gestureData)
    {
        // Ignores events unless this component has enabled the left recognizer.
        if (!leftGestureActiveInSystem)
        {
            return;
        }

        // Only the bound left hand can start a squeeze of the right hand.
        if (!initialized || hand == null || hand != leftHand)
        {
            return;
        }

        // Holding is checked again at event time because it may have changed since the last
        // RefreshState.
        if (!IsHoldingObject(rightHand) || IsHoldingObject(leftHand))
        {
            return;
        }

        if (debugLogs)
        {
            Debug.LogError("[HandTrackingOppositeHandSqueezer] Left gesture started -> squeeze RIGHT hand");
        }

        StartSqueeze(rightHand);
    }

    // The LEFT recognizer only exists when RIGHT is gripping.
    // If that recognizer has stopped and currently right is squeezing, stop it.
    private void HandleLeftGestureStopped(Autohand.Hand hand, BoneGestureRuntimeData gestureData)
    {
        // Any stop event from the left recognizer releases the right hand if that is the hand
        // being squeezed; the event's hand argument is not checked.
        if (!leftGestureActiveInSystem)
        {
            return;
        }

        if (currentlySqueezedHand == rightHand)
        {
            if (debugLogs)
            {
                Debug.LogError("[HandTrackingOppositeHandSqueezer] Left gesture stopped -> unsqueeze RIGHT hand");
            }

            StopCurrentSqueeze();
        }
    }

    /// <summary>
    /// Mirror of the left handler: the right hand's gesture squeezes the left hand while the left
    /// holds and the right is empty.
    /// </summary>
    private void HandleRightGestureStarted(Autohand.Hand hand, BoneGestureRuntimeData gestureData)
    {
        if (!rightGestureActiveInSystem)
        {
            return;
        }

        if (!initialized || hand == null || hand != rightHand)
        {
            return;
        }

        if (!IsHoldingObject(leftHand) || IsHoldingObject(rightHand))
        {
            return;
        }

        if (debugLogs)
        {
            Debug.LogError("[HandTrackingOppositeHandSqueezer] Right gesture started -> squeeze LEFT hand");
        }

        StartSqueeze(leftHand);
    }

    /// <summary>
    /// Releases the left hand when the right recognizer reports a stop.
    /// </summary>
    private void HandleRightGestureStopped(Autohand.Hand hand, BoneGestureRuntimeData gestureData)
    {
        if (!rightGestureActiveInSystem)
        {
            return;
        }

        if (currentlySqueezedHand == leftHand)
        {
            if (debugLogs)
            {
                Debug.LogError("[HandTrackingOppositeHandSqueezer] Right gesture stopped -> unsqueeze LEFT hand");
            }

            StopCurrentSqueeze();
        }
    }

    /// <summary>
    /// A target that holds nothing is ignored. A repeated start on the same hand does nothing, so
    /// Squeeze is not called twice. A different squeezed hand is released first.
    /// </summary>
    private void StartSqueeze(Autohand.Hand targetHand)
    {
        if (targetHand == null || !IsHoldingObject(targetHand))
        {
            return;
        }

        if (currentlySqueezedHand == targetHand)
        {
            return;
        }

        if (currentlySqueezedHand != null)
        {
            StopCurrentSqueeze();
        }

        targetHand.Squeeze();
        currentlySqueezedHand = targetHand;
    }

    private void StopCurrentSqueeze()
    {
        // Returns early when nothing is squeezed, so it can be called repeatedly from every reset
        // path.
        if (currentlySqueezedHand == null)
        {
            return;
        }

        currentlySqueezedHand.Unsqueeze();
        currentlySqueezedHand = null;
    }

    private bool IsHoldingObject(Autohand.Hand hand)
    {
        // A hand counts as holding when its holdingObj is non-null; a null hand counts as not
        // holding.
        return hand != null && hand.holdingObj != null;
    }

    private void SetGestureSystemEnabled(
        BoneDrivenHandGestureEvent gesture,
        bool enabled,
        bool isLeftGesture)
    {
        // Compared against the flag, so calls from RefreshState with an unchanged result neither
        // rebind listeners nor toggle the object.
        bool currentActive = isLeftGesture ? leftGestureActiveInSystem : rightGestureActiveInSystem;

        if (currentActive == enabled)
        {
            return;
        }

        if (enabled)
        {
            EnableGesture(gesture, isLeftGesture);
        }
        else
        {
            DisableGesture(gesture, isLeftGesture);
        }
    }

    private void EnableGesture(BoneDrivenHandGestureEvent gesture, bool isLeftGesture)
    {
        if (gesture == null)
        {
            return;
        }

        // The object is activated before its listeners are bound.
        if (!gesture.gameObject.activeSelf)
        {
            gesture.gameObject.SetActive(true);
        }

        BindGestureEvents(gesture, isLeftGesture);

        if (isLeftGesture)
        {
            leftGestureActiveInSystem = true;
        }
        else
        {
            rightGestureActiveInSystem = true;
        }

        if (debugLogs)
        {
            Debug.LogError($"[HandTrackingOppositeHandSqueezer] Enabled {(isLeftGesture ? "LEFT" : "RIGHT")} gesture system");
        }
    }

    private void DisableGesture(BoneDrivenHandGestureEvent gesture, bool isLeftGesture)
    {
        if (gesture == null)
        {
            return;
        }

        // Listeners are removed before the object is deactivated, so events raised while it
        // deactivates are not handled here.
        UnbindGestureEvents(gesture, isLeftGesture);

        if (isLeftGesture)
        {
            leftGestureActiveInSystem = false;
            // Without the left recognizer nothing can end the right hand's squeeze, so it is
            // released here.
            if (currentlySqueezedHand == rightHand)
            {
                StopCurrentSqueeze();
            }
        }
        else
        {
            rightGestureActiveInSystem = false;
            if (currentlySqueezedHand == leftHand)
            {
                StopCurrentSqueeze();
            }
        }

        if (gesture.gameObject.activeSelf)
        {
            gesture.gameObject.SetActive(false);
        }

        if (debugLogs)
        {
            Debug.LogError($"[HandTrackingOppositeHandSqueezer] Disabled {(isLeftGesture ? "LEFT" : "RIGHT")} gesture system");
        }
    }

    /// <summary>
    /// Same steps as DisableGesture but without checking the flag and without logging. It is used
    /// in the reset paths, where the objects must be off whatever the flags say.
    /// </summary>
    private void ForceDisableGesture(BoneDrivenHandGestureEvent gesture, bool isLeftGesture)
    {
        if (gesture == null)
        {
            return;
        }

        UnbindGestureEvents(gesture, isLeftGesture);

        if (isLeftGesture)
        {
            leftGestureActiveInSystem = false;
            if (currentlySqueezedHand == rightHand)
            {
                StopCurrentSqueeze();
            }
        }
        else
        {
            rightGestureActiveInSystem = false;
            if (currentlySqueezedHand == leftHand)
            {
                StopCurrentSqueeze();
            }
        }

        if (gesture.gameObject.activeSelf)
        {
            gesture.gameObject.SetActive(false);
        }
    }

    private void BindGestureEvents(BoneDrivenHandGestureEvent gesture, bool isLeftGesture)
    {
        if (gesture == null)
        {
            return;
        }

        // Creates missing events so listeners can be added to them.
        if (gesture.OnGestureStartEvent == null)
        {
            gesture.OnGestureStartEvent = new BoneGestureUnityEvent();
        }

        if (gesture.OnGestureStopEvent == null)
        {
            gesture.OnGestureStopEvent = new BoneGestureUnityEvent();
        }

        if (isLeftGesture)
        {
            // Removing each handler before adding it means repeated binding leaves only one copy
            // of each handler on the event.
            gesture.OnGestureStartEvent.RemoveListener(HandleLeftGestureStarted);
            gesture.OnGestureStopEvent.RemoveListener(HandleLeftGestureStopped);
            gesture.OnGestureStartEvent.AddListener(HandleLeftGestureStarted);
            gesture.OnGestureStopEvent.AddListener(HandleLeftGestureStopped);
        }
        else
        {
            gesture.OnGestureStartEvent.RemoveListener(HandleRightGestureStarted);
            gesture.OnGestureStopEvent.RemoveListener(HandleRightGestureStopped);
            gesture.OnGestureStartEvent.AddListener(HandleRightGestureStarted);
            gesture.OnGestureStopEvent.AddListener(HandleRightGestureStopped);
        }
    }

    private void UnbindGestureEvents(BoneDrivenHandGestureEvent gesture, bool isLeftGesture)
    {
        if (gesture == null)
        {
            return;
        }

        if (isLeftGesture)
        {
            // The events may never have been created if this gesture was never bound, so null ones
            // are skipped.
            gesture.OnGestureStartEvent?.RemoveListener(HandleLeftGestureStarted);
            gesture.OnGestureStopEvent?.RemoveListener(HandleLeftGestureStopped);
        }
        else
        {
            gesture.OnGestureStartEvent?.RemoveListener(HandleRightGestureStarted);
            gesture.OnGestureStopEvent?.RemoveListener(HandleRightGestureStopped);
        }
    }
}
