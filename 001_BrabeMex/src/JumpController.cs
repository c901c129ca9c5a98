/*
 * Handles the local player's jumping and airborne movement. A jump input or the static ManualJump
 * applies an impulse to the AutoHand body, or calls AutoHandPlayer.Jump when AHJump is set. A
 * coroutine started at jump time turns off collision with the colliders under the feet for one
 * physics step. Each physics step, FixedUpdate steers the airborne body from the last thumbstick
 * value and can cap its horizontal speed. It also ends the jumping movement state on landing.
 * Player references are read from LocalPlayerManager and fetched again whenever one goes missing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Autohand;

public class JumpController : MonoBehaviour
{
    /// <summary>
    /// JumpPower is the impulse for input jumps, so with ForceMode.Impulse a body of mass 2 gains
    /// 2.5 upward speed from the default 5. The two mid-air powers scale the steering force: the
    /// first while vertical velocity is zero or rising, the second while falling.
    /// </summary>
    public float JumpPower = 5, MidairControlPower_Upward = 1, MidairControlPower_Downward = 1;

    [Header("Jump Action")]
    [SerializeField]
    private InputAction JumpAction;

    [Header("Mid-air Control Action")]
    [SerializeField]
    private InputAction ThumbstickAction;

    [Header("Overlapping collider fix")]
    [Tooltip("Layers to ignore collision with when jumping. Default (Everything) fixes velocity loss from any overlapping collider beneath feet - ground + non-ground (e.g. parkour box under floor).")]
    [SerializeField]
    private LayerMask jumpIgnoreLayers = ~0;

    /// <summary>
    /// Static, so every instance shares it. It gates only grounded jumps, and ManualJump ignores
    /// it.
    /// </summary>
    public static bool CanJump = true;
    /// <summary>
    /// When true, input jumps go to AutoHandPlayer.Jump and FixedUpdate skips mid-air steering.
    /// </summary>
    public bool AHJump;

    /// <summary>
    /// Latest thumbstick value, read each physics step by MidAirControl and reset to zero when the
    /// action is canceled.
    /// </summary>
    public Vector2 StickControl;

    /// <summary>
    /// Jumped is set by every successful jump and cleared on landing. RestrictHorizontal is true
    /// for input jumps and after landing, and false after ManualJump; it decides whether
    /// MidAirControl caps horizontal speed.
    /// </summary>
    private bool Jumped, RestrictHorizontal;
    /// <summary>
    /// Set in OnEnable, so the static ManualJump acts through the most recently enabled component.
    /// </summary>
    private static JumpController instance;

    // Colliders found beneath the feet at jump time have their collision with the body
    // ignored for one physics step, so they cannot take away the jump velocity.
    // They are restored afterwards and when this component is disabled.
    private readonly RaycastHit[] groundHitBuffer = new RaycastHit[16];
    private readonly List<Collider> ignoredLaunchColliders = new List<Collider>();
    private static readonly WaitForFixedUpdate CachedWaitForFixedUpdate = new WaitForFixedUpdate();
    /// <summary>
    /// Handle of the running collision-ignore coroutine, cleared when it ends. A new jump stops the
    /// old one before starting another.
    /// </summary>
    private Coroutine groundCollisionRoutine;

    // Cached player references, re-resolved via EnsureReferences() when any is missing.
    private LocalPlayerManager _playerManager;
    private AutoHandPlayer _ahPlayer;
    private Transform _head;
    private Rigidbody _body;
    private CapsuleCollider _bodyCollider;
    private Transform _playerTransform;
    /// <summary>
    /// Created once in Awake, so OnEnable and OnDisable add and remove the same delegate instances.
    /// </summary>
    private System.Action<InputAction.CallbackContext> _thumbstickPerformedHandler;
    private System.Action<InputAction.CallbackContext> _thumbstickCanceledHandler;

    void Awake()
    {
        CacheReferences();
        _thumbstickPerformedHandler = OnThumbstickPerformed;
        _thumbstickCanceledHandler = OnThumbstickCanceled;
    }

    private void CacheReferences()
    {
        // Each reference is read from the one before it, so a missing manager or player leaves
        // every later field null rather than stale.
        _playerManager = LocalPlayerManager.GetInstance;
        if (_playerManager)
        {
            _ahPlayer = _playerManager.aHPlayer;
            _head = _playerManager.GetLocalHead;
        }
        else
        {
            _ahPlayer = null;
            _head = null;
        }
        if (_ahPlayer)
        {
            _body = _ahPlayer.body;
            _bodyCollider = _ahPlayer.bodyCollider;
            _playerTransform = _ahPlayer.transform;
        }
        else
        {
            _body = null;
            _bodyCollider = null;
            _playerTransform = null;
        }
    }

    /// <summary>
    /// Re-caches only when a field is null or its object is destroyed (Unity's overloaded bool
    /// check). Returns true only when all six are present, and every caller returns early on false.
    /// </summary>
    private bool EnsureReferences()
    {
        if (!_playerManager || !_ahPlayer || !_body || !_bodyCollider || !_head || !_playerTransform)
            CacheReferences();
        return _playerManager && _ahPlayer && _body && _bodyCollider && _head && _playerTransform;
    }

    void OnEnable()
    {
        JumpAction?.Enable();
        ThumbstickAction?.Enable();
        JumpAction.performed += JumpAction_performed;
        ThumbstickAction.performed += _thumbstickPerformedHandler;
        ThumbstickAction.canceled += _thumbstickCanceledHandler;
        instance = this;
    }

    void OnDisable()
    {
        JumpAction.performed -= JumpAction_performed;
        ThumbstickAction.performed -= _thumbstickPerformedHandler;
        ThumbstickAction.canceled -= _thumbstickCanceledHandler;
        JumpAction?.Disable();
        ThumbstickAction?.Disable();
        // Stopping the coroutine skips its own restore step, so the loop below turns collision
        // back on for each collider still ignored and skips destroyed ones.
        if (groundCollisionRoutine != null)
        {
            StopCoroutine(groundCollisionRoutine);
            groundCollisionRoutine = null;
        }
        if (EnsureReferences())
        {
            CapsuleCollider capsule = _bodyCollider;
            for (int i = 0; i < ignoredLaunchColliders.Count; i++)
            {
                Collider coll = ignoredLaunchColliders[i];
                if (coll) Physics.IgnoreCollision(capsule, coll, false);
            }
        }
        ignoredLaunchColliders.Clear();
    }

    private void OnThumbstickPerformed(InputAction.CallbackContext ctx) {
        StickControl = ctx.ReadValue<Vector2>();
    }

    private void OnThumbstickCanceled(InputAction.CallbackContext ctx) {
        StickControl = Vector2.zero;
    }

    /// <summary>
    /// Toggles the ability to jump
    /// </summary>
    /// <param name="toggle"></param>
    public static void ToggleJump(bool toggle) => CanJump = toggle;
    /// <summary>
    /// Bypasses min distance from ground to allow more flexibility for map makers
    /// </summary>
    /// <param name="force"></param>
    /// <param name="direction"></param>
    public static void ManualJump(float force, Vector3 direction) {
        // Does nothing until a component has been enabled. Passing true as manualOverride skips
        // the grounded and CanJump checks, and clearing RestrictHorizontal leaves mid-air
        // horizontal speed uncapped.
        if (!instance) return;

        instance.RestrictHorizontal = false;
        instance.JumpLogic(force, direction, true);
    }

    private void JumpAction_performed(InputAction.CallbackContext obj) {
        RestrictHorizontal = true;
        JumpLogic(JumpPower, Vector3.up, false);
    }

    private void JumpLogic(float force, Vector3 direction, bool manualOverride)
    {
        if (!EnsureReferences()) {
            Debug.Log("NO AH PLAYER");
            return;
        }

        LocalPlayerManager playerManager = _playerManager;
        AutoHandPlayer ahPlayer = _ahPlayer;
        Rigidbody body = _body;

        // Jumps are refused while OtherKeyControls is false or while the player is frozen.
        if (playerManager && !playerManager.OtherKeyControls)
            return;
        if (playerManager.IsFrozen)
            return;

        // Reads as (grounded and CanJump) or manualOverride. An airborne input jump returns here,
        // while a manual jump passes even in mid-air.
        if (!(ahPlayer.IsGrounded() && CanJump || manualOverride))
            return;

        if (AHJump) {
            ahPlayer.Jump(JumpPower);
            Jumped = true;
        }
        else {
            // StartCoroutine runs the coroutine at once up to its first yield, so the colliders
            // beneath the feet are already ignored when the impulse below acts in the next physics
            // step.
            if (groundCollisionRoutine != null) StopCoroutine(groundCollisionRoutine);
            groundCollisionRoutine = StartCoroutine(TemporarilyIgnoreCollidersBeneathFeet());

            // Enters the Jumping alternate-movement state, which FixedUpdate ends on landing, and
            // calls DisableGrounding with 0.1f right after the impulse.
            playerManager.SetAltMovementState(LocalPlayerManager.AltMoveReason.Jumping, true);
            body.AddForce(direction * force, ForceMode.Impulse);
            ahPlayer.DisableGrounding(0.1f);
            Jumped = true;
        }
    }

    // Sphere-casts down from the body's feet at jump time and ignores collision between
    // the body collider and every collider hit (on jumpIgnoreLayers) for one physics step.
    private IEnumerator TemporarilyIgnoreCollidersBeneathFeet()
    {
        if (!EnsureReferences()) { groundCollisionRoutine = null; yield break; }

        ignoredLaunchColliders.Clear();
        AutoHandPlayer ahPlayer = _ahPlayer;
        CapsuleCollider capsule = _bodyCollider;
        Transform playerTransform = _playerTransform;

        // The capsule is scaled by the larger horizontal scale. Example with scale 1, capsule
        // center (0,1,0), height 2, radius 0.25, maxStepHeight 0.3, groundingPenetrationOffset
        // 0.05 and the player at the origin: the feet are at y 0, p1 sits at y 0.8 and p2 at y
        // -0.05. The sweep radius is 0.5 plus twice the contact offset, and the sweep runs 0.85 +
        // 1.0 = 1.85 downward from p1.
        float worldScale = Mathf.Max(playerTransform.lossyScale.x, playerTransform.lossyScale.z);
        float maxStepHeight = ahPlayer.maxStepHeight;
        float groundingPenetrationOffset = ahPlayer.groundingPenetrationOffset;
        Vector3 bodyCenter = worldScale * capsule.center + playerTransform.position;
        Vector3 p1 = bodyCenter + (worldScale * capsule.height * 0.5f) * Vector3.down + (maxStepHeight + worldScale * capsule.radius * 2f) * Vector3.up;
        Vector3 p2 = bodyCenter + ((worldScale * capsule.height * 0.5f) + groundingPenetrationOffset) * Vector3.down;
        float sweepRadius = worldScale * capsule.radius * 2f + (Physics.defaultContactOffset * 2f);
        float sweepDistance = Vector3.Distance(p1, p2) + worldScale * capsule.radius * 4f;

        // Triggers are skipped and only layers in jumpIgnoreLayers count. At most 16 hits fit in
        // the shared buffer, and any beyond that are not returned.
        int hitCount = Physics.SphereCastNonAlloc(p1, sweepRadius, Vector3.down, groundHitBuffer, sweepDistance, jumpIgnoreLayers, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < hitCount; i++)
        {
            Collider coll = groundHitBuffer[i].collider;
            if (!coll || coll == capsule) continue; // skip missing colliders and the body itself
            Physics.IgnoreCollision(capsule, coll, true);
            ignoredLaunchColliders.Add(coll);
        }
        // With nothing ignored there is nothing to restore, so the coroutine ends without waiting.
        // Otherwise collision stays off for exactly one physics step and is then turned back on.
        if (ignoredLaunchColliders.Count > 0) {
            yield return CachedWaitForFixedUpdate;
            for (int i = 0; i < ignoredLaunchColliders.Count; i++)
            {
                Collider coll = ignoredLaunchColliders[i];
                if (coll) Physics.IgnoreCollision(capsule, coll, false);
            }
            ignoredLaunchColliders.Clear();
        }
        groundCollisionRoutine = null;
    }

    /// <summary>
    /// Steers the airborne body with a continuous force relative to where the head faces, then, for
    /// input jumps, caps horizontal speed.
    /// </summary>
    private void MidAirControl() {
        if (!EnsureReferences()) return;

        Transform head = _head;
        AutoHandPlayer ahPlayer = _ahPlayer;
        Rigidbody body = _body;

        Vector3 camForward = head.forward;
        Vector3 camRight = head.right;

        // Flatten camera vectors to remove vertical tilt
        Vector3 forwardFlat = new Vector3(camForward.x, 0f, camForward.z);
        Vector3 rightFlat = new Vector3(camRight.x, 0f, camRight.z);

        Vector2 input = StickControl;

        // The flattened vectors are not renormalized, so tilting the head shortens them: looking
        // 60 degrees down, full forward stick gives length 0.5. The clamp only limits diagonals;
        // forward plus right, about 1.41 long, becomes 1.
        Vector3 airMovementVector = (forwardFlat * input.y + rightFlat * input.x);
        airMovementVector = Vector3.ClampMagnitude(airMovementVector, 1f);

        // Velocity is sampled before this step's force takes effect, so the cap below works on the
        // speed the body already has.
        Vector3 vel = body.linearVelocity;

        float power = vel.y >= 0 ? MidairControlPower_Upward : MidairControlPower_Downward;

        body.AddForce(airMovementVector * power, ForceMode.Force);

        // Compares squared speeds to skip the square root while under the cap. Example:
        // maxMoveSpeed 3 and horizontal velocity (4,0,3) give 25 > 9, ratio 3/5 = 0.6 and a new
        // horizontal velocity of (2.4,0,1.8), with y unchanged.
        if (RestrictHorizontal) {
            float maxSpeedHorizontal = ahPlayer.maxMoveSpeed;
            float speed = maxSpeedHorizontal * maxSpeedHorizontal;

            Vector3 horizontalMove = new Vector3(vel.x, 0, vel.z);
            float sqrMoveMag = horizontalMove.sqrMagnitude;
            if (sqrMoveMag > speed) {
                float moveMag = Mathf.Sqrt(sqrMoveMag);
                float ratio = maxSpeedHorizontal / moveMag;
                horizontalMove *= ratio;

                // apply clamped horizontal speed, dont slow down vertical speed
                vel = new Vector3(horizontalMove.x, vel.y, horizontalMove.z);
                body.linearVelocity = vel;
            }
        }
    }

    void FixedUpdate()
    {
        if (!EnsureReferences()) return;

        AutoHandPlayer ahPlayer = _ahPlayer;
        LocalPlayerManager playerManager = _playerManager;
        bool isGrounded = ahPlayer.IsGrounded();

        // Mid-air steering runs only without AHJump, while airborne, and while
        // NewZeroGravHandler.IsDefaultProfile is true.
        if (!AHJump && !isGrounded && NewZeroGravHandler.IsDefaultProfile)
            MidAirControl();

        // Landed: end the jumping movement state
        if (Jumped && isGrounded && playerManager.UseAltMovement) {
            Jumped = false;
            
            playerManager.SetAltMovementState(LocalPlayerManager.AltMoveReason.Jumping, false);
            // Landing is handled only while UseAltMovement is true. Setting RestrictHorizontal
            // here means later airborne time, even without a jump, is capped again.
            RestrictHorizontal = true;
        }
    }
}
