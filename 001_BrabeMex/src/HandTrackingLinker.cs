/*
 * Connects the left and right OpenXR hand-tracking roots to the local player's Autohand hands and
 * switches each side between hand tracking and controller input. Hands come from
 * LocalPlayerManager and must pass IsHandReady and ResolveControllerLink before binding, which
 * assigns the hand to the tracking root and enables that root's component stack. Update polls
 * every frame so a replaced or late hand gets rebound, and the avatar's CharacterCreated event
 * forces a full rebind. Each side's trackingChanged event drives a tracked flag that toggles
 * runtime components, the tracked-hand content, the input mode (which can release a held object)
 * and the locomotion link. IsTrackingReady and its events report whether both sides are bound with
 * their roots enabled, and a static instance lets other code ask whether a given Hand is
 * hand-tracked.
 */
using Autohand;
using Autohand.Demo;
using UMA;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.Hands;
using BrabeMex.Startup;

/// <summary>
/// Wires Autohand's OpenXR hand tracking rig strictly to the local Autohand body hands.
/// Does not use XRIHandsInputDemoControllerLink.
/// Does not fetch tracked roots through XRHandSubsystem directly.
/// Binds only applicable XR hands from character creation through the hand's ControllerLink.
/// </summary>
public class HandTrackingLinker : MonoBehaviour
{
    /// <summary>
    /// Instance used by the static IsHandUsingHandTracking. OnEnable claims it only when it is
    /// empty, so a second enabled linker does not take it over. OnDisable and OnDestroy clear it
    /// only when it holds this object.
    /// </summary>
    private static HandTrackingLinker activeInstance;

    [Header("Tracking Roots")]
    [SerializeField] private OpenXRAutoHandTracking leftHandTracking;
    [SerializeField] private OpenXRAutoHandTracking rightHandTracking;

    /// <summary>
    /// Per-side components cached in Awake from the tracking root. The events component stays
    /// enabled while a hand is bound but untracked, so trackingChanged can still report when
    /// tracking returns.
    /// </summary>
    private XRHandTrackingEvents leftTrackingEvents;
    private XRHandSkeletonDriver leftSkeletonDriver;
    private OpenXRAutoHandTrackingGrabber leftTrackingGrabber;
    private HandFingerGestureTracker leftHandFingerGestureTracker;

    private XRHandTrackingEvents rightTrackingEvents;
    private XRHandSkeletonDriver rightSkeletonDriver;
    private OpenXRAutoHandTrackingGrabber rightTrackingGrabber;
    private HandFingerGestureTracker rightHandFingerGestureTracker;

    /// <summary>
    /// Found lazily with FindAnyObjectByType by IsVRActive and CacheHandPlayerControllerLink. Its
    /// useVR flag gates Update and the locomotion link.
    /// </summary>
    private AutohandVRIKInitializer vrikInitializer;

    [Header("Manual Hand Tracking")]
    [SerializeField] private bool handTrackingEnabled = true;

    // Cached local Autohand bodies
    private Hand playerLeftHand;
    /// <summary>
    /// Together with playerLeftHand, this is filled by the resolve methods from LocalPlayerManager.
    /// It is kept until InvalidateCachedHands clears it or the Unity object reads as null. Unlike
    /// the bound fields, it may hold a hand that failed IsHandReady.
    /// </summary>
    private Hand playerRightHand;

    // Currently bound runtime components
    private Hand boundLeftHand;
    /// <summary>
    /// Set only by the bind methods after the root was pointed at the hand, and cleared by the
    /// unbind methods; boundLeftHand works the same way. Input mode events and Release act on these
    /// fields, not on the cached player hands.
    /// </summary>
    private Hand boundRightHand;

    /// <summary>
    /// Last applied tracked state per side, forced to false while hand tracking is disabled. The
    /// Set...HandTrackedState guards compare against it, so a repeated trackingChanged value does
    /// nothing.
    /// </summary>
    private bool leftHandCurrentlyTracked;
    private bool rightHandCurrentlyTracked;

    /// <summary>
    /// Optional objects shown only while the matching side is tracked. Awake and every unbind hide
    /// them.
    /// </summary>
    [SerializeField] private GameObject leftTrackedHandContent;
    [SerializeField] private GameObject rightTrackedHandContent;

    /// <summary>
    /// Taken from the VRIK initializer. It is enabled only while VR is active, both locomotion
    /// controllers exist and neither hand is tracked.
    /// </summary>
    private XRHandPlayerControllerLink handPlayerControllerLink;

    /// <summary>
    /// True while both sides pass IsTrackingBindingReady. In this flow an untracked side's root is
    /// disabled, so the flag needs both hands bound and currently tracked. It changes only through
    /// SetTrackingReady, so the events fire on transitions.
    /// </summary>
    public bool IsTrackingReady { get; private set; }

    public OpenXRAutoHandTracking LeftTrackingHand => leftHandTracking;
    public OpenXRAutoHandTracking RightTrackingHand => rightHandTracking;

    public Hand BoundLeftHand => boundLeftHand;
    public Hand BoundRightHand => boundRightHand;
    public bool HandTrackingEnabled => handTrackingEnabled;

    /// <summary>
    /// TrackingReadyChanged fires first with the new value, then exactly one of TrackingReady or
    /// TrackingLost fires.
    /// </summary>
    public event System.Action<bool> TrackingReadyChanged;
    public event System.Action TrackingReady;
    public event System.Action TrackingLost;
    /// <summary>
    /// Arguments are the bound hand, the previous mode and the new mode. On unbind the hand is the
    /// one being released, because the mode is updated before the bound field is cleared.
    /// </summary>
    public event System.Action<Hand, HandInputMode, HandInputMode> LeftHandInputModeChanged;
    public event System.Action<Hand, HandInputMode, HandInputMode> RightHandInputModeChanged;
    /// <summary>
    /// Arguments are the previous hand, the new hand and the new hand's role from GetRoleForHand.
    /// Only the bind methods raise it, and only when the instance differs, so unbinding never fires
    /// it.
    /// </summary>
    public event System.Action<Hand, Hand, HandTrackingRole> HandInstanceChanged;

    /// <summary>
    /// Stays false until LocalPlayerManager and its UMA avatar exist. Update retries registration
    /// every frame until it succeeds.
    /// </summary>
    private bool characterCreatedListenerRegistered;

    /// <summary>
    /// Starts at the enum's default value. After that it moves only between HandTracking and
    /// Controller through the input mode update methods.
    /// </summary>
    private HandInputMode leftInputMode;
    private HandInputMode rightInputMode;

    public HandInputMode LeftInputMode => leftInputMode;
    public HandInputMode RightInputMode => rightInputMode;

    public bool AreBothHandsTracked()
    {
        return leftInputMode == HandInputMode.HandTracking &&
               rightInputMode == HandInputMode.HandTracking;
    }

    /// <summary>
    /// This is not the negation of AreBothHandsTracked: with one side in HandTracking and the other
    /// not, both methods return false.
    /// </summary>
    public bool AreBothHandsNotTracked()
    {
        return leftInputMode != HandInputMode.HandTracking &&
               rightInputMode != HandInputMode.HandTracking;
    }

    private void OnEnable()
    {
        if (activeInstance == null || activeInstance == this)
        {
            activeInstance = this;
        }
    }

    private void Awake()
    {
        // Components must be cached first, because RegisterTrackingListeners skips any side whose
        // events component is null.
        CacheTrackingComponents();
        RegisterTrackingListeners();

        // Keep runtime tracking features off until a hand is actually tracked
        if (handTrackingEnabled)
        {
            // DisableRuntimeTrackingFeatures leaves XRHandTrackingEvents running, and that
            // component later delivers trackingChanged(true).
            DisableRuntimeTrackingFeatures(
                leftHandTracking,
                leftSkeletonDriver,
                leftTrackingGrabber,
                leftHandFingerGestureTracker
            );

            DisableRuntimeTrackingFeatures(
                rightHandTracking,
                rightSkeletonDriver,
                rightTrackingGrabber,
                rightHandFingerGestureTracker
            );
        }
        else
        {
            // Completely disable OpenXR stack when manual tracking is off
            DisableTrackingStack(
                leftHandTracking,
                leftTrackingEvents,
                leftSkeletonDriver,
                leftTrackingGrabber,
                leftHandFingerGestureTracker
            );

            DisableTrackingStack(
                rightHandTracking,
                rightTrackingEvents,
                rightSkeletonDriver,
                rightTrackingGrabber,
                rightHandFingerGestureTracker
            );
        }

        if (leftTrackedHandContent != null)
        {
            leftTrackedHandContent.SetActive(false);
        }

        if (rightTrackedHandContent != null)
        {
            rightTrackedHandContent.SetActive(false);
        }

        // Set directly instead of through the Apply methods, so startup triggers no input mode
        // change, Release or ready event.
        leftHandCurrentlyTracked = false;
        rightHandCurrentlyTracked = false;

        // Runs after the tracked flags are reset. This lets the locomotion link start enabled for
        // controller use, provided VR is active and its controllers exist.
        CacheHandPlayerControllerLink();
        UpdateHandPlayerControllerLinkState();

        // IsTrackingReady already defaults to false, so this call hits the equality guard and
        // raises no events. It only enforces the starting value.
        SetTrackingReady(false);
        // This can fail if the local player or avatar does not exist yet; Update retries it.
        TryRegisterCharacterCreatedListener();
    }

    private void Update()
    {
        // Deactivating the GameObject triggers OnDisable, which unbinds both sides and clears
        // readiness. Update stops running on an inactive object, so nothing here turns it back on.
        if (!IsVRActive())
        {
            // Not in VR, disable this component
            gameObject.SetActive(false);
            return;
        }

        if (!characterCreatedListenerRegistered)
        {
            TryRegisterCharacterCreatedListener();
        }

        // If manual tracking is disabled, bound managed stacks are already disabled.
        if (!handTrackingEnabled)
        {
            return;
        }

        // watch + enable on the currently assigned roots
        RefreshLeftHandBinding();
        // Polling every frame catches a replaced hand, a hand that becomes ready later, or a root
        // whose hand was reassigned elsewhere. When nothing changed, each refresh only
        // re-evaluates readiness.
        RefreshRightHandBinding();
    }

    private void OnDisable()
    {
        // The tracking listeners and the CharacterCreated listener stay registered across disable
        // and are removed only in OnDestroy. A re-enabled linker therefore rebinds through Update
        // without registering again.
        if (activeInstance == this)
        {
            activeInstance = null;
        }

        // Unbinding disables each full stack and sets both input modes to Controller. This
        // releases a held object only on a side that was in HandTracking mode.
        UnbindLeftHand();
        UnbindRightHand();
        SetTrackingReady(false);
        UpdateHandPlayerControllerLinkState();
    }

    private void OnDestroy()
    {
        if (activeInstance == this)
        {
            activeInstance = null;
        }

        // The listener is removed only if registration succeeded earlier and the avatar can still
        // be reached.
        TryUnregisterCharacterCreatedListener();
        UnregisterTrackingListeners();
    }

    private void RegisterTrackingListeners()
    {
        // Registered once in Awake for the object's lifetime. The listener runs whenever the
        // events component reports a change, even while the rest of the stack is disabled.
        if (leftTrackingEvents != null)
        {
            leftTrackingEvents.trackingChanged.AddListener(SetLeftHandTrackedState);
        }

        if (rightTrackingEvents != null)
        {
            rightTrackingEvents.trackingChanged.AddListener(SetRightHandTrackedState);
        }
    }

    private void UnregisterTrackingListeners()
    {
        if (leftTrackingEvents != null)
        {
            leftTrackingEvents.trackingChanged.RemoveListener(SetLeftHandTrackedState);
        }

        if (rightTrackingEvents != null)
        {
            rightTrackingEvents.trackingChanged.RemoveListener(SetRightHandTrackedState);
        }
    }

    private void CacheTrackingComponents()
    {
        if (leftHandTracking != null)
        {
            // GetComponent looks only on the root itself, not its children. A missing component
            // stays null, and every helper skips null components.
            leftTrackingEvents = leftHandTracking.GetComponent<XRHandTrackingEvents>();
            leftSkeletonDriver = leftHandTracking.GetComponent<XRHandSkeletonDriver>();
            leftTrackingGrabber = leftHandTracking.GetComponent<OpenXRAutoHandTrackingGrabber>();
            leftHandFingerGestureTracker = leftHandTracking.GetComponent<HandFingerGestureTracker>();
        }

        if (rightHandTracking != null)
        {
            rightTrackingEvents = rightHandTracking.GetComponent<XRHandTrackingEvents>();
            rightSkeletonDriver = rightHandTracking.GetComponent<XRHandSkeletonDriver>();
            rightTrackingGrabber = rightHandTracking.GetComponent<OpenXRAutoHandTrackingGrabber>();
            rightHandFingerGestureTracker = rightHandTracking.GetComponent<HandFingerGestureTracker>();
        }
    }

    /// <summary>
    /// Listener for the left trackingChanged event. A disabled setting coerces the value to false,
    /// and an unchanged value returns before any side effects.
    /// </summary>
    private void SetLeftHandTrackedState(bool tracked)
    {
        if (!handTrackingEnabled)
        {
            tracked = false;
        }

        if (leftHandCurrentlyTracked == tracked)
        {
            return;
        }

        ApplyLeftHandTrackedState(tracked);
    }

    private void ApplyLeftHandTrackedState(bool tracked)
    {
        // The coercion is repeated because BindLeftHand calls this method directly. That bypasses
        // the guard in SetLeftHandTrackedState, so the components are always brought in line after
        // a bind.
        tracked = handTrackingEnabled && tracked;
        leftHandCurrentlyTracked = tracked;

        if (tracked)
        {
            // Example: trackingChanged(true) enables the skeleton driver, root, grabber and
            // gesture tracker. It then shows the content, switches the mode to HandTracking and
            // disables the locomotion link.
            EnableRuntimeTrackingFeatures(
                leftHandTracking,
                leftSkeletonDriver,
                leftTrackingGrabber,
                leftHandFingerGestureTracker
            );

            if (leftTrackedHandContent != null)
            {
                leftTrackedHandContent.SetActive(true);
            }
        }
        else
        {
            DisableRuntimeTrackingFeatures(
                leftHandTracking,
                leftSkeletonDriver,
                leftTrackingGrabber,
                leftHandFingerGestureTracker
            );

            if (leftTrackedHandContent != null)
            {
                leftTrackedHandContent.SetActive(false);
            }
        }

        // The mode changes after the components and content are switched, and before the
        // locomotion link and readiness are updated from the new flag.
        UpdateLeftInputMode(tracked);
        UpdateHandPlayerControllerLinkState();
        ReevaluateTrackingReady();
    }

    /// <summary>
    /// Right-side mirror of SetLeftHandTrackedState.
    /// </summary>
    private void SetRightHandTrackedState(bool tracked)
    {
        if (!handTrackingEnabled)
        {
            tracked = false;
        }

        if (rightHandCurrentlyTracked == tracked)
        {
            return;
        }

        ApplyRightHandTrackedState(tracked);
    }

    /// <summary>
    /// Right-side mirror of ApplyLeftHandTrackedState, with the same order of component, content,
    /// mode, locomotion and readiness updates.
    /// </summary>
    private void ApplyRightHandTrackedState(bool tracked)
    {
        tracked = handTrackingEnabled && tracked;
        rightHandCurrentlyTracked = tracked;

        if (tracked)
        {
            EnableRuntimeTrackingFeatures(
                rightHandTracking,
                rightSkeletonDriver,
                rightTrackingGrabber,
                rightHandFingerGestureTracker
            );

            if (rightTrackedHandContent != null)
            {
                rightTrackedHandContent.SetActive(true);
            }
        }
        else
        {
            DisableRuntimeTrackingFeatures(
                rightHandTracking,
                rightSkeletonDriver,
                rightTrackingGrabber,
                rightHandFingerGestureTracker
            );

            if (rightTrackedHandContent != null)
            {
                rightTrackedHandContent.SetActive(false);
            }
        }

        UpdateRightInputMode(tracked);
        UpdateHandPlayerControllerLinkState();
        ReevaluateTrackingReady();
    }

    private void TryRegisterCharacterCreatedListener()
    {
        if (characterCreatedListenerRegistered)
        {
            return;
        }

        // Every link in the chain to the UMA avatar must exist. Otherwise nothing is registered
        // and the flag stays false for a later retry.
        LocalPlayerManager manager = LocalPlayerManager.GetInstance;
        if (manager == null || manager.avatarController == null || manager.avatarController.umaAvatar == null)
        {
            return;
        }

        // The flag guards this call, so repeated calls from Update never add the listener twice.
        manager.avatarController.umaAvatar.CharacterCreated.AddListener(SetupHandsFromCharacterCreated);
        characterCreatedListenerRegistered = true;
    }

    private void TryUnregisterCharacterCreatedListener()
    {
        LocalPlayerManager manager = LocalPlayerManager.GetInstance;
        if (!characterCreatedListenerRegistered ||
            manager == null ||
            manager.avatarController == null ||
            manager.avatarController.umaAvatar == null)
        {
            return;
        }

        manager.avatarController.umaAvatar.CharacterCreated.RemoveListener(SetupHandsFromCharacterCreated);
        characterCreatedListenerRegistered = false;
    }

    private void SetupHandsFromCharacterCreated(UMAData data)
    {
        // Clearing the cache first makes the resolve methods fetch both hands again from
        // LocalPlayerManager.
        InvalidateCachedHands();
        // Unbinding happens before the enabled check, so a character rebuild always leaves both
        // sides unbound while hand tracking is off.
        UnbindLeftHand();
        UnbindRightHand();

        if (!handTrackingEnabled)
        {
            SetTrackingReady(false);
            return;
        }

        // Hands that are not ready yet stay unbound here; the Update poll binds them once they
        // pass the checks.
        RefreshLeftHandBinding(true);
        RefreshRightHandBinding(true);
        ReevaluateTrackingReady();
    }

    private void InvalidateCachedHands()
    {
        playerLeftHand = null;
        playerRightHand = null;
    }

    /// <summary>
    /// Steps: resolve the current hand, then unbind if forced, if the instance changed, or if other
    /// code reassigned the root's hand. Next, stop after re-evaluating readiness if the hand is
    /// missing, not ready or has no controller link. Skip when already bound to the same hand and
    /// link; otherwise bind.
    /// </summary>
    private void RefreshLeftHandBinding(bool forceRebind = false)
    {
        if (!handTrackingEnabled)
        {
            return;
        }

        if (leftHandTracking == null)
        {
            return;
        }

        Hand resolvedHand = ResolveLeftHand();

        // Example: the avatar is rebuilt and LocalPlayerManager now returns hand B while hand A is
        // bound. This is true, so A is unbound, and B is bound once it passes IsHandReady.
        bool handInstanceChanged = boundLeftHand != resolvedHand;

        if (forceRebind || handInstanceChanged ||
            (boundLeftHand != null && leftHandTracking.hand != boundLeftHand))
        {
            UnbindLeftHand();
        }

        if (resolvedHand == null)
        {
            ReevaluateTrackingReady();
            return;
        }

        if (!IsHandReady(resolvedHand))
        {
            ReevaluateTrackingReady();
            return;
        }

        HandControllerLink controllerLink = ResolveControllerLink(resolvedHand);
        if (controllerLink == null)
        {
            ReevaluateTrackingReady();
            return;
        }

        // Reached only when no unbind happened above. This is the steady-state frame where the
        // existing binding still matches.
        if (boundLeftHand == resolvedHand &&
            leftHandTracking.hand == resolvedHand &&
            leftHandTracking.controllerLink == controllerLink)
        {
            ReevaluateTrackingReady();
            return;
        }

        BindLeftHand(resolvedHand, controllerLink);
    }

    /// <summary>
    /// Right-side mirror of RefreshLeftHandBinding, with the same order of checks.
    /// </summary>
    private void RefreshRightHandBinding(bool forceRebind = false)
    {
        if (!handTrackingEnabled)
        {
            return;
        }

        if (rightHandTracking == null)
        {
            return;
        }

        Hand resolvedHand = ResolveRightHand();

        bool handInstanceChanged = boundRightHand != resolvedHand;

        if (forceRebind || handInstanceChanged ||
            (boundRightHand != null && rightHandTracking.hand != boundRightHand))
        {
            UnbindRightHand();
        }

        if (resolvedHand == null)
        {
            ReevaluateTrackingReady();
            return;
        }

        if (!IsHandReady(resolvedHand))
        {
            ReevaluateTrackingReady();
            return;
        }

        HandControllerLink controllerLink = ResolveControllerLink(resolvedHand);
        if (controllerLink == null)
        {
            ReevaluateTrackingReady();
            return;
        }

        if (boundRightHand == resolvedHand &&
            rightHandTracking.hand == resolvedHand &&
            rightHandTracking.controllerLink == controllerLink)
        {
            ReevaluateTrackingReady();
            return;
        }

        BindRightHand(resolvedHand, controllerLink);
    }

    private void BindLeftHand(Hand hand, HandControllerLink controllerLink)
    {
        // Captured before boundLeftHand is overwritten, so HandInstanceChanged can report the old
        // hand.
        Hand prevHand = boundLeftHand;
        leftHandTracking.hand = hand;
        leftHandTracking.controllerLink = controllerLink;

        if (leftTrackingGrabber != null)
        {
            // Points the grabber and gesture tracker at this root, so they read the hand just
            // assigned to it.
            leftTrackingGrabber.handTracker = leftHandTracking;
        }

        if (leftHandFingerGestureTracker != null)
        {
            leftHandFingerGestureTracker.handTracking = leftHandTracking;
        }

        // Enables the whole stack, including the events component that UnbindLeftHand turned off.
        EnableTrackingStack(
            leftHandTracking,
            leftTrackingEvents,
            leftSkeletonDriver,
            leftTrackingGrabber,
            leftHandFingerGestureTracker
        );

        // Assigned before the tracked state is applied, so the input mode event and any Release
        // use the new hand.
        boundLeftHand = hand;

        // The current state is read directly instead of waiting for trackingChanged. Example: if
        // the hand is not visible, this is false. ApplyLeftHandTrackedState then turns off the
        // runtime components just enabled, leaving only the events component running.
        bool initialTrackedState =
            leftTrackingEvents != null &&
            leftTrackingEvents.isActiveAndEnabled &&
            leftTrackingEvents.handIsTracked;

        ApplyLeftHandTrackedState(initialTrackedState);
        ReevaluateTrackingReady();

        Debug.Log("[HandTrackingLinker] Left hand tracking bound to new hand instance.");

        if (prevHand != hand)
        {
            // Raised after binding and tracked state are applied, so listeners see the final
            // state.
            HandInstanceChanged?.Invoke(prevHand, hand, GetRoleForHand(hand));
        }
    }

    /// <summary>
    /// Right-side mirror of BindLeftHand.
    /// </summary>
    private void BindRightHand(Hand hand, HandControllerLink controllerLink)
    {
        Hand prevHand = boundRightHand;
        rightHandTracking.hand = hand;
        rightHandTracking.controllerLink = controllerLink;

        if (rightTrackingGrabber != null)
        {
            rightTrackingGrabber.handTracker = rightHandTracking;
        }

        if (rightHandFingerGestureTracker != null)
        {
            rightHandFingerGestureTracker.handTracking = rightHandTracking;
        }

        EnableTrackingStack(
            rightHandTracking,
            rightTrackingEvents,
            rightSkeletonDriver,
            rightTrackingGrabber,
            rightHandFingerGestureTracker
        );

        boundRightHand = hand;

        bool initialTrackedState =
            rightTrackingEvents != null &&
            rightTrackingEvents.isActiveAndEnabled &&
            rightTrackingEvents.handIsTracked;

        ApplyRightHandTrackedState(initialTrackedState);
        ReevaluateTrackingReady();

        Debug.Log("[HandTrackingLinker] Right hand tracking bound to new hand instance.");

        if (prevHand != hand)
        {
            HandInstanceChanged?.Invoke(prevHand, hand, GetRoleForHand(hand));
        }
    }

    /// <summary>
    /// Any hand other than the teleport hand counts as NonTeleportHand. That includes a null hand,
    /// and any hand checked while the teleport hand is unknown.
    /// </summary>
    private HandTrackingRole GetRoleForHand(Hand hand)
    {
        Hand teleportHand = GetTeleportHand();
        if (hand != null && hand == teleportHand)
        {
            return HandTrackingRole.TeleportHand;
        }
        return HandTrackingRole.NonTeleportHand;
    }

    private void UnbindLeftHand()
    {
        // Full shutdown, events component included, so this side receives no trackingChanged
        // updates until it is bound again.
        DisableTrackingStack(
            leftHandTracking,
            leftTrackingEvents,
            leftSkeletonDriver,
            leftTrackingGrabber,
            leftHandFingerGestureTracker
        );

        leftHandCurrentlyTracked = false;
        // Runs while boundLeftHand still holds the old hand. A HandTracking-to-Controller switch
        // therefore releases that hand, and the event names it.
        UpdateLeftInputMode(false);

        if (leftTrackedHandContent != null)
        {
            leftTrackedHandContent.SetActive(false);
        }

        if (leftHandTracking != null)
        {
            // Clearing the root's references makes IsTrackingBindingReady fail for this side and
            // lets the next refresh bind from a clean state.
            leftHandTracking.hand = null;
            leftHandTracking.controllerLink = null;
        }

        boundLeftHand = null;
        // Because the root's hand is now cleared, re-evaluation turns readiness off if it was on.
        ReevaluateTrackingReady();
        UpdateHandPlayerControllerLinkState();
    }

    /// <summary>
    /// Right-side mirror of UnbindLeftHand.
    /// </summary>
    private void UnbindRightHand()
    {
        DisableTrackingStack(
            rightHandTracking,
            rightTrackingEvents,
            rightSkeletonDriver,
            rightTrackingGrabber,
            rightHandFingerGestureTracker
        );

        rightHandCurrentlyTracked = false;
        UpdateRightInputMode(false);

        if (rightTrackedHandContent != null)
        {
            rightTrackedHandContent.SetActive(false);
        }

        if (rightHandTracking != null)
        {
            rightHandTracking.hand = null;
            rightHandTracking.controllerLink = null;
        }

        boundRightHand = null;
        ReevaluateTrackingReady();
        UpdateHandPlayerControllerLinkState();
    }

    /// <summary>
    /// Returns the cached hand while the Unity object is alive. Otherwise it asks
    /// LocalPlayerManager.LeftHand.Hand, which may be null, and caches whatever it gets.
    /// </summary>
    private Hand ResolveLeftHand()
    {
        if (playerLeftHand != null)
        {
            if (playerLeftHand.gameObject != null)
            {
                return playerLeftHand;
            }

            playerLeftHand = null;
        }

        LocalPlayerManager manager = LocalPlayerManager.GetInstance;
        if (manager == null || manager.LeftHand == null)
        {
            return null;
        }

        playerLeftHand = manager.LeftHand.Hand;
        return playerLeftHand;
    }

    /// <summary>
    /// Right-side mirror of ResolveLeftHand, reading LocalPlayerManager.RightHand.
    /// </summary>
    private Hand ResolveRightHand()
    {
        if (playerRightHand != null)
        {
            if (playerRightHand.gameObject != null)
            {
                return playerRightHand;
            }

            playerRightHand = null;
        }

        LocalPlayerManager manager = LocalPlayerManager.GetInstance;
        if (manager == null || manager.RightHand == null)
        {
            return null;
        }

        playerRightHand = manager.RightHand.Hand;
        return playerRightHand;
    }

    private void ReevaluateTrackingReady()
    {
        // Both sides are required; one bound and ready side is not enough. Example: left bound and
        // tracked, but the right hand has no highlighter, gives false.
        bool ready =
            IsTrackingBindingReady(leftHandTracking, boundLeftHand) &&
            IsTrackingBindingReady(rightHandTracking, boundRightHand);

        SetTrackingReady(ready);
    }

    private void SetTrackingReady(bool ready)
    {
        // The equality guard limits the log and the three events to real transitions.
        if (IsTrackingReady == ready)
        {
            return;
        }

        IsTrackingReady = ready;
        Debug.Log($"[HandTrackingLinker] Tracking ready state changed: {IsTrackingReady}");
        TrackingReadyChanged?.Invoke(IsTrackingReady);

        if (IsTrackingReady)
        {
            TrackingReady?.Invoke();
        }
        else
        {
            TrackingLost?.Invoke();
        }
    }

    /// <summary>
    /// The root must be active and enabled and hold this exact hand and a controller link, and the
    /// hand must pass IsHandReady. A bound but untracked side fails the isActiveAndEnabled check,
    /// because DisableRuntimeTrackingFeatures turned its root off.
    /// </summary>
    private static bool IsTrackingBindingReady(OpenXRAutoHandTracking tracking, Hand boundHand)
    {
        if (tracking == null)
        {
            return false;
        }

        if (!tracking.isActiveAndEnabled)
        {
            return false;
        }

        if (boundHand == null)
        {
            return false;
        }

        if (tracking.hand != boundHand)
        {
            return false;
        }

        if (tracking.controllerLink == null)
        {
            return false;
        }

        if (!IsHandReady(boundHand))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Turns off the components that read the root before the root itself: gesture tracker and
    /// grabber first, then the root, the skeleton driver and finally the events component.
    /// EnableTrackingStack uses the reverse order.
    /// </summary>
    private static void DisableTrackingStack(
        OpenXRAutoHandTracking tracking,
        XRHandTrackingEvents trackingEvents,
        XRHandSkeletonDriver skeletonDriver,
        OpenXRAutoHandTrackingGrabber grabber,
        HandFingerGestureTracker fingerGestureTracker)
    {
        if (fingerGestureTracker != null)
        {
            fingerGestureTracker.enabled = false;
        }

        if (grabber != null)
        {
            grabber.enabled = false;
        }

        if (tracking != null)
        {
            tracking.enabled = false;
        }

        if (skeletonDriver != null)
        {
            skeletonDriver.enabled = false;
        }

        if (trackingEvents != null)
        {
            trackingEvents.enabled = false;
        }
    }

    /// <summary>
    /// Null components are skipped, so a partly assembled root still enables whatever components it
    /// has.
    /// </summary>
    private static void EnableTrackingStack(
        OpenXRAutoHandTracking tracking,
        XRHandTrackingEvents trackingEvents,
        XRHandSkeletonDriver skeletonDriver,
        OpenXRAutoHandTrackingGrabber grabber,
        HandFingerGestureTracker fingerGestureTracker)
    {
        if (trackingEvents != null)
        {
            trackingEvents.enabled = true;
        }

        if (skeletonDriver != null)
        {
            skeletonDriver.enabled = true;
        }

        if (tracking != null)
        {
            tracking.enabled = true;
        }

        if (grabber != null)
        {
            grabber.enabled = true;
        }

        if (fingerGestureTracker != null)
        {
            fingerGestureTracker.enabled = true;
        }
    }

    /// <summary>
    /// Same as DisableTrackingStack except for the events component, which keeps running to report
    /// when tracking returns.
    /// </summary>
    private static void DisableRuntimeTrackingFeatures(
        OpenXRAutoHandTracking tracking,
        XRHandSkeletonDriver skeletonDriver,
        OpenXRAutoHandTrackingGrabber grabber,
        HandFingerGestureTracker fingerGestureTracker)
    {
        if (fingerGestureTracker != null)
        {
            fingerGestureTracker.enabled = false;
        }

        if (grabber != null)
        {
            grabber.enabled = false;
        }

        if (tracking != null)
        {
            tracking.enabled = false;
        }

        if (skeletonDriver != null)
        {
            skeletonDriver.enabled = false;
        }
    }

    /// <summary>
    /// Reverse of DisableRuntimeTrackingFeatures. The events component is not touched, because on a
    /// bound side it is already running.
    /// </summary>
    private static void EnableRuntimeTrackingFeatures(
        OpenXRAutoHandTracking tracking,
        XRHandSkeletonDriver skeletonDriver,
        OpenXRAutoHandTrackingGrabber grabber,
        HandFingerGestureTracker fingerGestureTracker)
    {
        if (skeletonDriver != null)
        {
            skeletonDriver.enabled = true;
        }

        if (tracking != null)
        {
            tracking.enabled = true;
        }

        if (grabber != null)
        {
            grabber.enabled = true;
        }

        if (fingerGestureTracker != null)
        {
            fingerGestureTracker.enabled = true;
        }
    }

    /// <summary>
    /// A hand counts as ready only with at least five fingers. Each finger needs a tip, a knuckle,
    /// middle and distal joint, and at least three FingerJoints entries, and the hand needs a
    /// highlighter and an animator. A hand that fails any check is left unbound and retried by the
    /// Update poll.
    /// </summary>
    private static bool IsHandReady(Hand hand)
    {
        if (hand == null)
        {
            return false;
        }

        if (hand.fingers == null || hand.fingers.Length < 5)
        {
            return false;
        }

        for (int i = 0; i < hand.fingers.Length; i++)
        {
            Finger finger = hand.fingers[i];
            if (finger == null) return false;
            if (finger.tip == null) return false;
            if (finger.knuckleJoint == null || finger.middleJoint == null || finger.distalJoint == null) return false;
            if (finger.FingerJoints == null || finger.FingerJoints.Length < 3) return false;
        }

        if (hand.highlighter == null)
        {
            return false;
        }

        if (hand.handAnimator == null)
        {
            return false;
        }

        return true;
    }

    private static HandControllerLink ResolveControllerLink(Hand hand)
    {
        if (hand == null)
        {
            return null;
        }

        // Inactive children are included. An XRHandControllerLink wins over an
        // OpenXRHandControllerLink when both exist.
        XRHandControllerLink xrLink = hand.GetComponentInChildren<XRHandControllerLink>(true);
        if (xrLink != null)
        {
            return xrLink;
        }

        OpenXRHandControllerLink openXrLink = hand.GetComponentInChildren<OpenXRHandControllerLink>(true);
        if (openXrLink != null)
        {
            return openXrLink;
        }

        return null;
    }

    private bool IsVRActive()
    {
        // The result is cached after the first successful search. While no initializer exists, the
        // search and the warning repeat on every call, which includes each Update.
        if (vrikInitializer == null)
        {
            vrikInitializer = FindAnyObjectByType<AutohandVRIKInitializer>();
        }

        if (vrikInitializer == null)
        {
            // A missing initializer counts as VR on, so the linker keeps running.
            Debug.LogWarning("[HandTrackingLinker] AutohandVRIKInitializer not found. Assuming VR enabled.");
            return true;
        }

        return vrikInitializer.useVR;
    }

    /// <summary>
    /// Used by hand-ray tracking: true only while VR is the active play mode, hand tracking
    /// is enabled on this component, and both hands are currently considered tracked.
    /// </summary>
    public bool CanRigHandTrackingUIRays()
    {
        // Every condition must hold. handTrackingEnabled is checked first, so IsVRActive's lookup
        // is skipped while tracking is off.
        return handTrackingEnabled
               && IsVRActive()
               && IsTrackingReady
               && AreBothHandsTracked()
               && leftHandCurrentlyTracked
               && rightHandCurrentlyTracked
               && boundLeftHand != null
               && boundRightHand != null;
    }

    private void UpdateLeftInputMode(bool handTracked)
    {
        // Example: false maps to Controller. If the side is already in Controller mode nothing
        // happens, so unbinding an untracked side neither releases nor raises an event.
        HandInputMode newMode = handTracked ? HandInputMode.HandTracking : HandInputMode.Controller;
        if (leftInputMode == newMode)
        {
            return;
        }

        HandInputMode previousMode = leftInputMode;
        leftInputMode = newMode;

        // Only release on actual Hand Tracking <-> Controller transitions.
        // The very first binding (Inactive -> HandTracking while a controller is
        // already holding) must NOT release - that would silently drop a grab the
        // user is mid-flight on if hand tracking comes online afterwards.
        if (previousMode != HandInputMode.None && boundLeftHand != null)
        {
            boundLeftHand.Release();
        }

        // Raised on every real mode change, including the first. The hand argument is null if the
        // change happens while no hand is bound.
        LeftHandInputModeChanged?.Invoke(boundLeftHand, previousMode, newMode);
    }

    /// <summary>
    /// Right-side mirror of UpdateLeftInputMode.
    /// </summary>
    private void UpdateRightInputMode(bool handTracked)
    {
        HandInputMode newMode = handTracked ? HandInputMode.HandTracking : HandInputMode.Controller;
        if (rightInputMode == newMode)
        {
            return;
        }

        HandInputMode previousMode = rightInputMode;
        rightInputMode = newMode;

        // Only release on actual Hand Tracking <-> Controller transitions.
        // The very first binding (Inactive -> HandTracking while a controller is
        // already holding) must NOT release - that would silently drop a grab the
        // user is mid-flight on if hand tracking comes online afterwards.
        if (previousMode != HandInputMode.None && boundRightHand != null)
        {
            boundRightHand.Release();
        }

        RightHandInputModeChanged?.Invoke(boundRightHand, previousMode, newMode);
    }

    private void CacheHandPlayerControllerLink()
    {
        // Resolved once; while it is null, each later call retries the lookup.
        if (handPlayerControllerLink != null)
        {
            return;
        }

        if (vrikInitializer == null)
        {
            vrikInitializer = FindAnyObjectByType<AutohandVRIKInitializer>();
        }

        if (vrikInitializer == null)
        {
            return;
        }

        handPlayerControllerLink = vrikInitializer.handPlayerControllerLink;
    }

    private void UpdateHandPlayerControllerLinkState()
    {
        // Retrying the lookup here means a link that could not be found in Awake is still managed
        // later.
        CacheHandPlayerControllerLink();

        if (handPlayerControllerLink == null)
        {
            return;
        }

        // Disable locomotion controllers while hands are tracked, then
        // restore the stock behavior once both hands are untracked again.
        if (handPlayerControllerLink.moveController == null
            || handPlayerControllerLink.turnController == null)
        {
            // Leaving the link disabled is the safest no-op and avoids null child warnings.
            handPlayerControllerLink.enabled = false;
            return;
        }

        if (!IsVRActive())
        {
            // The locomotion link must stay disabled unless VR is active.
            handPlayerControllerLink.enabled = false;
            return;
        }

        // Example: left tracked and right untracked gives false, so locomotion stays off until
        // both hands are untracked.
        bool shouldEnableLink = !leftHandCurrentlyTracked && !rightHandCurrentlyTracked;

        // Skips writing enabled when it already has the wanted value.
        if (handPlayerControllerLink.enabled == shouldEnableLink)
        {
            return;
        }

        handPlayerControllerLink.enabled = shouldEnableLink;
    }

    /// <summary>
    /// Turns manual hand tracking on or off and reapplies that setting immediately.
    /// When disabled, both managed OpenXR hand stacks are turned all the way off.
    /// </summary>
    public void SetHandTrackingEnabled(bool enabled)
    {
        // The same value returns early, so calling this with true while already enabled does not
        // force a rebind.
        if (handTrackingEnabled == enabled)
        {
            return;
        }

        handTrackingEnabled = enabled;

        if (!enabled)
        {
            // Each unbind disables the full stack, clears the root's hand and link, and sets that
            // side's mode to Controller.
            UnbindLeftHand();
            UnbindRightHand();
            SetTrackingReady(false);
            UpdateHandPlayerControllerLinkState();
            return;
        }

        // Forced rebinds re-enable the full stacks, including the events components that Awake
        // turned off when it started with tracking disabled. Hands that are not ready yet get
        // bound later by Update.
        RefreshLeftHandBinding(true);
        RefreshRightHandBinding(true);
        ReevaluateTrackingReady();
    }

    /// <summary>
    /// Parameterless forms of SetHandTrackingEnabled.
    /// </summary>
    public void EnableHandTracking()
    {
        SetHandTrackingEnabled(true);
    }

    public void DisableHandTracking()
    {
        SetHandTrackingEnabled(false);
    }

    public void ToggleHandTracking()
    {
        SetHandTrackingEnabled(!handTrackingEnabled);
    }

    public static bool IsHandUsingHandTracking(Hand hand)
    {
        // Reads the static instance, so only the linker that claimed it in OnEnable answers. A
        // hand bound to neither side, or any hand while tracking is off, gives false.
        HandTrackingLinker instance = activeInstance;
        if (instance == null || hand == null || !instance.handTrackingEnabled)
        {
            return false;
        }

        if (hand == instance.boundLeftHand)
        {
            // All three must agree: HandTracking mode, the tracked flag, and a ready binding with
            // the root enabled.
            return instance.leftInputMode == HandInputMode.HandTracking
                   && instance.leftHandCurrentlyTracked
                   && IsTrackingBindingReady(instance.leftHandTracking, instance.boundLeftHand);
        }

        if (hand == instance.boundRightHand)
        {
            return instance.rightInputMode == HandInputMode.HandTracking
                   && instance.rightHandCurrentlyTracked
                   && IsTrackingBindingReady(instance.rightHandTracking, instance.boundRightHand);
        }

        return false;
    }

    /// <summary>
    /// Returns the Autohand hand currently used as VXR teleport controller/pointer, or null.
    /// </summary>
    public Hand GetTeleportHand()
    {
        // Null until VXR settings are ready. The result comes straight from
        // LocalPlayerManager.TeleportHand, whether or not that hand is bound here.
        if (!VXRSettingsManager.IsReady)
        {
            return null;
        }

        LocalPlayerManager manager = LocalPlayerManager.GetInstance;
        if (manager == null)
        {
            return null;
        }

        VXRLHand teleportHand = manager.TeleportHand;
        if (teleportHand == null)
        {
            return null;
        }

        return teleportHand.Hand;
    }

    /// <summary>
    /// Returns the opposite Autohand hand from the VXR teleport hand.
    /// Prefers the currently bound tracked hand when available.
    /// </summary>
    public Hand GetNonTeleportHand()
    {
        if (!VXRSettingsManager.IsReady)
        {
            return null;
        }

        // Only bound hands are returned, and the left one is checked first. Example: with the
        // teleport hand unknown and both sides bound, this gives the left hand. With the teleport
        // hand on the left and the right side unbound, it gives null.
        Hand teleportHand = GetTeleportHand();

        if (boundLeftHand != null && boundLeftHand != teleportHand)
        {
            return boundLeftHand;
        }

        if (boundRightHand != null && boundRightHand != teleportHand)
        {
            return boundRightHand;
        }

        return null;
    }

    public Hand GetHandForRole(HandTrackingRole role)
    {
        // Every role other than TeleportHand maps to the non-teleport hand.
        if (role != HandTrackingRole.TeleportHand)
        {
            return GetNonTeleportHand();
        }

        return GetTeleportHand();
    }

    /// <summary>
    /// Looks up the hand for the role, finds the root that currently holds it and applies
    /// IsTrackingBindingReady. An untracked side with a disabled root therefore reads as not
    /// tracked.
    /// </summary>
    public bool IsRoleTracked(HandTrackingRole role)
    {
        if (!handTrackingEnabled)
        {
            return false;
        }

        Hand targetHand = GetHandForRole(role);
        if (targetHand == null)
        {
            return false;
        }

        OpenXRAutoHandTracking tracking = GetTrackingForRole(role);
        if (tracking == null)
        {
            return false;
        }

        return IsTrackingBindingReady(tracking, targetHand);
    }

    public bool IsTeleportHandTracked()
    {
        return IsRoleTracked(HandTrackingRole.TeleportHand);
    }

    public bool IsNonTeleportHandTracked()
    {
        return IsRoleTracked(HandTrackingRole.NonTeleportHand);
    }

    /// <summary>
    /// Matches by which root currently holds the hand, so a teleport hand bound on neither side
    /// yields null.
    /// </summary>
    public OpenXRAutoHandTracking GetTrackingForRole(HandTrackingRole role)
    {
        Hand targetHand = GetHandForRole(role);
        if (targetHand == null)
        {
            return null;
        }

        if (leftHandTracking != null && leftHandTracking.hand == targetHand)
        {
            return leftHandTracking;
        }

        if (rightHandTracking != null && rightHandTracking.hand == targetHand)
        {
            return rightHandTracking;
        }

        return null;
    }
}
