/*
 * Compares a tracked hand's finger bone local rotations, and optionally its palm orientation,
 * against configured targets each frame. It reduces them to one weighted, normalized difference,
 * using 999 when nothing could be measured. That difference then drives a debounced start/stop
 * state machine that fires UnityEvents. LateUpdate pulls frame data from the tracking manager,
 * runs UpdateGestureValues, then CheckGestureEventState, which combines pose, camera view, holding
 * state and an optional resolver's veto. All results live in one shared BoneGestureRuntimeData
 * instance, which the public queries return and the events pass to listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Autohand;

/// <summary>
/// Evaluates one gesture definition against whichever hand the tracking manager reports, keeping
/// all state in currentGestureData.
/// </summary>
public class BoneDrivenHandGestureEvent : MonoBehaviour
{
    [Header("Tracking")]
    public HandGestureTrackingManager trackingManager;
    /// <summary>
    /// Optional coordinator. When null, or when it does not manage this gesture, activation depends
    /// only on this component's own checks.
    /// </summary>
    private HandGestureResolver resolver;

    [Header("Gesture Thresholds")]
    [Tooltip("Average normalized difference allowed for the gesture to be considered valid. Lower is stricter.")]
    [Range(0f, 1f)]
    public float maximumAllowedDifference = 0.25f;
    /// <summary>
    /// Seconds the pose must stay valid, counted from gestureStartTime, before the start event
    /// fires.
    /// </summary>
    public float requiredPoseHoldActivationTime = 0.1f;
    /// <summary>
    /// Seconds the pose must stay invalid before the stop event fires. A pose that turns valid
    /// again sooner causes no stop event and no second start event.
    /// </summary>
    public float requiredPoseStopActivationTime = 0.2f;

    [Header("Optional Hand Orientation Requirement")]
    public HandOrientationRequirement handOrientationRequirement = new HandOrientationRequirement();

    [Header("Finger Requirements")]
    public List<FingerRotationRequirement> fingerRequirements = new List<FingerRotationRequirement>();

    [Header("Camera FOV Requirement")]
    [SerializeField]
    private bool requireHandInCameraFOV = true;

    [Tooltip("If true, the hand only needs to be in FOV to start the gesture. Once active, leaving FOV will not stop it.")]
    [SerializeField]
    private bool onlyRequireFOVBeforeGestureStarts = false;

    [Tooltip("Negative values allow a small forgiveness zone outside the viewport. Example: -0.05 allows x/y from -0.05 to 1.05.")]
    [SerializeField]
    [Range(-0.25f, 0.25f)]
    private float viewportPadding = -0.05f;

    [Header("Gesture Events")]
    public BoneGestureUnityEvent OnGestureStartEvent;
    public BoneGestureUnityEvent OnGestureStopEvent;

    /// <summary>
    /// The same instance is reused every frame and handed out by reference, so callers and
    /// listeners see live values.
    /// </summary>
    protected BoneGestureRuntimeData currentGestureData = new BoneGestureRuntimeData();

    /// <summary>
    /// Hand whose gesture state is being tracked; used to address stop events after frame data for
    /// it disappears.
    /// </summary>
    private Hand lastEvaluatedHand;
    /// <summary>
    /// Set through SetFOVCamera; takes precedence over the cached main camera.
    /// </summary>
    private Camera runtimeFOVCamera;
    private Camera cachedMainCamera;

    /// <summary>
    /// Mirrors the last decision made by CheckGestureEventState; every stop path sets it to false.
    /// </summary>
    public bool CanActivate => currentGestureData != null && currentGestureData.canActivate;

    protected virtual void Awake()
    {
        // Runs again in Start, so a main camera that only becomes available after Awake is still
        // picked up.
        InitializeHandOrientationReference();

        if (trackingManager == null)
            trackingManager = FindFirstObjectByType<HandGestureTrackingManager>();
    }

    protected virtual void Start()
    {
        InitializeHandOrientationReference();

        // Guarantees non-null events for listeners added from code.
        if (OnGestureStartEvent == null)
            OnGestureStartEvent = new BoneGestureUnityEvent();

        if (OnGestureStopEvent == null)
            OnGestureStopEvent = new BoneGestureUnityEvent();
    }

    protected virtual void LateUpdate()
    {
        // With no manager the stop bypasses requiredPoseStopActivationTime and notifies the
        // resolver immediately.
        if (trackingManager == null)
        {
            currentGestureData.canActivate = false;
            ForceStopGesture(lastEvaluatedHand, true);
            lastEvaluatedHand = null;
            return;
        }

        // Lost or invalid tracking goes through the delayed stop path. lastEvaluatedHand is kept,
        // so a later stop event is raised for the hand that started the gesture.
        if (!trackingManager.TryGetFrameData(out HandGestureFrameData frameData) ||
            frameData == null ||
            !frameData.isValid ||
            frameData.hand == null)
        {
            currentGestureData.canActivate = false;
            OnGestureStop(lastEvaluatedHand, currentGestureData);
            return;
        }

        // Switching to a different hand stops the gesture for the old hand and skips evaluation
        // this frame. The stored hand stays the same, so the stop timer keeps running against it
        // until the stop event fires, after which the new hand is stored.
        if (lastEvaluatedHand != null && frameData.hand != lastEvaluatedHand)
        {
            currentGestureData.canActivate = false;
            OnGestureStop(lastEvaluatedHand, currentGestureData);
            if (!currentGestureData.currentActivatedPoseState)
                lastEvaluatedHand = frameData.hand;
            return;
        }

        // Values must be updated before the event check, since IsValidPoseState reads
        // currentGestureDifference and validPoseDirection from this frame.
        lastEvaluatedHand = frameData.hand;

        UpdateGestureValues(frameData);
        CheckGestureEventState(frameData);
    }

    /// <summary>
    /// Stops at once, notifies the resolver, and clears the hand, so re-enabling starts from a
    /// clean state.
    /// </summary>
    protected virtual void OnDisable()
    {
        currentGestureData.canActivate = false;
        ForceStopGesture(lastEvaluatedHand, true);
        lastEvaluatedHand = null;
    }

    /// <summary>
    /// Replaces any previous resolver without informing it.
    /// </summary>
    public void SetResolver(HandGestureResolver newResolver)
    {
        resolver = newResolver;
    }

    /// <summary>
    /// Clears only when the caller is the current resolver, so a resolver that was already replaced
    /// cannot detach the newer one.
    /// </summary>
    public void ClearResolver(HandGestureResolver resolverToClear)
    {
        if (resolver == resolverToClear)
            resolver = null;
    }

    public HandGestureResolver GetResolver()
    {
        return resolver;
    }

    public bool HasResolverAssigned()
    {
        return resolver != null;
    }

    /// <summary>
    /// These three queries delegate to the resolver and return false when none is assigned.
    /// </summary>
    public bool IsResolverManaged()
    {
        return resolver != null && resolver.IsGestureManaged(this);
    }

    public bool IsSelectedByResolver()
    {
        return resolver != null && resolver.IsGestureSelected(this);
    }

    public bool IsOwnedByResolver()
    {
        return resolver != null && resolver.IsGestureOwner(this);
    }

    public void SetFOVCamera(Camera camera)
    {
        runtimeFOVCamera = camera;
    }

    /// <summary>
    /// Same guard as ClearResolver: only the camera that was set can clear itself.
    /// </summary>
    public void ClearFOVCamera(Camera camera)
    {
        if (runtimeFOVCamera == camera)
            runtimeFOVCamera = null;
    }

    public void ClearFOVCamera()
    {
        runtimeFOVCamera = null;
    }

    public bool IsTrackingActive()
    {
        return trackingManager != null && trackingManager.IsTrackingActive();
    }

    public BoneGestureRuntimeData GetCurrentGestureData()
    {
        return currentGestureData;
    }

    /// <summary>
    /// The hand is matched against the tracking manager's current hand, not against
    /// lastEvaluatedHand.
    /// </summary>
    public BoneGestureRuntimeData GetCurrentGestureData(Hand hand)
    {
        if (hand == null || trackingManager == null || trackingManager.Hand != hand)
            return null;

        return currentGestureData;
    }

    public bool IsGestureActive()
    {
        return currentGestureData != null && currentGestureData.currentPoseState;
    }

    public bool IsGestureActive(Hand hand)
    {
        if (hand == null || trackingManager == null || trackingManager.Hand != hand)
            return false;

        return currentGestureData != null && currentGestureData.currentPoseState;
    }

    /// <summary>
    /// Ramps from 0 to 1 over the hold time while the pose is valid, and from 1 to 0 over the stop
    /// time after it is lost. With hold 0.1, 0.05 s into a valid pose gives 0.5. With stop 0.2,
    /// 0.05 s after losing it gives 0.75. The 0.0001 floor avoids division by zero when a time is
    /// 0, which makes the value jump straight to 1 or 0.
    /// </summary>
    public float GetCurrentGestureActivationAmount()
    {
        if (currentGestureData == null)
            return 0f;

        if (currentGestureData.currentPoseState)
            return Mathf.Clamp01((Time.time - currentGestureData.gestureStartTime) / Mathf.Max(0.0001f, requiredPoseHoldActivationTime));

        return Mathf.Clamp01(1f - ((Time.time - currentGestureData.gestureStopTime) / Mathf.Max(0.0001f, requiredPoseStopActivationTime)));
    }

    public float GetCurrentGestureActivationAmount(Hand hand)
    {
        if (hand == null || trackingManager == null || trackingManager.Hand != hand)
            return 0f;

        return GetCurrentGestureActivationAmount();
    }

    /// <summary>
    /// Skips NotifyGestureStopped, so a resolver that calls this gets no callback into itself;
    /// listeners still get the stop event if the gesture was activated.
    /// </summary>
    public void ForceStopFromResolver()
    {
        currentGestureData.canActivate = false;
        ForceStopGesture(lastEvaluatedHand, notifyResolver: false);
    }

    /// <summary>
    /// Clears only the activated flag and leaves currentPoseState alone. If the pose is still held
    /// past the hold time, the next OnGestureStart fires the start event again at once. If the pose
    /// is lost instead, no stop event follows, because the activated flag is already false.
    /// </summary>
    public void RearmActivationWithoutStopEvent(Hand hand)
    {
        if (hand == null)
            return;

        if (trackingManager == null || trackingManager.Hand != hand)
            return;

        if (currentGestureData == null)
            return;

        currentGestureData.currentActivatedPoseState = false;
    }

    /// <summary>
    /// Order matters: UpdateGestureDifference resets the orientation fields, so the gate must run
    /// after it, and the blend must run after both.
    /// </summary>
    protected virtual void UpdateGestureValues(HandGestureFrameData frameData)
    {
        if (frameData == null || !frameData.isValid)
        {
            currentGestureData.SetInvalidData();
            return;
        }

        UpdateGestureDifference(frameData);

        bool isDirectionValid = EvaluateHandOrientationGate(frameData, currentGestureData);

        AddHandOrientationToGestureDifference(currentGestureData);

        // The gate is a hard check on each axis. A low blended difference still fails
        // IsValidPoseState when any enabled axis exceeds its limit.
        currentGestureData.validPoseDirection = frameData.hand != null && isDirectionValid;
        // Holds the normalized 0..1 orientation difference, not degrees.
        currentGestureData.validDirectionAngleDistance = currentGestureData.currentHandOrientationDifference;

    }

    /// <summary>
    /// Weighted average of the finger difference and the orientation difference. For example,
    /// finger 0.2 with weight 2 and orientation 0.5 with weight 1 gives (0.4 + 0.5) / 3 = 0.3.
    /// </summary>
    protected virtual void AddHandOrientationToGestureDifference(BoneGestureRuntimeData gestureData)
    {
        if (gestureData == null)
            return;

        if (handOrientationRequirement == null || !handOrientationRequirement.enabled)
            return;

        float orientationWeight = GetTotalEnabledOrientationWeight();

        if (orientationWeight <= 0f)
            return;

        // When no finger bone was measured, the orientation difference replaces the 999 sentinel,
        // so a gesture defined only by orientation can still pass the threshold.
        if (gestureData.currentGestureDifference >= 999f)
        {
            gestureData.currentGestureDifference = gestureData.currentHandOrientationDifference;
            return;
        }

        float fingerWeight = GetTotalEnabledFingerWeight();
        float totalWeight = fingerWeight + orientationWeight;

        if (totalWeight <= 0f)
            return;

        gestureData.currentGestureDifference =
            ((gestureData.currentGestureDifference * fingerWeight) +
             (gestureData.currentHandOrientationDifference * orientationWeight)) / totalWeight;
    }

    /// <summary>
    /// Sums finger weight × bone weight over enabled bones, using configuration only, whatever was
    /// tracked this frame. For example, finger weight 2 with bones weighted 1 and 0.5 gives 3.
    /// </summary>
    protected virtual float GetTotalEnabledFingerWeight()
    {
        float totalWeight = 0f;

        if (fingerRequirements == null)
            return totalWeight;

        for (int fingerIndex = 0; fingerIndex < fingerRequirements.Count; fingerIndex++)
        {
            FingerRotationRequirement fingerRequirement = fingerRequirements[fingerIndex];
            if (fingerRequirement == null || fingerRequirement.weight <= 0f || fingerRequirement.finger == FingerEnum.none)
                continue;

            // Only fingers in play are included in the normalized weight for the gesture.
            for (int boneIndex = 0; boneIndex < 3; boneIndex++)
            {
                BoneRotationRequirement boneRequirement = fingerRequirement.GetRequirement(boneIndex);
                if (boneRequirement == null || !boneRequirement.enabled || boneRequirement.weight <= 0f)
                    continue;

                totalWeight += fingerRequirement.weight * boneRequirement.weight;
            }
        }

        return totalWeight;
    }

    /// <summary>
    /// Sums the weights of enabled axes that have positive weight; a zero-weight axis still gates
    /// in EvaluateHandOrientationGate but adds nothing here.
    /// </summary>
    protected virtual float GetTotalEnabledOrientationWeight()
    {
        float totalWeight = 0f;

        if (handOrientationRequirement == null || !handOrientationRequirement.enabled)
            return totalWeight;

        if (handOrientationRequirement.rightAxis != null &&
            handOrientationRequirement.rightAxis.enabled &&
            handOrientationRequirement.rightAxis.weight > 0f)
            totalWeight += handOrientationRequirement.rightAxis.weight;

        if (handOrientationRequirement.upAxis != null &&
            handOrientationRequirement.upAxis.enabled &&
            handOrientationRequirement.upAxis.weight > 0f)
            totalWeight += handOrientationRequirement.upAxis.weight;

        if (handOrientationRequirement.forwardAxis != null &&
            handOrientationRequirement.forwardAxis.enabled &&
            handOrientationRequirement.forwardAxis.weight > 0f)
            totalWeight += handOrientationRequirement.forwardAxis.weight;

        return totalWeight;
    }

    /// <summary>
    /// Builds a weighted mean of per-bone mismatch. Each bone's angle to its target is divided by
    /// maxAngleDifference and clamped, so a badly bent bone contributes at most its weight. For
    /// example, a 10° error with a 20° limit gives 0.5, and with combined weight 2 it adds 1.0 out
    /// of 2.0.
    /// </summary>
    protected virtual void UpdateGestureDifference(HandGestureFrameData frameData)
    {
        float totalWeightedDifference = 0f;
        float totalEnabledWeight = 0f;

        // Resetting first means the early return below, and any finger that contributes nothing,
        // leaves no values from the previous frame.
        ResetPerFrameGestureMetrics(currentGestureData);

        if (frameData.handTransform == null)
        {
            currentGestureData.currentGestureDifference = 999f;
            return;
        }

        if (fingerRequirements != null)
        {
            for (int fingerIndex = 0; fingerIndex < fingerRequirements.Count; fingerIndex++)
            {
                FingerRotationRequirement fingerRequirement = fingerRequirements[fingerIndex];

                if (fingerRequirement == null)
                    continue;

                if (fingerRequirement.weight <= 0f)
                    continue;

                if (fingerRequirement.finger == FingerEnum.none)
                    continue;

                // One index addresses both the frame data arrays and the fingerDifference slot.
                int fingerDebugIndex = GetFingerDifferenceIndex(fingerRequirement.finger);
                if (fingerDebugIndex < 0)
                    continue;

                float fingerWeightedDifference = 0f;
                float fingerEnabledWeight = 0f;

                for (int boneIndex = 0; boneIndex < 3; boneIndex++)
                {
                    BoneRotationRequirement boneRequirement = fingerRequirement.GetRequirement(boneIndex);

                    if (boneRequirement == null || !boneRequirement.enabled || boneRequirement.weight <= 0f)
                        continue;

                    // Untracked bones add neither difference nor weight, so the mean covers only
                    // bones with data this frame.
                    if (!frameData.hasFingerBoneRotation[fingerDebugIndex, boneIndex])
                        continue;

                    Quaternion currentLocalRotation = frameData.fingerBoneLocalRotations[fingerDebugIndex, boneIndex];
                    Quaternion targetLocalRotation = Quaternion.Euler(boneRequirement.targetLocalEulerRotation);

                    float angleDifference = Quaternion.Angle(currentLocalRotation, targetLocalRotation);
                    // The inspector's Min attribute does not apply to values set from code, so the
                    // 0.0001 floor still guards against division by zero.
                    float normalizedDifference = Mathf.Clamp01(angleDifference / Mathf.Max(0.0001f, boneRequirement.maxAngleDifference));

                    float combinedWeight = fingerRequirement.weight * boneRequirement.weight;

                    float weightedDifference = normalizedDifference * combinedWeight;

                    fingerWeightedDifference += weightedDifference;
                    fingerEnabledWeight += combinedWeight;

                    totalWeightedDifference += weightedDifference;
                    totalEnabledWeight += combinedWeight;
                }

                // Per-finger mean for inspection. A finger with no measured bones reads 0, the
                // same as a perfect match. A duplicate finger block overwrites this slot, though
                // both blocks feed the total.
                if (fingerDebugIndex >= 0 && fingerDebugIndex < currentGestureData.fingerDifference.Length)
                {
                    currentGestureData.fingerDifference[fingerDebugIndex] =
                        fingerEnabledWeight > 0f ? fingerWeightedDifference / fingerEnabledWeight : 0f;
                }
            }
        }

        // 999 when no bone contributed, which keeps the pose above any allowed threshold.
        currentGestureData.currentGestureDifference =
            totalEnabledWeight > 0f ? totalWeightedDifference / totalEnabledWeight : 999f;

    }

    /// <summary>
    /// Target world rotation is the reference rotation combined with the target local Euler offset.
    /// Each enabled axis compares a palm direction with the matching rotated axis in degrees. For
    /// example, with a 25° limit, palmUp 30° off gives a normalized 1 and fails the gate.
    /// </summary>
    protected virtual bool EvaluateHandOrientationGate(HandGestureFrameData frameData, BoneGestureRuntimeData gestureData)
    {
        if (gestureData == null)
            return false;

        // Cleared up front so the early returns below leave zeros rather than stale values.
        gestureData.currentHandOrientationDifference = 0f;
        gestureData.currentHandRightAxisDifference = 0f;
        gestureData.currentHandUpAxisDifference = 0f;
        gestureData.currentHandForwardAxisDifference = 0f;

        if (frameData == null || !frameData.isValid)
            return false;

        // No requirement, or no reference transform, passes with an orientation difference of 0.
        if (handOrientationRequirement == null || !handOrientationRequirement.enabled)
            return true;

        if (handOrientationRequirement.referenceTransform == null)
            return true;

        Quaternion targetWorldRotation =
            handOrientationRequirement.referenceTransform.rotation *
            Quaternion.Euler(handOrientationRequirement.targetLocalEulerRotation);

        bool hasEnabledAxis = false;
        bool allEnabledAxesPassed = true;
        float weightedDifferenceTotal = 0f;
        float enabledWeightTotal = 0f;

        if (handOrientationRequirement.rightAxis != null && handOrientationRequirement.rightAxis.enabled)
        {
            hasEnabledAxis = true;

            float angleDifference = Vector3.Angle(frameData.palmRight, targetWorldRotation * Vector3.right);

            float normalizedDifference = Mathf.Clamp01(
                angleDifference / Mathf.Max(0.0001f, handOrientationRequirement.rightAxis.maxAngleDifference));

            gestureData.currentHandRightAxisDifference = normalizedDifference;

            if (handOrientationRequirement.rightAxis.weight > 0f)
            {
                weightedDifferenceTotal += normalizedDifference * handOrientationRequirement.rightAxis.weight;
                enabledWeightTotal += handOrientationRequirement.rightAxis.weight;
            }

            if (angleDifference > handOrientationRequirement.rightAxis.maxAngleDifference)
                allEnabledAxesPassed = false;
        }

        if (handOrientationRequirement.upAxis != null && handOrientationRequirement.upAxis.enabled)
        {
            hasEnabledAxis = true;

            float angleDifference = Vector3.Angle(frameData.palmUp, targetWorldRotation * Vector3.up);

            float normalizedDifference = Mathf.Clamp01(
                angleDifference / Mathf.Max(0.0001f, handOrientationRequirement.upAxis.maxAngleDifference));

            gestureData.currentHandUpAxisDifference = normalizedDifference;

            if (handOrientationRequirement.upAxis.weight > 0f)
            {
                weightedDifferenceTotal += normalizedDifference * handOrientationRequirement.upAxis.weight;
                enabledWeightTotal += handOrientationRequirement.upAxis.weight;
            }

            if (angleDifference > handOrientationRequirement.upAxis.maxAngleDifference)
                allEnabledAxesPassed = false;
        }

        if (handOrientationRequirement.forwardAxis != null && handOrientationRequirement.forwardAxis.enabled)
        {
            hasEnabledAxis = true;

            float angleDifference = Vector3.Angle(frameData.palmForward, targetWorldRotation * Vector3.forward);

            float normalizedDifference = Mathf.Clamp01(
                angleDifference / Mathf.Max(0.0001f, handOrientationRequirement.forwardAxis.maxAngleDifference));

            gestureData.currentHandForwardAxisDifference = normalizedDifference;

            if (handOrientationRequirement.forwardAxis.weight > 0f)
            {
                weightedDifferenceTotal += normalizedDifference * handOrientationRequirement.forwardAxis.weight;
                enabledWeightTotal += handOrientationRequirement.forwardAxis.weight;
            }

            if (angleDifference > handOrientationRequirement.forwardAxis.maxAngleDifference)
                allEnabledAxesPassed = false;
        }

        // A requirement with every axis disabled passes.
        if (!hasEnabledAxis)
        {
            gestureData.currentHandOrientationDifference = 0f;
            return true;
        }

        // Zero when every enabled axis has zero weight, in which case only the per-axis limits
        // matter.
        gestureData.currentHandOrientationDifference =
            enabledWeightTotal > 0f ? weightedDifferenceTotal / enabledWeightTotal : 0f;

        return allEnabledAxesPassed;
    }

    protected virtual bool IsValidPoseState(HandGestureFrameData frameData)
    {
        // Every condition must hold; a hand holding an object never counts as posing.
        return frameData != null &&
               frameData.isValid &&
               IsHandPalmInCameraFOV(frameData) &&
               currentGestureData.currentGestureDifference <= maximumAllowedDifference &&
               currentGestureData.validPoseDirection &&
               !frameData.isHoldingObject;
    }

    protected virtual bool IsHandPalmInCameraFOV(HandGestureFrameData frameData)
    {
        if (!requireHandInCameraFOV)
            return true;

        if (onlyRequireFOVBeforeGestureStarts && currentGestureData.currentActivatedPoseState)
            return true;

        Camera referenceCamera = GetFOVCamera();
        // With no camera available, the hand is treated as in view.
        if (referenceCamera == null)
            return true;

        Transform palmTransform = GetPalmTransform(frameData);
        if (palmTransform == null)
            return false;

        // x and y lie in 0..1 inside the view; z is the distance in front of the camera.
        Vector3 viewportPosition = referenceCamera.WorldToViewportPoint(palmTransform.position);

        // If the hand is behind the camera or extremely close to the camera plane,
        // the viewport projection can produce misleading normalized coordinates.
        if (viewportPosition.z <= 0f)
            return false;

        float min = viewportPadding;
        float max = 1f - viewportPadding;

        return viewportPosition.x >= min &&
               viewportPosition.x <= max &&
               viewportPosition.y >= min &&
               viewportPosition.y <= max;
    }

    /// <summary>
    /// Prefers the hand's palm transform and falls back to the tracked hand transform.
    /// </summary>
    protected virtual Transform GetPalmTransform(HandGestureFrameData frameData)
    {
        if (frameData == null || frameData.hand == null)
            return null;

        if (frameData.hand.palmTransform != null)
            return frameData.hand.palmTransform;

        return frameData.handTransform;
    }

    /// <summary>
    /// Camera.main is looked up once and cached. Unity's null comparison treats a destroyed cached
    /// camera as null, so a later call looks it up again.
    /// </summary>
    protected virtual Camera GetFOVCamera()
    {
        if (runtimeFOVCamera != null)
            return runtimeFOVCamera;

        if (cachedMainCamera != null)
            return cachedMainCamera;

        cachedMainCamera = Camera.main;
        return cachedMainCamera;
    }

    protected virtual void CheckGestureEventState(HandGestureFrameData frameData)
    {
        Hand hand = frameData.hand;

        if (hand == null)
        {
            currentGestureData.canActivate = false;
            ForceStopGesture(lastEvaluatedHand, notifyResolver: true);
            return;
        }

        bool basePoseValid = IsValidPoseState(frameData);

        // The resolver is consulted only when it manages this gesture, and it receives
        // basePoseValid, so it can refuse but cannot make an invalid pose pass.
        bool resolverAllows =
            resolver == null ||
            !resolver.IsGestureManaged(this) ||
            resolver.CanGestureActivate(this, hand, currentGestureData, basePoseValid);

        currentGestureData.canActivate = basePoseValid && resolverAllows;

        if (currentGestureData.canActivate)
        {
            OnGestureStart(hand, currentGestureData);
        }
        else
        {
            OnGestureStop(hand, currentGestureData);
        }
    }

    /// <summary>
    /// The first valid frame stamps gestureStartTime, and the event fires once the hold time has
    /// elapsed. With hold 0.1 and valid frames at 1.00, 1.05 and 1.11, the event fires at 1.11 and
    /// not again until a stop resets the activated flag.
    /// </summary>
    protected virtual void OnGestureStart(Hand hand, BoneGestureRuntimeData gestureData)
    {
        if (!gestureData.currentPoseState)
        {
            gestureData.currentPoseState = true;
            gestureData.gestureStartTime = Time.time;
        }

        if ((Time.time - gestureData.gestureStartTime) < requiredPoseHoldActivationTime)
            return;

        if (!gestureData.currentActivatedPoseState)
        {
            gestureData.currentActivatedPoseState = true;
            OnGestureStartEvent?.Invoke(hand, gestureData);
        }
    }

    /// <summary>
    /// Called on every invalid frame, even when the gesture never activated; in that case nothing
    /// fires once the delay passes. Listeners run before the resolver is notified. With stop 0.2
    /// and the pose lost at 2.0, the event fires on the first invalid frame at or after 2.2.
    /// </summary>
    protected virtual void OnGestureStop(Hand hand, BoneGestureRuntimeData gestureData)
    {
        gestureData.canActivate = false;

        if (gestureData.currentPoseState)
        {
            gestureData.currentPoseState = false;
            gestureData.gestureStopTime = Time.time;
        }

        if ((Time.time - gestureData.gestureStopTime) < requiredPoseStopActivationTime)
            return;

        if (gestureData.currentActivatedPoseState)
        {
            gestureData.currentActivatedPoseState = false;
            OnGestureStopEvent?.Invoke(hand, gestureData);

            if (resolver != null && resolver.IsGestureManaged(this))
                resolver.NotifyGestureStopped(this);
        }
    }

    /// <summary>
    /// Immediate stop with no delay. The stop event fires only if the start event had fired and a
    /// hand is known. SetInvalidData runs last, after currentPoseState is already false, so it does
    /// not restamp gestureStopTime.
    /// </summary>
    protected virtual void ForceStopGesture(Hand hand, bool notifyResolver)
    {
        bool wasActive = currentGestureData.currentActivatedPoseState;

        currentGestureData.canActivate = false;

        if (currentGestureData.currentPoseState)
        {
            currentGestureData.currentPoseState = false;
            currentGestureData.gestureStopTime = Time.time;
        }

        currentGestureData.currentActivatedPoseState = false;

        if (wasActive && hand != null)
            OnGestureStopEvent?.Invoke(hand, currentGestureData);

        if (notifyResolver && resolver != null && resolver.IsGestureManaged(this))
            resolver.NotifyGestureStopped(this);

        currentGestureData.SetInvalidData();
    }

    // Reset values that are recalculated every frame.
    private void ResetPerFrameGestureMetrics(BoneGestureRuntimeData gestureData)
    {
        // Sentinel default, so an early return in UpdateGestureDifference leaves the pose
        // unmatched.
        gestureData.currentGestureDifference = 999f;
        gestureData.currentHandOrientationDifference = 0f;
        gestureData.currentHandRightAxisDifference = 0f;
        gestureData.currentHandUpAxisDifference = 0f;
        gestureData.currentHandForwardAxisDifference = 0f;

        // Consumers index slots 0..4, so a missing or wrongly sized array is replaced.
        if (gestureData.fingerDifference == null || gestureData.fingerDifference.Length != 5)
            gestureData.fingerDifference = new float[5];

        for (int i = 0; i < gestureData.fingerDifference.Length; i++)
            gestureData.fingerDifference[i] = 0f;
    }

    /// <summary>
    /// Index through pinky map to 0..3 and thumb to 4. none and any other value give -1, and that
    /// finger is skipped.
    /// </summary>
    protected int GetFingerDifferenceIndex(FingerEnum fingerType)
    {
        switch (fingerType)
        {
            case FingerEnum.index: return 0;
            case FingerEnum.middle: return 1;
            case FingerEnum.ring: return 2;
            case FingerEnum.pinky: return 3;
            case FingerEnum.thumb: return 4;
            default: return -1;
        }
    }

    /// <summary>
    /// When the flag is set and a main camera exists, this overwrites any reference transform
    /// assigned in the inspector.
    /// </summary>
    protected void InitializeHandOrientationReference()
    {
        if (handOrientationRequirement == null)
            return;

        if (!handOrientationRequirement.useMainCameraAsReference)
            return;

        if (Camera.main != null)
            handOrientationRequirement.referenceTransform = Camera.main.transform;
    }

    protected virtual void OnValidate()
    {
        // Warn about duplicate finger blocks in the inspector.
        // A single finger should have one block with 1/2/3 bone values inside.
        if (fingerRequirements == null)
            return;

        // HashSet.Add returns false for a finger already seen. At runtime duplicates are not
        // removed, and each block counts separately.
        HashSet<FingerEnum> seenFingers = new HashSet<FingerEnum>();

        for (int i = 0; i < fingerRequirements.Count; i++)
        {
            FingerRotationRequirement req = fingerRequirements[i];
            if (req == null)
                continue;

            if (req.finger == FingerEnum.none)
                continue;

            if (!seenFingers.Add(req.finger))
            {
                Debug.LogWarning(
                    $"Duplicate finger requirement found for {req.finger} on {name}.",
                    this);
            }
        }
    }
}

/// <summary>
/// Serializable so listeners can be assigned in the inspector; listeners receive the shared runtime
/// data instance.
/// </summary>
[System.Serializable]
public class BoneGestureUnityEvent : UnityEvent<Hand, BoneGestureRuntimeData> { }

/// <summary>
/// Mutable per-frame gesture state shared between the component, the resolver and event listeners.
/// </summary>
public class BoneGestureRuntimeData
{
    public float currentGestureDifference;
    public float currentHandOrientationDifference = 0f;
    public float currentHandRightAxisDifference = 0f;
    public float currentHandUpAxisDifference = 0f;
    public float currentHandForwardAxisDifference = 0f;

    /// <summary>
    /// currentPoseState reflects the raw pose before delays; currentActivatedPoseState is true from
    /// the start event until a stop resets it.
    /// </summary>
    public bool currentPoseState;
    public bool currentActivatedPoseState;
    public bool validPoseDirection;
    public bool canActivate;

    /// <summary>
    /// Start and stop times use Time.time and feed the hold and stop delays and the activation
    /// ramp.
    /// </summary>
    public float validDirectionAngleDistance;
    public float gestureStartTime;
    public float gestureStopTime;

    /// <summary>
    /// Slot order: index, middle, ring, pinky, thumb.
    /// </summary>
    public float[] fingerDifference = new float[5];

    /// <summary>
    /// Stamps the stop time only if the pose was active, so the activation ramp counts down from
    /// that moment, then resets every metric to the unmatched state.
    /// </summary>
    public void SetInvalidData()
    {
        if (currentPoseState)
            gestureStopTime = Time.time;

        currentPoseState = false;
        currentActivatedPoseState = false;
        validPoseDirection = false;
        canActivate = false;
        validDirectionAngleDistance = 0f;
        currentGestureDifference = 999f;
        currentHandOrientationDifference = 0f;
        currentHandRightAxisDifference = 0f;
        currentHandUpAxisDifference = 0f;
        currentHandForwardAxisDifference = 0f;

        if (fingerDifference == null || fingerDifference.Length != 5)
            fingerDifference = new float[5];

        for (int i = 0; i < fingerDifference.Length; i++)
            fingerDifference[i] = 0f;
    }
}

[Serializable]
public class BoneRotationRequirement
{
    /// <summary>
    /// Off by default, so a bone is ignored until enabled.
    /// </summary>
    public bool enabled;
    /// <summary>
    /// Converted with Quaternion.Euler and compared with the bone's tracked local rotation.
    /// </summary>
    public Vector3 targetLocalEulerRotation;

    [Min(0f)]
    public float weight = 1f;

    /// <summary>
    /// Angle at which the bone counts as fully mismatched.
    /// </summary>
    [Min(0.1f)]
    public float maxAngleDifference = 20f;
}

[Serializable]
public class FingerRotationRequirement
{
    /// <summary>
    /// none excludes the whole block.
    /// </summary>
    public FingerEnum finger;

    [Min(0f)]
    public float weight = 1f;

    /// <summary>
    /// bone1, bone2 and bone3 answer GetRequirement indices 0, 1 and 2.
    /// </summary>
    public BoneRotationRequirement bone1 = new BoneRotationRequirement();
    public BoneRotationRequirement bone2 = new BoneRotationRequirement();
    public BoneRotationRequirement bone3 = new BoneRotationRequirement();

    public BoneRotationRequirement GetRequirement(int boneIndex)
    {
        switch (boneIndex)
        {
            case 0: return bone1;
            case 1: return bone2;
            case 2: return bone3;
            // Any other index returns null, and callers skip it.
            default: return null;
        }
    }
}

[Serializable]
public class HandOrientationAxisRequirement
{
    /// <summary>
    /// On by default, so enabling the orientation requirement checks all three axes unless some are
    /// switched off.
    /// </summary>
    public bool enabled = true;

    [Min(0f)]
    public float weight = 1f;

    [Min(0.1f)]
    public float maxAngleDifference = 25f;
}

[Serializable]
public class HandOrientationRequirement
{
    public bool enabled;

    /// <summary>
    /// When set, InitializeHandOrientationReference replaces referenceTransform with the main
    /// camera's transform.
    /// </summary>
    public bool useMainCameraAsReference;
    public Transform referenceTransform;
    /// <summary>
    /// Offset applied after the reference rotation to form the target palm rotation.
    /// </summary>
    public Vector3 targetLocalEulerRotation;

    public HandOrientationAxisRequirement rightAxis = new HandOrientationAxisRequirement();
    public HandOrientationAxisRequirement upAxis = new HandOrientationAxisRequirement();
    public HandOrientationAxisRequirement forwardAxis = new HandOrientationAxisRequirement();
}
