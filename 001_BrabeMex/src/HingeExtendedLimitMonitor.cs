/*
 * Watches a hinge joint's angle every physics step and raises events when the hinge comes within a
 * threshold of its lower or upper limit, and again when it moves back out. A three-value state
 * keeps at most one limit active. The exit distance is the threshold plus a hysteresis margin, so
 * jitter near a limit does not toggle the events. OnEnable returns the state to None without
 * firing any undone event.
 */
using UnityEngine;
using UnityEngine.Events;

[DefaultExecutionOrder(10)]
[RequireComponent(typeof(HingeJoint))]
public class HingeExtendedLimitMonitor : MonoBehaviour
{
    
    
    [Header("Hinge")]
    [SerializeField] private HingeJoint joint;

    [Header("Thresholds (degrees)")]
    [Tooltip("How close to a limit counts as 'reached'.")]
    [SerializeField] private float reachThreshold = 5f;
    [Tooltip("Extra buffer to leave a limit before 'undone' fires (prevents flicker).")]
    [SerializeField] private float hysteresis = 2f;

    [Header("Events")]
    public UnityEvent OnMinReached;
    public UnityEvent OnMaxReached;
    public UnityEvent OnMinUndone;
    public UnityEvent OnMaxUndone;

    

    public enum State { None, Min, Max }
    public State CurrentState { get; private set; } = State.None;
    public float AngleWrapped { get; private set; }
    public float AngleUnwrapped { get; private set; }

    private bool _init;
    private float _lastWrapped;

    void Reset()
    {
        joint = GetComponent<HingeJoint>();
    }

    void Awake()
    {
        if (!joint) joint = GetComponent<HingeJoint>();
    }

    void OnEnable()
    {
        _init = false;
        CurrentState = State.None;
    }

    void FixedUpdate()
    {
        if (!joint) return;

        // Read raw angle and limits
        float wrapped = joint.angle;
        var lim = joint.limits;

        // Use shortest-arc distance to handle wrap-around ±180
        float thr  = Mathf.Max(0f, reachThreshold);
        // Example: with threshold 5 and hysteresis 2, the hinge counts as at a limit within 5
        // degrees and must move more than 7 degrees away before the undone event fires. Negative
        // inspector values count as zero.
        float exit = thr + Mathf.Max(0f, hysteresis);

        // DeltaAngle gives the shortest signed difference, so an angle of 179 and a limit of -179
        // are 2 degrees apart, not 358.
        float dMin = Mathf.Abs(Mathf.DeltaAngle(wrapped, lim.min));
        float dMax = Mathf.Abs(Mathf.DeltaAngle(wrapped, lim.max));

        switch (CurrentState)
        {
            case State.Min:
                if (dMin > exit) {
                    CurrentState = State.None;
                    OnMinUndone?.Invoke();
                }
                break;

            case State.Max:
                if (dMax > exit) {
                    CurrentState = State.None;
                    OnMaxUndone?.Invoke();
                }
                break;

            default:
                // Enter either limit if close enough
                if (dMin <= thr) {
                    CurrentState = State.Min;
                    OnMinReached?.Invoke();
                }
                else if (dMax <= thr) {
                    CurrentState = State.Max;
                    OnMaxReached?.Invoke();
                }
                break;
        }
    }

    /// <summary>Optional manual reset if you change limits/targets at runtime.</summary>
    private void ExitIfNeeded()
    {
        // Drops any active limit back to None and raises its undone event; in state None it does
        // nothing.
        if (CurrentState == State.Min) { CurrentState = State.None; OnMinUndone?.Invoke(); }
        else if (CurrentState == State.Max) { CurrentState = State.None; OnMaxUndone?.Invoke(); }
    }
}
