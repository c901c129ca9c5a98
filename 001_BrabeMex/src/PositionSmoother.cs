/*
 * Each frame, this moves the object to the mean of the target's recent positions. Up to 15
 * positions are kept in a ring buffer with a running sum.
 */
using System.Collections.Generic;
using UnityEngine;

public class PositionSmoother : MonoBehaviour
{
    private List<Vector3> frames = new List<Vector3>(15);
    int frame;
    Vector3 totalPos = new Vector3();
    [SerializeField] Transform target;
    bool initialized;

    private void IncrementFrame()
    {
        // The list fills up to its capacity of 15, which Add never exceeds. After that the oldest
        // slot is subtracted from the sum and overwritten. For example, on frame 3 the divisor is
        // 3, and from frame 15 on it is always 15.
        if (frames.Count < frames.Capacity)
        {
            frames.Add(target.position);
        }
        else
        {
            totalPos -= frames[frame];
            frames[frame] = target.position;
        }
        totalPos += frames[frame];
        this.transform.position = totalPos / frames.Count;
        frame = (frame + 1) % frames.Capacity;
    }

    public bool Init(Transform target)
    {
        if (initialized) return false;

        this.target = target;
        return initialized = true;
    }

    protected virtual void Update()
    {
        IncrementFrame();
    }

    /// <summary>
    /// Snaps straight to the target, so target must be set in the inspector or through Init before
    /// the object is enabled.
    /// </summary>
    protected virtual void OnEnable()
    {
        transform.position = target.transform.position;
    }
}
