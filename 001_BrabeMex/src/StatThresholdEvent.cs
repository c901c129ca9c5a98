using UnityEngine;
using UnityEngine.Events;
/// <summary>
/// Storage class used to store level set values continaing functions to execute on threshold events
/// </summary>
[System.Serializable]
public class StatThresholdEvent
{
    /// <summary>
    /// The range limits for this entry; whether they are inclusive depends on the code that checks
    /// them.
    /// </summary>
    public float subMin;
    public float subMax;
    /// <summary>
    /// Fire an Event when the stat is within this threshold
    /// </summary>
    [Tooltip("Fire an Event when the stat is within this threshold")]
    public UnityEvent thresholdInRange;
    /// <summary>
    /// Fire an Event when the stat leaves this threshold upward
    /// </summary>
    [Tooltip("Fire an Event when the stat leaves this threshold upward")]
    public UnityEvent thresholdExceededRange;
    /// <summary>
    /// Fire an Event when the stat leaves this threshold downward
    /// </summary>
    [Tooltip("Fire an Event when the stat leaves this threshold downward")]
    public UnityEvent thresholdSubceededRange;
    
    /// <summary>
    /// Tracks whether the stat was last inside the range, so the code that checks it can tell an
    /// entry from a leave.
    /// </summary>
    public bool withinThreshold = false;
}
