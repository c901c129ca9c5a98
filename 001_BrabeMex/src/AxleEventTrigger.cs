/*
 * Watches the rigidbody's spin about a local axis each physics step. It fires one event when the
 * spin enters clockwise, counter-clockwise or stopped, and moves endpoint along its local z by the
 * signed spin speed. A state change is raised once, not every step. The endpoint's z stays inside
 * the range from minZ to maxZ.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;

[ RequireComponent(typeof(Rigidbody))]
public class AxleEventTrigger : MonoBehaviour
{
    [Header("Configuration")]
    [Tooltip("The local axis the axle spins around.")]
    public Vector3 spinAxis = Vector3.right;

    [Tooltip("Minimum speed required to trigger the event.")]
    public float velocityThreshold = 0.1f;


    public Transform endpoint;
    public float zMultiplier;
    public float maxZ;
    public float minZ;

    [Header("Events")]
    public UnityEvent OnSpinClockwise;
    public UnityEvent OnSpinCounterClockwise;
    public UnityEvent OnStopped;

    private enum SpinState { Stopped, Clockwise, CounterClockwise }

    private Rigidbody _rb;
    private SpinState _currentState = SpinState.Stopped;

    void Start()
    {
        _rb = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Projecting world angular velocity (radians per second) onto the world-space axis gives a
    /// signed speed. With threshold 0.1, a speed of 0.5 enters Clockwise once, -0.5 enters
    /// CounterClockwise once, and 0.05 counts as Stopped.
    /// </summary>
    void FixedUpdate()
    {
        // Angular velocity in world space
        Vector3 angularVelocity = _rb.angularVelocity;

        // Transform spin axis to world space
        Vector3 worldAxis = transform.TransformDirection(spinAxis);

        // Project velocity onto the spin axis
        float spinSpeed = Vector3.Dot(angularVelocity, worldAxis);

        if (spinSpeed > velocityThreshold)
        {
            if (_currentState != SpinState.Clockwise)
            {
                _currentState = SpinState.Clockwise;
                OnSpinClockwise?.Invoke();
            }
        }
        else if (spinSpeed < -velocityThreshold)
        {
            if (_currentState != SpinState.CounterClockwise)
            {
                _currentState = SpinState.CounterClockwise;
                OnSpinCounterClockwise?.Invoke();
            }
        }
        else
        {
            if (_currentState != SpinState.Stopped)
            {
                _currentState = SpinState.Stopped;
                OnStopped?.Invoke();
            }
        }


        // Runs every step, even when stopped, so small motion inside the threshold still nudges
        // the endpoint. A speed of 2 with zMultiplier 0.01 adds 0.02 per step.
        ChangeZ(spinSpeed * zMultiplier);
    }


    /// <summary>
    /// Clamps the new z into the configured range. With minZ 0, maxZ 1 and current z 0.99, a change
    /// of 0.05 gives 1, not 1.04. x and y are kept as they are.
    /// </summary>
    public void ChangeZ(float changeZ) {
        float newZ = this.endpoint.localPosition.z + changeZ;

        if (newZ < minZ) {
            newZ = minZ;
        } else if (newZ > maxZ) {
            newZ = maxZ;
        }

        this.endpoint.localPosition = new Vector3(this.endpoint.localPosition.x, this.endpoint.localPosition.y, newZ);
    }
}
