/*
 * Seats the local player in a forklift cabin, keeps them attached to it while it moves, and drives
 * an ignition key between an on and an off pose. TeleportPlayerToSeatAfterDelay sets the player's
 * move speed to zero, fades the screen, waits, asks the sit trigger to seat the player, then fades
 * back and restores speed. The trigger's enter and exit events snapshot the player rig's parent,
 * Rigidbody flags and component enabled state, parent the rig to the cabin, and restore all of it
 * on exit. While seated, FixedUpdate and LateUpdate decide from the forklift's velocity whether to
 * lock the player. While locked, they snap the rig back to a cabin-relative pose taken when the
 * lock began. The ignition key is handled separately: grabs toggle it, events fire, and LateUpdate
 * re-mounts it each frame while no hand holds it.
 */
using System.Collections;
using System.Collections.Generic;
using Autohand;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Unity runs this component's FixedUpdate and LateUpdate after components with a lower execution
/// order, including default-ordered ones at 0. The cabin anchor it writes is therefore applied
/// after those components have moved the rig in the same step.
/// </summary>
[DefaultExecutionOrder(10000)]
public class ForkliftExtraFunctions : MonoBehaviour
{
    [Header("Teleport to Seat")]
    [SerializeField] private float fadePanelTime;
    /// <summary>
    /// Seconds waited after the fade to black starts, before the sit trigger is asked to seat the
    /// player.
    /// </summary>
    [SerializeField] private float sitDelayTime;
    /// <summary>
    /// Its onEnterSeat and onExitSeat events drive all seated state here; listeners are added only
    /// once, guarded by subscribedToSitTrigger.
    /// </summary>
    [SerializeField] private VXRLSitTrigger sitTrigger;
    /// <summary>
    /// Its transform is both the parent of the seated rig and the reference frame for the locked
    /// anchor pose. It is skipped when the forklift body is searched for among its parents.
    /// </summary>
    [SerializeField] private Rigidbody cabinControlsRB;

    [Header("Movement")]
    [SerializeField] private bool disableMovementDuringTeleport = true;

    [Header("Seat Notice")]
    [SerializeField] private GameObject seatTeleportNotice;

    [Header("Seated Player Glue")]
    [SerializeField] private bool parentPlayerToCabinControlsWhileSeated = true;

    [Tooltip("Keeps AutoHandPlayer enabled, lets it update internally, then forces the seated rig back to the cabin after AutoHand runs.")]
    [SerializeField] private bool usePostAutoHandCabinAnchorWhileMovementLocked = true;

    [Tooltip("When using the post-AutoHand cabin anchor, do not disable the AutoHandPlayer component. This prevents stale AutoHand tracking state.")]
    [SerializeField] private bool forceAutoHandComponentEnabledWhileUsingCabinAnchor = true;

    [Tooltip("Keeps the same world position/rotation when parenting. This avoids snapping the rig.")]
    [SerializeField] private bool keepWorldPoseWhenParentingToCabin = true;

    [Tooltip("Use the main forklift Rigidbody here, not the CabinControls kinematic Rigidbody.")]
    [SerializeField] private Rigidbody forkliftMotionRB;

    [Tooltip("If true, the player is only movement-locked while the forklift is moving/recently moved. If false, movement is locked the whole time seated.")]
    [SerializeField] private bool lockOnlyWhenForkliftMoving = true;

    [Tooltip("Forklift linear speed needed to lock seated player movement.")]
    [SerializeField, Min(0f)] private float movingLinearSpeedThreshold = 0.04f;

    [Tooltip("Forklift angular speed needed to lock seated player movement.")]
    [SerializeField, Min(0f)] private float movingAngularSpeedThreshold = 0.04f;

    [Tooltip("Keeps the player locked briefly after the forklift stops, preventing rapid lock/unlock jitter.")]
    [SerializeField, Min(0f)] private float unlockAfterStillSeconds = 0.25f;

    /// <summary>
    /// Current lock state. SetSeatedPlayerMovementLocked compares against it, so the enter and
    /// leave work runs once per transition.
    /// </summary>
    [SerializeField] private bool seatedPlayerMovementLocked = false;
    /// <summary>
    /// This setting takes effect only when the cabin anchor is off or
    /// forceAutoHandComponentEnabledWhileUsingCabinAnchor is off; otherwise the forcing option
    /// wins.
    /// </summary>
    [SerializeField] private bool disableAHPlayerComponentWhileMovementLocked = true;
    [SerializeField] private bool makeAHPlayerRigidbodyKinematicWhileMovementLocked = true;
    [SerializeField] private bool zeroAHPlayerRigidbodyVelocityWhileMovementLocked = true;

    [Tooltip("Runs the seated glue in both FixedUpdate and LateUpdate. Usually useful for moving vehicles.")]
    [SerializeField] private bool applySeatGlueInLateUpdate = true;

    [Header("Ignition Key Toggle")]
    [SerializeField] private Transform ignitionKey;
    /// <summary>
    /// When this is true and the target is set, the "on" rotation is the target's world rotation.
    /// Otherwise the Euler angles below are used as a world rotation. Both are converted into the
    /// key parent's local space.
    /// </summary>
    [SerializeField] private bool useIgnitionKeyOnRotationTarget = true;
    [SerializeField] private Transform ignitionKeyOnRotationTarget;
    [SerializeField] private Vector3 ignitionKeyOnWorldEulerRotation;

    /// <summary>
    /// When true, the toggle waits for the next physics step, and grabs that arrive while one is
    /// pending are ignored.
    /// </summary>
    [SerializeField] private bool delayIgnitionKeyToggleUntilFixedUpdate = true;

    [Header("Ignition Key Mounting")]
    [SerializeField] private bool keepIgnitionKeyMountedWhenNotHeld = true;
    [SerializeField] private bool makeIgnitionKeyKinematicWhenNotHeld = true;
    [SerializeField] private bool disableIgnitionKeyGravityWhenNotHeld = true;

    [Header("Ignition Key Events")]
    [SerializeField] private UnityEvent onKeyTurnedOn;
    [SerializeField] private UnityEvent onKeyTurnedOff;

    /// <summary>
    /// Both fields are filled lazily by FindIgnitionKeyReferences, which is called before every key
    /// operation.
    /// </summary>
    private Grabbable keyGrabbable;
    private Rigidbody ignitionKeyRigidbody;

    /// <summary>
    /// cachedMoveSpeed holds the player's max move speed from before the teleport set it to zero.
    /// moveSpeedCached means a restore is still owed.
    /// </summary>
    private float cachedMoveSpeed;
    private bool moveSpeedCached;

    private Coroutine sitRoutine;
    /// <summary>
    /// Exit events are ignored until the player has entered the seat at least once.
    /// </summary>
    private bool hasSatInSeatOnce;
    private bool isCurrentlySitting;
    private bool subscribedToSitTrigger;

    private AutoHandPlayer cachedAHPlayer;
    private Transform cachedTrackingContainer;

    private Transform seatedPlayerRoot;
    /// <summary>
    /// originalPlayerParent is the seated root's parent at the first entry. It is cleared on exit,
    /// so each seating records it again.
    /// </summary>
    private Transform originalPlayerParent;
    private bool originalPlayerParentCached;

    /// <summary>
    /// This snapshot of the player Rigidbody's flags is taken once per seating. It is restored when
    /// the lock ends and again on exit.
    /// </summary>
    private Rigidbody cachedAHPlayerRigidbody;
    private bool ahPlayerRigidbodyStateCached;
    private bool originalAHPlayerRigidbodyIsKinematic;
    private bool originalAHPlayerRigidbodyUseGravity;
    private bool originalAHPlayerRigidbodyDetectCollisions;

    private Behaviour cachedAHPlayerBehaviour;
    private bool ahPlayerBehaviourStateCached;
    private bool originalAHPlayerBehaviourEnabled;

    /// <summary>
    /// Starting at -999 keeps Time.time minus this value above any unlock window, so the player is
    /// not locked until the forklift is first seen moving. Exit resets it to -999.
    /// </summary>
    private float lastForkliftMovingTime = -999f;

    private bool ignitionKeyIsOn;
    /// <summary>
    /// The key's local position is used for both states. The cached local rotation is the "off"
    /// rotation.
    /// </summary>
    private bool originalIgnitionKeyPoseCached;
    private Vector3 originalIgnitionKeyLocalPosition;
    private Quaternion originalIgnitionKeyLocalRotation;

    /// <summary>
    /// These poses are relative to the cabin and are captured when a lock begins.
    /// cabinAnchorPoseCached blocks recapture until an unlock or exit clears it, so each lock holds
    /// the pose the player had when it started.
    /// </summary>
    private Vector3 lockedRootLocalPosition;
    private Quaternion lockedRootLocalRotation;
    private Vector3 lockedAHPlayerLocalPositionToCabin;
    private Quaternion lockedAHPlayerLocalRotationToCabin;
    private Vector3 lockedTrackingContainerLocalPositionToCabin;
    private Quaternion lockedTrackingContainerLocalRotationToCabin;
    private bool cabinAnchorPoseCached;

    private Coroutine ignitionKeyToggleRoutine;

    /// <summary>
    /// Resolves references early. OnEnable repeats the same guarded calls, which do nothing once
    /// their targets are found.
    /// </summary>
    private void Awake()
    {
        ResolveForkliftMotionRigidbody();
        FindIgnitionKeyReferences();
        CacheOriginalIgnitionKeyPose();
    }

    private void OnEnable()
    {
        // Subscribing here and again before each teleport covers a sitTrigger that was not
        // reachable earlier; the guard stops duplicate listeners.
        SubscribeToSitTrigger();
        SetSeatTeleportNotice(false);
        ResolveForkliftMotionRigidbody();

        FindIgnitionKeyReferences();
        CacheOriginalIgnitionKeyPose();

        // Places the key in the pose matching ignitionKeyIsOn, which is off before any toggle.
        MountIgnitionKeyToCurrentState();
    }

    private void FixedUpdate()
    {
        if (isCurrentlySitting)
        {
            // The glue may already apply the anchor through SetSeatedPlayerMovementLocked. This
            // second call re-applies it, and it does nothing while unlocked.
            ApplySeatedPlayerGlue();
            ApplyPostAutoHandCabinAnchorIfNeeded();
        }
    }

    private void LateUpdate()
    {
        // Re-mounting every frame holds the unheld key still even if physics or other code moved
        // it during the frame.
        if (keepIgnitionKeyMountedWhenNotHeld && !IsIgnitionKeyHeld())
            MountIgnitionKeyToCurrentState();

        if (applySeatGlueInLateUpdate)
        {
            if (isCurrentlySitting)
            {
                ApplySeatedPlayerGlue();
                ApplyPostAutoHandCabinAnchorIfNeeded();
            }
        }
    }

    /// <summary>
    /// Public entry point. Starting again stops a pending sit routine and begins a new fade and
    /// wait from scratch.
    /// </summary>
    public void TeleportPlayerToSeatAfterDelay()
    {
        SubscribeToSitTrigger();

        if (sitRoutine != null)
            StopCoroutine(sitRoutine);

        // Move speed is set to zero before the fade starts, so the player cannot walk off while
        // the screen goes black.
        CacheAndDisableMovement();

        VXRLPlayerColorFilter.FadePanelChange(Color.black, fadePanelTime, true);
        sitRoutine = StartCoroutine(SitAfterDelay());
    }

    /// <summary>
    /// Timeline example: with sitDelayTime 1 and TeleportFadeTime 0.5, seating happens about 1
    /// second later, at the end of a frame. The fade back and speed restore follow 1 more second
    /// after that when disableMovementDuringTeleport is set.
    /// </summary>
    private IEnumerator SitAfterDelay()
    {
        yield return new WaitForSeconds(sitDelayTime);
        yield return new WaitForEndOfFrame();

        if (sitTrigger != null)
        {
            // With no sitTrigger, the fade and wait still run, but nothing seats the player and no
            // enter event arrives.
            sitTrigger.Initialize();
            sitTrigger.StartSitting();
        }

        if (disableMovementDuringTeleport)
        {
            // Waits twice the teleporter's fade time before fading back. This wait is skipped when
            // there is no LocalPlayerManager instance.
            if (LocalPlayerManager.GetInstance != null)
                yield return new WaitForSeconds(LocalPlayerManager.GetInstance.Teleporter.TeleportFadeTime * 2f);
        }

        VXRLPlayerColorFilter.FadePanelChange(Color.clear, fadePanelTime, true);
        // Restores move speed only if CacheAndDisableMovement stored one.
        RestoreMovement();
        sitRoutine = null;
    }

    /// <summary>
    /// When the toggle is delayed, two grabs before the next physics step produce one toggle, not
    /// two that cancel out.
    /// </summary>
    public void ToggleIgnitionKeyOnGrab()
    {
        if (delayIgnitionKeyToggleUntilFixedUpdate)
        {
            if (ignitionKeyToggleRoutine != null)
                return;

            ignitionKeyToggleRoutine = StartCoroutine(ToggleIgnitionKeyRoutine());
            return;
        }

        ToggleIgnitionKeyNow();
    }

    private IEnumerator ToggleIgnitionKeyRoutine()
    {
        yield return new WaitForFixedUpdate();
        ToggleIgnitionKeyNow();
        ignitionKeyToggleRoutine = null;
    }

    private void ToggleIgnitionKeyNow()
    {
        // Events always fire here. Only the first holding hand gets haptics, with a first argument
        // of 2 when the key turns on and 0.5 when it turns off.
        bool nextState = !ignitionKeyIsOn;
        ForceIgnitionKeyState(nextState, true);

        List<Hand> heldByHands = keyGrabbable != null ? keyGrabbable.GetHeldBy() : null;
        if (heldByHands != null && heldByHands.Count > 0 && heldByHands[0] != null)
            heldByHands[0].PlayHapticVibration(nextState ? 2f : 0.5f, 1f);
    }

    public void ForceIgnitionKeyOn()
    {
        ForceIgnitionKeyState(true, true);
    }

    public void ForceIgnitionKeyOff()
    {
        ForceIgnitionKeyState(false, true);
    }

    public void ForceIgnitionKeyState(bool turnOn)
    {
        ForceIgnitionKeyState(turnOn, true);
    }

    /// <summary>
    /// With invokeEvent false, only the state and pose change. With true, events fire even when the
    /// state is already the same, so ForceIgnitionKeyOn called twice fires onKeyTurnedOn twice.
    /// </summary>
    public void ForceIgnitionKeyState(bool turnOn, bool invokeEvent)
    {
        FindIgnitionKeyReferences();
        CacheOriginalIgnitionKeyPose();

        // Without a key transform, ignitionKeyIsOn is left unchanged and no event fires.
        if (ignitionKey == null)
            return;

        ignitionKeyIsOn = turnOn;
        MountIgnitionKeyToCurrentState();

        if (!invokeEvent)
            return;

        if (ignitionKeyIsOn)
            onKeyTurnedOn?.Invoke();
        else
            onKeyTurnedOff?.Invoke();
    }

    /// <summary>
    /// Position always returns to the cached local position. Rotation is the cached one when off,
    /// or the converted "on" rotation when on.
    /// </summary>
    public void MountIgnitionKeyToCurrentState()
    {
        FindIgnitionKeyReferences();
        CacheOriginalIgnitionKeyPose();

        if (ignitionKey == null)
            return;

        Quaternion targetLocalRotation = ignitionKeyIsOn
            ? GetIgnitionKeyOnLocalRotation()
            : originalIgnitionKeyLocalRotation;

        if (ignitionKeyRigidbody != null)
        {
            // Velocities are set to zero so the physics step does not carry the key away from the
            // mounted pose.
            ignitionKeyRigidbody.linearVelocity = Vector3.zero;
            ignitionKeyRigidbody.angularVelocity = Vector3.zero;

            // The Rigidbody is made kinematic and gravity is turned off only while the key is
            // unheld. This method never sets these flags back.
            if (makeIgnitionKeyKinematicWhenNotHeld && !IsIgnitionKeyHeld())
                ignitionKeyRigidbody.isKinematic = true;

            if (disableIgnitionKeyGravityWhenNotHeld && !IsIgnitionKeyHeld())
                ignitionKeyRigidbody.useGravity = false;
        }

        ignitionKey.localPosition = originalIgnitionKeyLocalPosition;
        ignitionKey.localRotation = targetLocalRotation;

        if (ignitionKeyRigidbody != null)
        {
            // The Rigidbody pose is copied from the transform, so the next physics step starts
            // from the mounted pose.
            ignitionKeyRigidbody.position = ignitionKey.position;
            ignitionKeyRigidbody.rotation = ignitionKey.rotation;
        }
    }

    /// <summary>
    /// Captured once for the component's lifetime, from the key transform or else the key
    /// Rigidbody's transform. Before capture, the pose fields keep their default values.
    /// </summary>
    private void CacheOriginalIgnitionKeyPose()
    {
        if (originalIgnitionKeyPoseCached)
            return;

        Transform poseTransform = ignitionKey;

        if (poseTransform == null && ignitionKeyRigidbody != null)
            poseTransform = ignitionKeyRigidbody.transform;

        if (poseTransform == null)
            return;

        originalIgnitionKeyLocalPosition = poseTransform.localPosition;
        originalIgnitionKeyLocalRotation = poseTransform.localRotation;
        originalIgnitionKeyPoseCached = true;
    }

    /// <summary>
    /// Prefers the live target transform, so moving the target in the scene changes the "on" pose.
    /// </summary>
    private Quaternion GetIgnitionKeyOnLocalRotation()
    {
        if (useIgnitionKeyOnRotationTarget && ignitionKeyOnRotationTarget != null)
            return WorldRotationToIgnitionKeyLocalRotation(ignitionKeyOnRotationTarget.rotation);

        return WorldRotationToIgnitionKeyLocalRotation(Quaternion.Euler(ignitionKeyOnWorldEulerRotation));
    }

    /// <summary>
    /// Computes local = inverse(parent) * world. For example, a parent yawed 90° and a world target
    /// at identity give a local yaw of -90°. With no parent, local equals world.
    /// </summary>
    private Quaternion WorldRotationToIgnitionKeyLocalRotation(Quaternion worldRotation)
    {
        if (ignitionKey == null || ignitionKey.parent == null)
            return worldRotation;

        return Quaternion.Inverse(ignitionKey.parent.rotation) * worldRotation;
    }

    private bool IsIgnitionKeyHeld()
    {
        if (keyGrabbable == null)
            return false;

        List<Hand> heldByHands = keyGrabbable.GetHeldBy();
        return heldByHands != null && heldByHands.Count > 0;
    }

    /// <summary>
    /// Lookup order: the key's own Rigidbody, then the Grabbable's, then the nearest one up the
    /// hierarchy. Fields already set are never replaced.
    /// </summary>
    private void FindIgnitionKeyReferences()
    {
        if (ignitionKey == null && ignitionKeyRigidbody != null)
            ignitionKey = ignitionKeyRigidbody.transform;

        if (ignitionKey == null)
            return;

        if (keyGrabbable == null)
            keyGrabbable = ignitionKey.GetComponent<Grabbable>();

        if (ignitionKeyRigidbody == null)
            ignitionKeyRigidbody = ignitionKey.GetComponent<Rigidbody>();

        if (ignitionKeyRigidbody == null && keyGrabbable != null)
            ignitionKeyRigidbody = keyGrabbable.GetComponent<Rigidbody>();

        if (ignitionKeyRigidbody == null)
            ignitionKeyRigidbody = ignitionKey.GetComponentInParent<Rigidbody>();
    }

    /// <summary>
    /// sitTrigger is only read here; the flag keeps AddListener from running twice for the same
    /// handler.
    /// </summary>
    private void SubscribeToSitTrigger()
    {
        if (subscribedToSitTrigger || sitTrigger == null)
            return;

        sitTrigger.onEnterSeat.AddListener(HandleEnteredSeat);
        sitTrigger.onExitSeat.AddListener(HandleExitedSeat);
        subscribedToSitTrigger = true;
    }

    private void UnsubscribeFromSitTrigger()
    {
        if (!subscribedToSitTrigger || sitTrigger == null)
            return;

        sitTrigger.onEnterSeat.RemoveListener(HandleEnteredSeat);
        sitTrigger.onExitSeat.RemoveListener(HandleExitedSeat);
        subscribedToSitTrigger = false;
    }

    /// <summary>
    /// References must be cached before ApplyEnteredSeatPlayerState, which reparents
    /// seatedPlayerRoot and reads cachedAHPlayerBehaviour.
    /// </summary>
    private void HandleEnteredSeat()
    {
        hasSatInSeatOnce = true;
        isCurrentlySitting = true;

        ResolveForkliftMotionRigidbody();
        CacheSeatedPlayerReferencesAndOriginalState();
        ApplyEnteredSeatPlayerState();
        ApplySeatedPlayerGlue();
        SetSeatTeleportNotice(false);
    }

    /// <summary>
    /// Sets isCurrentlySitting to false before restoring, so Update-time glue stops working on
    /// references that are about to be cleared.
    /// </summary>
    private void HandleExitedSeat()
    {
        if (!hasSatInSeatOnce)
            return;

        isCurrentlySitting = false;
        RestoreExitedSeatPlayerState();
        SetSeatTeleportNotice(true);
    }

    /// <summary>
    /// Resolution order: the assigned field, then a Rigidbody on this object, then the nearest
    /// Rigidbody above cabinControlsRB.
    /// </summary>
    private void ResolveForkliftMotionRigidbody()
    {
        if (forkliftMotionRB != null)
            return;

        forkliftMotionRB = GetComponent<Rigidbody>();

        if (forkliftMotionRB != null)
            return;

        if (cabinControlsRB == null)
            return;

        // GetComponentsInParent includes the object's own Rigidbody, which is why cabinControlsRB
        // is skipped. Passing true also searches inactive parents.
        Rigidbody[] parentRigidbodies = cabinControlsRB.GetComponentsInParent<Rigidbody>(true);

        for (int i = 0; i < parentRigidbodies.Length; i++)
        {
            Rigidbody candidate = parentRigidbodies[i];

            if (candidate == null)
                continue;

            if (candidate == cabinControlsRB)
                continue;

            forkliftMotionRB = candidate;
            break;
        }
    }

    /// <summary>
    /// Snapshots are taken only when not already cached, so a second enter without an exit keeps
    /// the first original values.
    /// </summary>
    private void CacheSeatedPlayerReferencesAndOriginalState()
    {
        AutoHandPlayer player = LocalPlayerManager.GetInstance != null
            ? LocalPlayerManager.GetInstance.aHPlayer
            : null;

        if (player == null)
            return;

        cachedAHPlayer = player;
        cachedTrackingContainer = player.trackingContainer;

        // The rig root is the AutoHandPlayer's parent if it has one, or else the player itself;
        // this is the transform that gets reparented.
        seatedPlayerRoot = GetPlayerRootToParent(player.transform);

        if (seatedPlayerRoot != null && !originalPlayerParentCached)
        {
            originalPlayerParent = seatedPlayerRoot.parent;
            originalPlayerParentCached = true;
        }

        cachedAHPlayerRigidbody = player.GetComponent<Rigidbody>();

        if (cachedAHPlayerRigidbody != null && !ahPlayerRigidbodyStateCached)
        {
            originalAHPlayerRigidbodyIsKinematic = cachedAHPlayerRigidbody.isKinematic;
            originalAHPlayerRigidbodyUseGravity = cachedAHPlayerRigidbody.useGravity;
            originalAHPlayerRigidbodyDetectCollisions = cachedAHPlayerRigidbody.detectCollisions;
            ahPlayerRigidbodyStateCached = true;
        }

        // AutoHandPlayer is stored as a Behaviour, because only its enabled flag is saved and set
        // here.
        cachedAHPlayerBehaviour = player;

        if (cachedAHPlayerBehaviour != null && !ahPlayerBehaviourStateCached)
        {
            originalAHPlayerBehaviourEnabled = cachedAHPlayerBehaviour.enabled;
            ahPlayerBehaviourStateCached = true;
        }
    }

    private Transform GetPlayerRootToParent(Transform ahPlayerTransform)
    {
        if (ahPlayerTransform == null)
            return null;

        if (ahPlayerTransform.parent != null)
            return ahPlayerTransform.parent;

        return ahPlayerTransform;
    }

    private void ApplyEnteredSeatPlayerState()
    {
        if (parentPlayerToCabinControlsWhileSeated &&
            seatedPlayerRoot != null &&
            cabinControlsRB != null)
        {
            // With keepWorldPoseWhenParentingToCabin true, SetParent keeps the rig's world pose,
            // so it does not snap to the cabin origin.
            seatedPlayerRoot.SetParent(cabinControlsRB.transform, keepWorldPoseWhenParentingToCabin);
        }

        ApplySeatedPlayerGlue();
    }

    /// <summary>
    /// Re-parents the root if anything moved it out of the cabin, then re-evaluates the lock each
    /// call.
    /// </summary>
    private void ApplySeatedPlayerGlue()
    {
        if (!isCurrentlySitting)
            return;

        if (parentPlayerToCabinControlsWhileSeated &&
            seatedPlayerRoot != null &&
            cabinControlsRB != null &&
            seatedPlayerRoot.parent != cabinControlsRB.transform)
        {
            seatedPlayerRoot.SetParent(cabinControlsRB.transform, keepWorldPoseWhenParentingToCabin);
        }

        bool shouldLock = ShouldLockSeatedPlayerMovement();
        SetSeatedPlayerMovementLocked(shouldLock);
    }

    /// <summary>
    /// Always locks when lockOnlyWhenForkliftMoving is false, and never locks when no forklift body
    /// is found. Example: if movement stops at t=10 with a 0.25 window, the player stays locked at
    /// t=10.2 and unlocks at t=10.3.
    /// </summary>
    private bool ShouldLockSeatedPlayerMovement()
    {
        if (!lockOnlyWhenForkliftMoving)
            return true;

        if (forkliftMotionRB == null)
            ResolveForkliftMotionRigidbody();

        if (forkliftMotionRB == null)
            return false;

        bool moving = forkliftMotionRB.linearVelocity.sqrMagnitude >
                      movingLinearSpeedThreshold * movingLinearSpeedThreshold;

        bool turning = forkliftMotionRB.angularVelocity.sqrMagnitude >
                       movingAngularSpeedThreshold * movingAngularSpeedThreshold;

        if (moving || turning)
            lastForkliftMovingTime = Time.time;

        return Time.time - lastForkliftMovingTime <= unlockAfterStillSeconds;
    }

    /// <summary>
    /// If the state is unchanged and locked, each call sets velocity to zero again and re-anchors.
    /// If it is unchanged and unlocked, nothing happens.
    /// </summary>
    private void SetSeatedPlayerMovementLocked(bool locked)
    {
        if (seatedPlayerMovementLocked == locked)
        {
            if (locked)
            {
                if (zeroAHPlayerRigidbodyVelocityWhileMovementLocked)
                    ZeroAHPlayerRigidbodyVelocity();

                CaptureCabinAnchorPoseIfNeeded();
                ApplyPostAutoHandCabinAnchorIfNeeded();
            }

            return;
        }

        seatedPlayerMovementLocked = locked;

        if (locked)
        {
            // Capture must come before the anchor is applied, because applying does nothing until
            // a pose is cached.
            CaptureCabinAnchorPoseIfNeeded();

            // With all defaults true, this branch is skipped and the else branch keeps
            // AutoHandPlayer enabled. It is disabled only when the anchor or the forcing option is
            // off.
            if (disableAHPlayerComponentWhileMovementLocked &&
                (!usePostAutoHandCabinAnchorWhileMovementLocked ||
                 !forceAutoHandComponentEnabledWhileUsingCabinAnchor))
            {
                if (cachedAHPlayerBehaviour != null)
                    cachedAHPlayerBehaviour.enabled = false;
            }
            else if (cachedAHPlayerBehaviour != null && forceAutoHandComponentEnabledWhileUsingCabinAnchor)
            {
                cachedAHPlayerBehaviour.enabled = true;
            }

            // Only isKinematic changes on lock. useGravity and detectCollisions are restored from
            // the snapshot anyway when the lock ends.
            if (cachedAHPlayerRigidbody != null)
            {
                ZeroAHPlayerRigidbodyVelocity();

                if (makeAHPlayerRigidbodyKinematicWhileMovementLocked)
                    cachedAHPlayerRigidbody.isKinematic = true;
            }

            ApplyPostAutoHandCabinAnchorIfNeeded();
        }
        else
        {
            ApplyPostAutoHandCabinAnchorIfNeeded();
            // Clearing the capture flag makes the next lock record wherever the player moved while
            // unlocked.
            cabinAnchorPoseCached = false;
            RestoreAHPlayerMovementStateWhileSeated();
        }
    }

    /// <summary>
    /// Capture is skipped without a cabin or player. It runs again on later locked frames until it
    /// succeeds.
    /// </summary>
    private void CaptureCabinAnchorPoseIfNeeded()
    {
        if (cabinAnchorPoseCached)
            return;

        if (!usePostAutoHandCabinAnchorWhileMovementLocked)
            return;

        if (cabinControlsRB == null)
            return;

        if (cachedAHPlayer == null)
            return;

        Transform cabinTransform = cabinControlsRB.transform;

        // Parents the root before reading its local pose, so the stored root pose is relative to
        // the cabin.
        if (parentPlayerToCabinControlsWhileSeated &&
            seatedPlayerRoot != null &&
            seatedPlayerRoot.parent != cabinTransform)
        {
            seatedPlayerRoot.SetParent(cabinTransform, keepWorldPoseWhenParentingToCabin);
        }

        if (seatedPlayerRoot != null)
        {
            lockedRootLocalPosition = seatedPlayerRoot.localPosition;
            lockedRootLocalRotation = seatedPlayerRoot.localRotation;
        }

        // Stored in cabin space. For example, player world (11,1,0) with cabin at (10,0,0) and no
        // rotation or scale gives (1,1,0).
        lockedAHPlayerLocalPositionToCabin =
            cabinTransform.InverseTransformPoint(cachedAHPlayer.transform.position);

        lockedAHPlayerLocalRotationToCabin =
            Quaternion.Inverse(cabinTransform.rotation) * cachedAHPlayer.transform.rotation;

        if (cachedTrackingContainer != null)
        {
            lockedTrackingContainerLocalPositionToCabin =
                cabinTransform.InverseTransformPoint(cachedTrackingContainer.position);

            lockedTrackingContainerLocalRotationToCabin =
                Quaternion.Inverse(cabinTransform.rotation) * cachedTrackingContainer.rotation;
        }

        cabinAnchorPoseCached = true;
    }

    /// <summary>
    /// Rebuilds world poses from the current cabin transform, so the rig follows any cabin movement
    /// since capture. For example, local (1,1,0) with the cabin now at (20,0,0) places the player
    /// at (21,1,0).
    /// </summary>
    private void ApplyPostAutoHandCabinAnchorIfNeeded()
    {
        if (!usePostAutoHandCabinAnchorWhileMovementLocked)
            return;

        if (!seatedPlayerMovementLocked)
            return;

        if (!cabinAnchorPoseCached)
            return;

        if (cabinControlsRB == null)
            return;

        if (cachedAHPlayer == null)
            return;

        Transform cabinTransform = cabinControlsRB.transform;

        if (parentPlayerToCabinControlsWhileSeated && seatedPlayerRoot != null)
        {
            if (seatedPlayerRoot.parent != cabinTransform)
                seatedPlayerRoot.SetParent(cabinTransform, keepWorldPoseWhenParentingToCabin);

            seatedPlayerRoot.localPosition = lockedRootLocalPosition;
            seatedPlayerRoot.localRotation = lockedRootLocalRotation;
        }

        Vector3 forcedAHPlayerPosition =
            cabinTransform.TransformPoint(lockedAHPlayerLocalPositionToCabin);

        Quaternion forcedAHPlayerRotation =
            cabinTransform.rotation * lockedAHPlayerLocalRotationToCabin;

        cachedAHPlayer.transform.SetPositionAndRotation(
            forcedAHPlayerPosition,
            forcedAHPlayerRotation);

        // The body pose is also written, so the physics simulation does not move the rig back
        // toward its old position.
        if (cachedAHPlayerRigidbody != null)
        {
            cachedAHPlayerRigidbody.position = forcedAHPlayerPosition;
            cachedAHPlayerRigidbody.rotation = forcedAHPlayerRotation;

            if (zeroAHPlayerRigidbodyVelocityWhileMovementLocked)
                ZeroAHPlayerRigidbodyVelocity();
        }

        if (cachedTrackingContainer != null)
        {
            Vector3 forcedTrackingContainerPosition =
                cabinTransform.TransformPoint(lockedTrackingContainerLocalPositionToCabin);

            Quaternion forcedTrackingContainerRotation =
                cabinTransform.rotation * lockedTrackingContainerLocalRotationToCabin;

            cachedTrackingContainer.SetPositionAndRotation(
                forcedTrackingContainerPosition,
                forcedTrackingContainerRotation);
        }

        // Pushes these transform writes into the physics scene now, rather than waiting for the
        // next automatic sync.
        Physics.SyncTransforms();
    }

    /// <summary>
    /// Restores the player's Rigidbody flags and AutoHandPlayer enabled state while still seated;
    /// parenting is left unchanged.
    /// </summary>
    private void RestoreAHPlayerMovementStateWhileSeated()
    {
        if (cachedAHPlayerRigidbody != null && ahPlayerRigidbodyStateCached)
        {
            ZeroAHPlayerRigidbodyVelocity();
            cachedAHPlayerRigidbody.isKinematic = originalAHPlayerRigidbodyIsKinematic;
            cachedAHPlayerRigidbody.useGravity = originalAHPlayerRigidbodyUseGravity;
            cachedAHPlayerRigidbody.detectCollisions = originalAHPlayerRigidbodyDetectCollisions;
        }

        if (cachedAHPlayerBehaviour != null && ahPlayerBehaviourStateCached)
            cachedAHPlayerBehaviour.enabled = originalAHPlayerBehaviourEnabled;
    }

    private void ZeroAHPlayerRigidbodyVelocity()
    {
        if (cachedAHPlayerRigidbody == null)
            return;

        cachedAHPlayerRigidbody.linearVelocity = Vector3.zero;
        cachedAHPlayerRigidbody.angularVelocity = Vector3.zero;
    }

    /// <summary>
    /// Undoes everything from seating: the root returns to its original parent with its world pose
    /// kept, the flags are restored, and all caches are cleared so the next entry snapshots fresh
    /// state.
    /// </summary>
    private void RestoreExitedSeatPlayerState()
    {
        seatedPlayerMovementLocked = false;
        lastForkliftMovingTime = -999f;

        if (parentPlayerToCabinControlsWhileSeated &&
            seatedPlayerRoot != null &&
            originalPlayerParentCached)
        {
            // This runs only when the player was parented to the cabin; a null original parent
            // moves the root to the scene root.
            seatedPlayerRoot.SetParent(originalPlayerParent, true);
        }

        if (cachedAHPlayerRigidbody != null && ahPlayerRigidbodyStateCached)
        {
            cachedAHPlayerRigidbody.linearVelocity = Vector3.zero;
            cachedAHPlayerRigidbody.angularVelocity = Vector3.zero;
            cachedAHPlayerRigidbody.isKinematic = originalAHPlayerRigidbodyIsKinematic;
            cachedAHPlayerRigidbody.useGravity = originalAHPlayerRigidbodyUseGravity;
            cachedAHPlayerRigidbody.detectCollisions = originalAHPlayerRigidbodyDetectCollisions;
        }

        if (cachedAHPlayerBehaviour != null && ahPlayerBehaviourStateCached)
            cachedAHPlayerBehaviour.enabled = originalAHPlayerBehaviourEnabled;

        seatedPlayerRoot = null;
        originalPlayerParent = null;
        originalPlayerParentCached = false;

        cachedAHPlayerRigidbody = null;
        ahPlayerRigidbodyStateCached = false;

        cachedAHPlayerBehaviour = null;
        ahPlayerBehaviourStateCached = false;

        cachedAHPlayer = null;
        cachedTrackingContainer = null;
        cabinAnchorPoseCached = false;

        seatedPlayerMovementLocked = false;
    }

    private void SetSeatTeleportNotice(bool enabled)
    {
        if (seatTeleportNotice != null)
            seatTeleportNotice.SetActive(enabled);
    }

    /// <summary>
    /// The first stored speed is kept until a restore runs. This way a second teleport during the
    /// wait does not store the zero speed set by the first.
    /// </summary>
    private void CacheAndDisableMovement()
    {
        if (!disableMovementDuringTeleport)
            return;

        AutoHandPlayer player = LocalPlayerManager.GetInstance?.aHPlayer;

        if (player == null)
            return;

        if (!moveSpeedCached)
            cachedMoveSpeed = player.maxMoveSpeed;
        moveSpeedCached = true;
        player.maxMoveSpeed = 0f;
    }

    private void RestoreMovement()
    {
        // A restore runs at most once per cache, because moveSpeedCached is cleared afterward.
        if (!disableMovementDuringTeleport || !moveSpeedCached)
            return;

        AutoHandPlayer player = LocalPlayerManager.GetInstance?.aHPlayer;

        if (player != null)
            player.maxMoveSpeed = cachedMoveSpeed;

        moveSpeedCached = false;
    }

    /// <summary>
    /// On disable, a teleport that is still running is cut short and the screen is faded back to
    /// clear. Seated state and move speed are restored, and the trigger listeners are removed, so
    /// no player state is left changed.
    /// </summary>
    private void OnDisable()
    {
        if (sitRoutine != null)
        {
            StopCoroutine(sitRoutine);
            sitRoutine = null;
            VXRLPlayerColorFilter.FadePanelChange(Color.clear, fadePanelTime, true);
        }

        if (ignitionKeyToggleRoutine != null)
        {
            StopCoroutine(ignitionKeyToggleRoutine);
            ignitionKeyToggleRoutine = null;
        }

        if (isCurrentlySitting)
        {
            isCurrentlySitting = false;
            RestoreExitedSeatPlayerState();
        }

        RestoreMovement();
        UnsubscribeFromSitTrigger();
    }
}
