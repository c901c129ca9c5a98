/*
 * Brakes a rigidbody robot on a conveyor when it comes too close to the agent ahead. The belt
 * given to Initialize is used for registering and unregistering, and each FixedUpdate compares
 * arc-length positions from GetS against the required spacing. The result toggles braking on the
 * ConveyorRider and the rigidbody's damping.
 */
using UnityEngine;

/// <summary>
/// Attach to robot. Requires Rigidbody + ConveyorRider.
/// - Uses ConveyorBeltPhysics for spacing and registration
/// - Applies simple braking when blocked
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(ConveyorRider))]
public class RobotConveyorAgent : MonoBehaviour
{
    [SerializeField]
    private bool useSpacing = true;

    /// <summary>
    /// Any value above 0 replaces the belt's MinAgentSpacing; a value of 0 or less uses the belt's
    /// spacing.
    /// </summary>
    [SerializeField]
    private float minSpacingOverride = -1f; // -1 = use belt's MinAgentSpacing

    [SerializeField]
    private float brakedDrag = 8f;

    [SerializeField]
    private float normalDrag = 0f;

    private ConveyorBeltPhysics belt;
    private Rigidbody rb;

    private ConveyorRider rider;

    /// <summary>
    /// Only stores the belt; an agent that is already enabled is not registered until its next
    /// OnEnable.
    /// </summary>
    public void Initialize(ConveyorBeltPhysics belt)
    {
        this.belt = belt;
    }

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        rider = GetComponent<ConveyorRider>();
        rb.interpolation = RigidbodyInterpolation.Interpolate;
    }

    private void OnEnable()
    {
        if (belt != null) belt.RegisterAgent(this);
    }

    private void OnDisable()
    {
        if (belt != null) belt.UnregisterAgent(this);
    }

    private void FixedUpdate()
    {
        if (belt == null || !useSpacing)
        {
            ApplyBrake(false);
            return;
        }

        RobotConveyorAgent ahead = belt.GetNextAgentAhead(this);
        if (ahead == null)
        {
            ApplyBrake(false);
            return;
        }

        // gap measured in arc-length
        float sSelf = belt.GetS(transform.position);
        float sAhead = belt.GetS(ahead.transform.position);
        float gap = sAhead - sSelf;

        float need = (minSpacingOverride > 0f) ? minSpacingOverride : belt.MinAgentSpacing;

        // With need 1.5, ahead at s=10.0 and self at 9.0, the gap of 1.0 brakes; a gap of 0 or
        // less never brakes.
        bool blocked = gap > 0f && gap < need;
        ApplyBrake(blocked);
    }

    private void ApplyBrake(bool braked)
    {
        rider.SetBraked(braked);

        // Kinematic bodies only get the rider flag; others switch damping, and each braked physics
        // step keeps 65% of the velocity.
        if (!rb.isKinematic)
        {
            rb.linearDamping = braked ? brakedDrag : normalDrag;
            if (braked) rb.linearVelocity = Vector3.Lerp(rb.linearVelocity, Vector3.zero, 0.35f);
        }
    }
}
