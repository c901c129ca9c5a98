/*
 * Moves a ship by holding it in place and moving the world around it. A dynamic proxy Rigidbody is
 * driven by input forces and collides normally; after each physics step its displacement is
 * subtracted from the world root, every cached Rigidbody under it, and the proxy itself. Turning
 * works the same way: the world rotates about a pivot in the opposite direction instead of the
 * proxy rotating. Split input setters are merged into one move vector in LateUpdate, then
 * FixedUpdate runs turning, translation and world shift in that order, only on the client that
 * owns the photonView. AccumulatedShipPosition keeps the summed distance removed from the world.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

[DisallowMultipleComponent]
public class VXRL_WorldMover : MonoBehaviourPun
{
    [Header("References")]
    [SerializeField] private Rigidbody shipProxy;                    // The “ship” (proxy) Rigidbody
    [SerializeField] private Transform worldVisualRoot;              // World moves around the ship (this transform shifts)
    /// <summary>
    /// Second view whose ownership TakeOwnership requests together with this component's own
    /// photonView.
    /// </summary>
    [SerializeField] private PhotonView Visual_pView;
    [Tooltip("Pivot in the stationary interior that the world rotates around (usually ShipInteriorRoot / your platform center).")]
    [SerializeField] private Transform playerPivot;

    [Header("Turning (Yaw)")]
    [Tooltip("Vector2 turn input. X = turn left/right (-1..1). Y is reserved for future use.")]
    [SerializeField] private Vector2 turnInput;

    [Tooltip("Max yaw turn speed in degrees per second at full input.")]
    [SerializeField] private float maxTurnSpeedDegPerSec = 90f;
    [Tooltip("How quickly the yaw speed eases toward the target (seconds). Smaller = snappier, larger = smoother.")]
    [SerializeField] private float turnResponseTime = 0.15f;
    [Tooltip("Extra damping when turn input is near zero. Higher values stop rotation faster.")]
    [SerializeField] private float turnIdleDamping = 8f;

    /// <summary>
    /// Current eased yaw rate plus the velocity state Mathf.SmoothDamp needs between calls; both
    /// persist across FixedUpdate steps.
    /// </summary>
    private float _currentYawSpeedDegPerSec;
    private float _yawSpeedDampVelocity;
    [Header("Translation Speeds (m/s)")]
    [SerializeField] private float maxStrafeSpeed = 3f;
    [SerializeField] private float maxLiftSpeed = 2.5f;
    [SerializeField] private float maxForwardSpeed = 4f;

    [Header("Feel")]
    [Tooltip("How long (in seconds) it takes the ship to reach the requested velocity. " +
             "Lower values feel snappier and more arcade-like. Higher values feel heavier and more inertial. " +
             "This does NOT cap top speed - it controls acceleration smoothness.")]
    [SerializeField] private float speedResponseTime = 0.25f;

    /// <summary>
    /// Cap in m/s² on the corrective acceleration in HandleProxyTranslation.
    /// </summary>
    [SerializeField] private float maxAcceleration = 12f;
    [Tooltip("Additional braking force applied when there is little or no input. " +
             "Higher values stop the ship quickly and reduce drift after impacts. " +
             "Lower values allow more coasting and inertia.")]
    [SerializeField] private float idleDamping = 2f;

    [Header("Axes")]
    [Tooltip("If true, up/down is world-up. If false, ship-local up (after snap yaw this is usually the same).")]
    [SerializeField] private bool liftUsesWorldUp = true;

    [Header("Rotation")]
    [Tooltip("Freeze rotation so there is no smooth rotation. Use TurnDegrees().")]
    [SerializeField] private bool freezeAllRotation = true;

    // Local input set from VXR-UI (Vector3: x=lateral, y=vertical, z=forward)
    [SerializeField] private Vector3 _inputLocal;
    
    // Vector parts to later combine
    [SerializeField] private Vector2 _inputLocal_Lateral;
    [SerializeField] private float _inputLocal_Vertical;

    /// <summary>
    /// Heading kept in 0..360 by HandleTurning. TurnDegrees rotates the world without changing it.
    /// </summary>
    private float _yawDegrees;
    private readonly List<Rigidbody> _worldRigidbodies = new List<Rigidbody>();
    /// <summary>
    /// Proxy position after the last world shift, and whether one has been recorded yet.
    /// HandleWorldShiftFromProxy measures each step's movement against it.
    /// </summary>
    private Vector3 _prevProxyPos;
    private bool _hasPrev;

    /// <summary>
    /// Sum of every proxy displacement removed from the world, added in world axes as each step
    /// measures it.
    /// </summary>
    public Vector3 AccumulatedShipPosition { get; private set; }

    private void Awake()
    {
        // Missing references disable the component, so FixedUpdate and LateUpdate never run
        // against these null fields.
        if (shipProxy == null)
        {
            Debug.LogError("VXRL_WorldMover: shipProxy is missing.", this);
            enabled = false;
            return;
        }

        if (worldVisualRoot == null)
        {
            Debug.LogError("VXRL_WorldMover: worldVisualRoot is missing.", this);
            enabled = false;
            return;
        }

        // Proxy should be DYNAMIC and collide/push other dynamic objects.
        shipProxy.isKinematic = false;
        // Interpolation smooths the proxy between physics steps, and continuous dynamic detection
        // helps a fast proxy avoid passing through thin colliders.
        shipProxy.interpolation = RigidbodyInterpolation.Interpolate;
        shipProxy.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

        // No rotation - never spin; only translate
        if (freezeAllRotation)
            shipProxy.constraints |= RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;

        // Seeds the heading from the proxy's starting yaw.
        _yawDegrees = shipProxy.rotation.eulerAngles.y;
        RefreshWorldRigidbodies();
    }
    public void TakeOwnership()
    {
        photonView.RequestOwnership();
        Visual_pView.RequestOwnership();
    }

    /// <summary>
    /// Caches the Rigidbodies under the world root, inactive ones included, and drops the proxy in
    /// case it sits under that root, so it is not shifted twice. Shifts move only cached bodies, so
    /// call this again after bodies are added or removed.
    /// </summary>
    public void RefreshWorldRigidbodies()
    {
        _worldRigidbodies.Clear();
        worldVisualRoot.GetComponentsInChildren<Rigidbody>(true, _worldRigidbodies);
        _worldRigidbodies.Remove(shipProxy);
    }

    public void SetMoveInputLocal(Vector3 input)
    {
        // Ignored while any split lateral or vertical input is non-zero. On the owner, LateUpdate
        // then replaces _inputLocal with the combined split input each frame.
        if (_inputLocal_Lateral == Vector2.zero && _inputLocal_Vertical == 0)
        {
            _inputLocal = Vector3.ClampMagnitude(input, 1f);
        }
    }
    
    public void SetTurnInput(Vector2 input)
    {
        turnInput = Vector2.ClampMagnitude(input, 1f);
    }

    public void SetTurnSpeed(float input)
    {
        // Wraps a single value as the X axis; clamping with zero Y limits it to -1..1.
        Vector2 multiInput = new Vector2(input, 0);
        turnInput = Vector2.ClampMagnitude(multiInput, 1f);
    }

    public void SetMoveInputLocal_Lateral(Vector2 input)
    {
        Vector2 correctlyFormattedInput = new Vector2(input.x, input.y);
        _inputLocal_Lateral = Vector2.ClampMagnitude(correctlyFormattedInput, 1f);
    }

    /// <summary>
    /// Each axis setter keeps the other lateral axis and re-clamps the pair to length 1. For
    /// example, x 1 with an existing y of 1 becomes about (0.707, 0.707).
    /// </summary>
    public void SetMoveInputLocal_LateralX(float x)
    {
        Vector2 combinedInput = new Vector2(x, _inputLocal_Lateral.y);
        _inputLocal_Lateral = Vector2.ClampMagnitude(combinedInput, 1f);
    }
    public void SetMoveInputLocal_LateralY(float y)
    {
        Vector2 combinedInput = new Vector2(_inputLocal_Lateral.x, y);
        _inputLocal_Lateral = Vector2.ClampMagnitude(combinedInput, 1f);
    }
    /// <summary>
    /// Not clamped here; CombineInputForFinalVector limits the whole 3D vector to length 1.
    /// </summary>
    public void SetMoveInputLocal_Vertical(float input)
    {
        _inputLocal_Vertical = input;
    }

    void CombineInputForFinalVector() 
    {
        // Maps lateral X to strafe (x), vertical to lift (y) and lateral Y to forward (z),
        // matching the axes HandleProxyTranslation reads.
        Vector3 combinedInput = new Vector3(_inputLocal_Lateral.x, _inputLocal_Vertical, _inputLocal_Lateral.y);
        _inputLocal = Vector3.ClampMagnitude(combinedInput, 1f);
    }

    /// <summary>
    /// A positive value turns the ship right by rotating the world the other way about the pivot,
    /// in one step with no easing.
    /// </summary>
    public void TurnDegrees(float deltaDegrees)
    {
        ApplyWorldYawShift(-deltaDegrees);
    }

    private void LateUpdate()
    {
        // Merges input after Update, so values set this frame are combined before the next physics
        // steps. Non-owners leave _inputLocal unchanged.
        if (photonView.IsMine)
        {
            CombineInputForFinalVector();
        }
        
    }

    private void FixedUpdate()
    {
        if (photonView.IsMine)
        {
            
            // Turning and force application come first. The world shift then removes the proxy
            // movement produced by the last physics simulation.
            HandleTurning(Time.fixedDeltaTime);
            HandleProxyTranslation(Time.fixedDeltaTime);
            HandleWorldShiftFromProxy();
        }
    }

    private void HandleTurning(float dt)
    {
        if (worldVisualRoot == null)
        {
            return;
        }

        // Smoothly ease current yaw speed toward the requested turn rate.
        float targetYawSpeedDegPerSec = Mathf.Clamp(turnInput.x, -1f, 1f) * maxTurnSpeedDegPerSec;

        // Eases toward turnInput.x × maxTurnSpeedDegPerSec, e.g. 0.5 × 90 = 45°/s. The response
        // time is floored at 0.01 s to avoid a zero smoothing time.
        _currentYawSpeedDegPerSec = Mathf.SmoothDamp(
            _currentYawSpeedDegPerSec,
            targetYawSpeedDegPerSec,
            ref _yawSpeedDampVelocity,
            Mathf.Max(0.01f, turnResponseTime),
            Mathf.Infinity,
            dt);

        // When there is basically no input, apply extra damping so the
        // ship doesn't keep rotating for too long after letting go.
        if (Mathf.Abs(turnInput.x) < 0.01f)
        {
            // The Lerp factor turnIdleDamping × dt removes that fraction of speed per step: 8 ×
            // 0.02 = 0.16 cuts 16%. Lerp clamps a factor above 1, giving a full stop.
            float dampingFactor = turnIdleDamping * dt;
            _currentYawSpeedDegPerSec = Mathf.Lerp(_currentYawSpeedDegPerSec, 0f, dampingFactor);
        }

        float deltaDegrees = _currentYawSpeedDegPerSec * dt;

        // Skips negligible rotations, so the world and physics transforms are not rewritten for
        // them.
        if (Mathf.Abs(deltaDegrees) < 0.0001f)
        {
            return;
        }

        // Repeat wraps the heading, e.g. 359 + 2 becomes 1.
        _yawDegrees = Mathf.Repeat(_yawDegrees + deltaDegrees, 360f);

        // World yaw opposite to ship-space yaw so that +turnInput.x
        // feels like a clockwise (to the right) turn from the player's perspective.
        float worldYawDelta = -deltaDegrees;
        ApplyWorldYawShift(worldYawDelta);
    }

    private void HandleProxyTranslation(float dt)
    {
        // Axes come from the interior pivot, falling back to this transform, so input directions
        // follow the interior rather than the rotating world.
        Transform pivot = playerPivot != null ? playerPivot : transform;

        // Ship-local axes.
        Vector3 planeRight = pivot.right;
        Vector3 planeForward = pivot.forward;
        Vector3 liftUp = liftUsesWorldUp ? Vector3.up : pivot.up;

        Vector3 targetVel =
            planeRight * (_inputLocal.x * maxStrafeSpeed) +
            liftUp * (_inputLocal.y * maxLiftSpeed) +
            planeForward * (_inputLocal.z * maxForwardSpeed);

        // Acceleration is the velocity error divided by the response time, then capped. Going from
        // 0 to 4 m/s forward in 0.25 s asks for 16 m/s², which is limited to 12 by default.
        Vector3 current = shipProxy.linearVelocity;

        // Keep the tuning time safe.
        float responseTime = Mathf.Max(0.01f, speedResponseTime);

        // Simple, stable movement (no tilting):
        Vector3 desiredAccel = (targetVel - current) / responseTime;
        if (desiredAccel.magnitude > maxAcceleration)
            desiredAccel = desiredAccel.normalized * maxAcceleration;

        // ForceMode.Acceleration ignores the proxy's mass. Extra braking applies when the input
        // length is under 0.02 (squared 0.0004): at 1 m/s with idleDamping 2 it adds -2 m/s².
        shipProxy.AddForce(desiredAccel, ForceMode.Acceleration);

        // If there is basically no input, add a stronger "braking" so
        // the ship doesn't drift forever after impacts or bumps.
        if (_inputLocal.sqrMagnitude < 0.0004f)
            shipProxy.AddForce(-shipProxy.linearVelocity * idleDamping, ForceMode.Acceleration);
    }

    private void HandleWorldShiftFromProxy()
    {
        // The first owner step only records a baseline; no shift happens until a previous position
        // exists.
        if (!_hasPrev)
        {
            _prevProxyPos = shipProxy.position;
            _hasPrev = true;
            return;
        }

        Vector3 currentPos = shipProxy.position;
        Vector3 delta = currentPos - _prevProxyPos;

        // Guard extremely small deltas (e.g., vertical bob from physics noise)
        if (delta.sqrMagnitude < 1e-10f)
        {
            // Moves under about 1e-5 m (squared 1e-10) are not shifted, but the baseline still
            // advances to the current position.
            _prevProxyPos = currentPos;
            return;
        }

        // The world, its cached bodies and the proxy all move by -delta, so the proxy returns to
        // where it was and the world slides past instead.
        AccumulatedShipPosition += delta;
        ApplyWorldShift(-delta);
        // Re-read after the shift, so the next delta measures only new physics movement and not
        // the shift itself.
        _prevProxyPos = shipProxy.position;
    }

    private void ApplyWorldYawShift(float worldYawDeltaDegrees)
    {
        // Without a pivot, the world rotates about the world origin. Bodies move to pivot + rot ×
        // (position − pivot); about the origin, a 90° yaw takes (1, 0, 0) to (0, 0, −1).
        Vector3 pivot = playerPivot != null ? playerPivot.position : Vector3.zero;
        Quaternion rot = Quaternion.Euler(0f, worldYawDeltaDegrees, 0f);

        // Rotate the visual root around the pivot
        RotateTransformAroundPivot(worldVisualRoot, pivot, rot);

        // Rotate rigidbodies ALREADY under worldVisualRoot (floors/walls/etc.)
        for (int i = 0; i < _worldRigidbodies.Count; i++)
        {
            Rigidbody rb = _worldRigidbodies[i];
            // Entries destroyed since the last RefreshWorldRigidbodies are skipped.
            if (rb == null) continue;

            Vector3 targetPos = pivot + rot * (rb.position - pivot);
            Quaternion targetRot = rot * rb.rotation;

            rb.MovePosition(targetPos);
            rb.MoveRotation(targetRot);
        }

        // Force colliders to update against the new static positions this frame
        Physics.SyncTransforms();
    }

    /// <summary>
    /// Orbits the position about the pivot and pre-multiplies the rotation, so the orientation
    /// turns by the same world-space yaw.
    /// </summary>
    private static void RotateTransformAroundPivot(Transform t, Vector3 pivot, Quaternion rotation)
    {
        Vector3 offset = t.position - pivot;
        offset = rotation * offset;
        t.position = pivot + offset;
        t.rotation = rotation * t.rotation;
    }
    /// <summary>
    /// Applies one translation to the world root, every cached body and the proxy, so their
    /// relative positions are unchanged and only their place in world space moves.
    /// </summary>
    private void ApplyWorldShift(Vector3 shift)
    {
        // Move the static world instead of the ship
        worldVisualRoot.position += shift;

        // If the world contains rigidbodies, move them too to prevent ejection spikes
        for (int i = 0; i < _worldRigidbodies.Count; i++)
        {
            Rigidbody rb = _worldRigidbodies[i];
            if (rb == null) continue;

            // Use MovePosition to keep the static compound's tree happy
            rb.MovePosition(rb.position + shift);
        }

        // Also move the proxy back by the same shift
        shipProxy.MovePosition(shipProxy.position + shift);

        // Crucial: Sync all physics transforms immediately after manual moves
        Physics.SyncTransforms();
    }
}
