/*
 * Arbitrates among the registered bone-driven gestures for the one hand supplied by a
 * HandGestureTrackingManager, deciding each frame which gesture owns activation and which gesture
 * is selected to show its indicator. Each gesture is scored as its current difference divided by
 * its maximumAllowedDifference, so lower is better and 999 means no usable score. Resolution runs
 * at most once per frame, either in LateUpdate or on the first query of the frame, so gestures
 * asking CanGestureActivate, IsGestureSelected or IsGestureOwner earlier see current results. An
 * invalid frame, a missing hand or a held object clears everything and force-stops the owner.
 * Gestures report natural stops through NotifyGestureStopped, which releases ownership without
 * force-stopping.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chooses one gesture per hand and keeps ownership until that active gesture
/// naturally stops or until another gesture is clearly better and no activation
/// hold timer is in progress.
/// </summary>
[DefaultExecutionOrder(100)]
public class HandGestureResolver : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private HandGestureTrackingManager trackingManager;
    /// <summary>
    /// Only gestures in this list are arbitrated; any gesture not in it is always allowed to
    /// activate by CanGestureActivate.
    /// </summary>
    [SerializeField] private List<BoneDrivenHandGestureEvent> gestures = new List<BoneDrivenHandGestureEvent>();

    [Header("Switching")]
    [Tooltip("A new gesture must be this much better than the current owner before it can take over.")]
    [SerializeField] private float switchAdvantageRequired = 0.25f;

    [Tooltip("Minimum time before ownership can switch to a different gesture.")]
    [SerializeField] private float minimumTimeBeforeSwitch = 0.2f;

    [Tooltip("If true, the active owner remains selected so only its indicator can show while active.")]
    [SerializeField] private bool keepOwnerSelectedWhileActive = true;

    [Tooltip("If true, another gesture can take over while the current owner is still valid, but only if it is clearly better.")]
    [SerializeField] private bool allowDirectSwitchToBetterGesture = false;

    [Tooltip("If true, an owned gesture cannot be stolen while its activation hold timer is in progress.")]
    [SerializeField] private bool protectOwnerWhileActivationIsCharging = true;

    [Header("Debug")]
    [SerializeField] private bool debugLogs = false;

    private BoneDrivenHandGestureEvent selectedGesture;
    private BoneDrivenHandGestureEvent owningGesture;
    private Autohand.Hand currentHand;

    /// <summary>
    /// 999 is the shared "no score" sentinel, also used by GestureCandidate.None and rejected by
    /// the candidate builders.
    /// </summary>
    private float selectedGestureScore = 999f;
    private float owningGestureScore = 999f;
    /// <summary>
    /// Starts far in the past so the switch-delay check never blocks the first possible switch.
    /// </summary>
    private float lastOwnershipChangeTime = -999f;

    /// <summary>
    /// Holds Time.frameCount of the last resolve, letting every query in a frame share one result.
    /// </summary>
    private int lastResolvedFrame = -1;

    public BoneDrivenHandGestureEvent SelectedGesture => selectedGesture;
    public BoneDrivenHandGestureEvent OwningGesture => owningGesture;
    public Autohand.Hand CurrentHand => currentHand;
    public float SelectedGestureScore => selectedGestureScore;
    public float OwningGestureScore => owningGestureScore;

    /// <summary>
    /// Falls back first to a manager on this GameObject, then to any manager in the scene.
    /// </summary>
    private void Awake()
    {
        if (trackingManager == null)
            trackingManager = GetComponent<HandGestureTrackingManager>();

        if (trackingManager == null)
            trackingManager = FindFirstObjectByType<HandGestureTrackingManager>();

        // Done in both Awake and OnEnable so gestures regain this resolver after a disable cleared
        // it.
        InjectResolverIntoRegisteredGestures();
    }

    private void OnEnable()
    {
        InjectResolverIntoRegisteredGestures();
    }

    /// <summary>
    /// With execution order 100 this normally runs after the tracking manager's LateUpdate, which
    /// has no order attribute, so the frame data it reads is already refreshed.
    /// </summary>
    private void LateUpdate()
    {
        ResolveOncePerFrame();
    }

    private void OnDisable()
    {
        // Force-stops the owner before detaching, so no gesture stays active without an arbiter.
        ClearAll(forceStopOwner: true, reason: "Resolver disabled.");
        ClearResolverFromRegisteredGestures();
    }

    private void OnDestroy()
    {
        ClearResolverFromRegisteredGestures();
    }

    public bool IsGestureManaged(BoneDrivenHandGestureEvent gesture)
    {
        return gesture != null && gestures.Contains(gesture);
    }

    public bool IsGestureSelected(BoneDrivenHandGestureEvent gesture)
    {
        // Resolves first so the answer reflects this frame's tracking rather than the previous
        // one.
        ResolveOncePerFrame();
        return gesture != null && gesture == selectedGesture;
    }

    public bool IsGestureOwner(BoneDrivenHandGestureEvent gesture)
    {
        ResolveOncePerFrame();
        return gesture != null && gesture == owningGesture;
    }

    /// <summary>
    /// Duplicates are not added again, but SetResolver is still called so an existing entry is
    /// re-linked.
    /// </summary>
    public void RegisterGesture(BoneDrivenHandGestureEvent gesture)
    {
        if (gesture == null)
            return;

        if (!gestures.Contains(gesture))
            gestures.Add(gesture);

        gesture.SetResolver(this);
    }

    public void UnregisterGesture(BoneDrivenHandGestureEvent gesture)
    {
        if (gesture == null)
            return;

        // Removal also drops selection and force-stops the gesture if it was the owner, so an
        // unmanaged gesture never keeps ownership.
        gestures.Remove(gesture);
        gesture.ClearResolver(this);

        if (selectedGesture == gesture)
        {
            selectedGesture = null;
            selectedGestureScore = 999f;
        }

        if (owningGesture == gesture)
            ClearOwner(forceStopOwner: true, reason: "Owned gesture unregistered.");
    }

    /// <summary>
    /// Returns true only for the current owner on the current hand. Unmanaged gestures are approved
    /// without resolving, while managed ones trigger resolution before locallyValid is checked, so
    /// frame state advances even when the caller is locally invalid.
    /// </summary>
    public bool CanGestureActivate(BoneDrivenHandGestureEvent gesture, Autohand.Hand hand, BoneGestureRuntimeData runtimeData, bool locallyValid)
    {
        if (gesture == null || hand == null || runtimeData == null)
            return false;

        if (!IsGestureManaged(gesture))
            return true;

        ResolveOncePerFrame();

        if (!locallyValid)
            return false;

        if (currentHand == null || hand != currentHand)
            return false;

        return gesture == owningGesture;
    }

    public void NotifyGestureStopped(BoneDrivenHandGestureEvent gesture)
    {
        if (gesture == null || !IsGestureManaged(gesture))
            return;

        if (gesture != owningGesture)
            return;

        // No force-stop here because the gesture has already stopped itself.
        ClearOwner(forceStopOwner: false, reason: $"Gesture stopped naturally: {gesture.name}");
    }

    private void InjectResolverIntoRegisteredGestures()
    {
        // The serialized list can hold destroyed entries, so those are pruned before calling into
        // each gesture.
        RemoveNullGestures();

        for (int i = 0; i < gestures.Count; i++)
            gestures[i].SetResolver(this);
    }

    private void ClearResolverFromRegisteredGestures()
    {
        for (int i = 0; i < gestures.Count; i++)
        {
            if (gestures[i] != null)
                gestures[i].ClearResolver(this);
        }
    }

    private void ResolveOncePerFrame()
    {
        // The frame is recorded before Resolve runs, so a query re-entering during Resolve, for
        // example from a force-stopped gesture, returns immediately instead of recursing.
        if (lastResolvedFrame == Time.frameCount)
            return;

        lastResolvedFrame = Time.frameCount;
        Resolve();
    }

    private void Resolve()
    {
        if (!TryGetValidFrame(out HandGestureFrameData frameData))
        {
            ClearAll(forceStopOwner: true, reason: "Invalid tracking frame.");
            return;
        }

        currentHand = frameData.hand;

        if (currentHand == null)
        {
            ClearAll(forceStopOwner: true, reason: "No current hand.");
            return;
        }

        if (frameData.isHoldingObject)
        {
            ClearAll(forceStopOwner: true, reason: "Hand is holding an object.");
            return;
        }

        RemoveNullGestures();

        // Both candidates are computed before ownership changes, so they reflect this frame's
        // tracking only.
        GestureCandidate bestPreviewCandidate = FindBestPreviewCandidate(frameData);
        GestureCandidate bestActivationCandidate = FindBestActivationCandidate(frameData);

        // Ownership is resolved before selection so selection can mirror an owner chosen this same
        // frame.
        ResolveOwnership(frameData, bestActivationCandidate);
        ResolveSelection(bestPreviewCandidate);
    }

    private bool TryGetValidFrame(out HandGestureFrameData frameData)
    {
        frameData = null;

        if (trackingManager == null)
            return false;

        if (!trackingManager.TryGetFrameData(out frameData))
            return false;

        // A frame counts only when the manager reports it, it is non-null and its isValid flag is
        // set.
        return frameData != null && frameData.isValid;
    }

    private void RemoveNullGestures()
    {
        // Iterates backwards so RemoveAt does not shift an unvisited entry into the current index.
        for (int i = gestures.Count - 1; i >= 0; i--)
        {
            if (gestures[i] == null)
                gestures.RemoveAt(i);
        }
    }

    private void ResolveSelection(GestureCandidate bestPreviewCandidate)
    {
        if (keepOwnerSelectedWhileActive && owningGesture != null)
        {
            selectedGesture = owningGesture;
            selectedGestureScore = owningGestureScore;
            return;
        }

        // With no preview candidate this sets null and 999, hiding every indicator.
        selectedGesture = bestPreviewCandidate.gesture;
        selectedGestureScore = bestPreviewCandidate.score;
    }

    /// <summary>
    /// With no owner, the best activation candidate simply takes over. An owner that fails the
    /// activation test is released without force-stop and replaced. Otherwise a switch needs direct
    /// switching enabled, the delay elapsed, no charging owner and a clear advantage.
    /// </summary>
    private void ResolveOwnership(HandGestureFrameData frameData, GestureCandidate bestActivationCandidate)
    {
        if (owningGesture == null)
        {
            TrySetOwner(bestActivationCandidate, "Initial owner.");
            return;
        }

        if (!TryBuildActivationCandidate(owningGesture, frameData, out GestureCandidate ownerActivationCandidate))
        {
            ClearOwner(forceStopOwner: false, reason: "Owner is no longer locally activatable.");
            TrySetOwner(bestActivationCandidate, "New owner after previous owner became invalid.");
            return;
        }

        // The owner's score is refreshed every frame even when ownership does not change.
        owningGestureScore = ownerActivationCandidate.score;

        if (bestActivationCandidate.gesture == null)
            return;

        if (bestActivationCandidate.gesture == owningGesture)
            return;

        if (!allowDirectSwitchToBetterGesture)
            return;

        if (Time.time < lastOwnershipChangeTime + minimumTimeBeforeSwitch)
            return;

        if (protectOwnerWhileActivationIsCharging && IsGestureChargingActivation(ownerActivationCandidate))
            return;

        // Example: owner 0.6, competitor 0.3, advantage 0.25 gives 0.3 <= 0.35, so the switch
        // happens; a competitor at 0.4 does not switch.
        bool competitorIsClearlyBetter = bestActivationCandidate.score <= ownerActivationCandidate.score - switchAdvantageRequired;

        if (!competitorIsClearlyBetter)
            return;

        TrySetOwner(bestActivationCandidate, $"Direct switch from {owningGesture.name} to {bestActivationCandidate.gesture.name}.");
    }

    /// <summary>
    /// Charging means the pose is currently held but has not yet activated.
    /// </summary>
    private bool IsGestureChargingActivation(GestureCandidate candidate)
    {
        BoneGestureRuntimeData data = candidate.runtimeData;

        if (data == null)
            return false;

        return data.currentPoseState && !data.currentActivatedPoseState;
    }

    private void TrySetOwner(GestureCandidate candidate, string reason)
    {
        if (candidate.gesture == null)
            return;

        // Re-selecting the current owner only updates its score and leaves the switch timestamp
        // alone.
        if (owningGesture == candidate.gesture)
        {
            owningGestureScore = candidate.score;
            return;
        }

        BoneDrivenHandGestureEvent oldOwner = owningGesture;
        owningGesture = candidate.gesture;
        owningGestureScore = candidate.score;
        lastOwnershipChangeTime = Time.time;

        if (debugLogs)
            Debug.Log($"[HandGestureResolver] Owner set to {owningGesture.name}. Score={owningGestureScore:F3}. Reason: {reason}", this);

        // The old owner is force-stopped after the fields point at the new owner, so any callback
        // during the stop already sees the new owner.
        if (oldOwner != null)
            oldOwner.ForceStopFromResolver();
    }

    private void ClearOwner(bool forceStopOwner, string reason)
    {
        if (owningGesture == null)
            return;

        BoneDrivenHandGestureEvent oldOwner = owningGesture;

        // Fields are cleared before any force-stop so callbacks see no owner.
        owningGesture = null;
        owningGestureScore = 999f;

        if (debugLogs)
            Debug.Log($"[HandGestureResolver] Owner cleared: {oldOwner.name}. Reason: {reason}", this);

        if (forceStopOwner)
            oldOwner.ForceStopFromResolver();
    }

    private void ClearAll(bool forceStopOwner, string reason)
    {
        selectedGesture = null;
        selectedGestureScore = 999f;
        currentHand = null;

        ClearOwner(forceStopOwner, reason);
    }

    private GestureCandidate FindBestPreviewCandidate(HandGestureFrameData frameData)
    {
        GestureCandidate best = GestureCandidate.None;

        for (int i = 0; i < gestures.Count; i++)
        {
            if (!TryBuildPreviewCandidate(gestures[i], frameData, out GestureCandidate candidate))
                continue;

            // Strict less-than keeps the earlier list entry on ties.
            if (best.gesture == null || candidate.score < best.score)
                best = candidate;
        }

        return best;
    }

    private GestureCandidate FindBestActivationCandidate(HandGestureFrameData frameData)
    {
        GestureCandidate best = GestureCandidate.None;

        for (int i = 0; i < gestures.Count; i++)
        {
            if (!TryBuildActivationCandidate(gestures[i], frameData, out GestureCandidate candidate))
                continue;

            if (best.gesture == null || candidate.score < best.score)
                best = candidate;
        }

        return best;
    }

    private bool TryBuildPreviewCandidate(BoneDrivenHandGestureEvent gesture, HandGestureFrameData frameData, out GestureCandidate candidate)
    {
        candidate = GestureCandidate.None;

        if (!TryGetGestureRuntimeData(gesture, frameData, out BoneGestureRuntimeData data))
            return false;

        float score = GetNormalizedGestureScore(gesture, data);

        // Preview needs only a usable score; valid pose direction and the range limit are not
        // required.
        if (score >= 999f)
            return false;

        candidate = new GestureCandidate(gesture, score, data);
        return true;
    }

    /// <summary>
    /// Requires a valid pose direction, a positive maximumAllowedDifference and a difference within
    /// it. Example: maximum 0.5 and difference 0.4 gives score 0.8 and is accepted; difference 0.6
    /// is rejected.
    /// </summary>
    private bool TryBuildActivationCandidate(BoneDrivenHandGestureEvent gesture, HandGestureFrameData frameData, out GestureCandidate candidate)
    {
        candidate = GestureCandidate.None;

        if (!TryGetGestureRuntimeData(gesture, frameData, out BoneGestureRuntimeData data))
            return false;

        if (!data.validPoseDirection)
            return false;

        if (gesture.maximumAllowedDifference <= 0f)
            return false;

        if (data.currentGestureDifference > gesture.maximumAllowedDifference)
            return false;

        float score = GetNormalizedGestureScore(gesture, data);

        if (score > 1f)
            return false;

        candidate = new GestureCandidate(gesture, score, data);
        return true;
    }

    private bool TryGetGestureRuntimeData(BoneDrivenHandGestureEvent gesture, HandGestureFrameData frameData, out BoneGestureRuntimeData data)
    {
        data = null;

        if (gesture == null || !gesture.isActiveAndEnabled)
            return false;

        if (!gesture.IsTrackingActive())
            return false;

        if (frameData == null || frameData.hand == null)
            return false;

        data = gesture.GetCurrentGestureData(frameData.hand);

        if (data == null)
            return false;

        // A difference of 999 or more is treated as no measurement for this hand.
        if (data.currentGestureDifference >= 999f)
            return false;

        return true;
    }

    private float GetNormalizedGestureScore(BoneDrivenHandGestureEvent gesture, BoneGestureRuntimeData data)
    {
        if (gesture == null || data == null)
            return 999f;

        if (gesture.maximumAllowedDifference <= 0f)
            return 999f;

        // A difference equal to the maximum gives exactly 1, the activation limit.
        return data.currentGestureDifference / gesture.maximumAllowedDifference;
    }

    /// <summary>
    /// Bundles a gesture with its normalized score and the runtime data it came from, letting the
    /// charging check reuse the same data.
    /// </summary>
    private readonly struct GestureCandidate
    {
        public readonly BoneDrivenHandGestureEvent gesture;
        public readonly float score;
        public readonly BoneGestureRuntimeData runtimeData;

        public static GestureCandidate None => new GestureCandidate(null, 999f, null);

        public GestureCandidate(BoneDrivenHandGestureEvent gesture, float score, BoneGestureRuntimeData runtimeData)
        {
            this.gesture = gesture;
            this.score = score;
            this.runtimeData = runtimeData;
        }
    }
}
