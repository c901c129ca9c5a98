/*
 * Keeps an object a set height above a target in world space, optionally with its initial
 * horizontal offset, and sets its rotation by one of four modes. CaptureInitialState records the
 * starting rotation, horizontal offset and yaw relative to the target's flat heading.
 * UpdateFollower applies them every frame in Update or LateUpdate, as useLateUpdate selects.
 * SetTarget recaptures and updates at once.
 */
using UnityEngine;

/// <summary>
/// The raised execution order runs this after scripts at the default order, so within the same
/// update phase it reads the target after those scripts move it.
/// </summary>
[DefaultExecutionOrder(100)]
public class WorldUpObjectFollower : MonoBehaviour
{
    public enum RotationMode
    {
        KeepInitialWorldRotation,
        WorldUprightFollowTargetHeading,
        MatchTargetRotation,
        NoRotationControl
    }

    [Header("Target")]
    [SerializeField] private Transform target;

    [Header("Position")]
    [Tooltip("How far above the target the follower should remain in world space.")]
    [SerializeField] private float heightAboveTarget = 1f;
    [Tooltip("Additional offset applied in world space.")]
    [SerializeField] private Vector3 additionalWorldOffset;
    [Tooltip("Retains the follower's initial horizontal offset from the target.")]
    [SerializeField] private bool preserveInitialHorizontalOffset;

    [Header("Rotation")]
    [SerializeField] private RotationMode rotationMode;
    [Tooltip("Additional world-space rotation offset.")]
    [SerializeField] private Vector3 rotationOffset;

    [Header("Following")]
    [SerializeField] private bool useLateUpdate = true;

    private Quaternion initialWorldRotation;
    private Vector3 initialHorizontalOffset;
    private Quaternion targetHeadingOffset;

    private void Awake()
    {
        CaptureInitialState();
    }

    /// <summary>
    /// Recapturing on enable makes the offsets reflect where the object and target are at that
    /// moment rather than at Awake.
    /// </summary>
    private void OnEnable()
    {
        CaptureInitialState();
        UpdateFollower();
    }

    private void Update()
    {
        if (!useLateUpdate)
        {
            UpdateFollower();
        }
    }

    private void LateUpdate()
    {
        if (useLateUpdate)
        {
            UpdateFollower();
        }
    }

    [ContextMenu("Capture Initial State")]
    public void CaptureInitialState()
    {
        initialWorldRotation = transform.rotation;
        if (target == null) return;

        // additionalWorldOffset is removed first because UpdateFollower adds it back. The vertical
        // part is dropped because heightAboveTarget sets the height.
        Vector3 offset = transform.position - target.position - additionalWorldOffset;
        initialHorizontalOffset = Vector3.ProjectOnPlane(offset, Vector3.up);
        Quaternion heading = GetTargetWorldHeading();
        // Stores the follower's rotation relative to the target's flat heading. Example: a target
        // heading of 90° yaw with the follower at 100° gives a 10° offset. In
        // WorldUprightFollowTargetHeading, a target turned to 180° then puts the follower at 190°.
        targetHeadingOffset = Quaternion.Inverse(heading) * initialWorldRotation;
    }

    public void UpdateFollower()
    {
        if (target == null) return;

        Vector3 horizontalOffset = preserveInitialHorizontalOffset ? initialHorizontalOffset : Vector3.zero;
        transform.position = target.position + Vector3.up * heightAboveTarget + horizontalOffset + additionalWorldOffset;

        Quaternion offsetRotation = Quaternion.Euler(rotationOffset);
        switch (rotationMode)
        {
            case RotationMode.KeepInitialWorldRotation:
                transform.rotation = initialWorldRotation * offsetRotation;
                break;
            case RotationMode.WorldUprightFollowTargetHeading:
                transform.rotation = GetTargetWorldHeading() * targetHeadingOffset * offsetRotation;
                break;
            case RotationMode.MatchTargetRotation:
                transform.rotation = target.rotation * offsetRotation;
                break;
            case RotationMode.NoRotationControl:
                break;
        }
    }

    private Quaternion GetTargetWorldHeading()
    {
        if (target == null) return Quaternion.identity;

        // Only yaw is kept. If the target faces straight up or down, its flattened up vector
        // serves instead, and if that also vanishes the heading falls back to identity.
        Vector3 flatForward = Vector3.ProjectOnPlane(target.forward, Vector3.up);
        if (flatForward.sqrMagnitude < 0.0001f)
        {
            flatForward = Vector3.ProjectOnPlane(target.up, Vector3.up);
        }
        if (flatForward.sqrMagnitude < 0.0001f)
        {
            return Quaternion.identity;
        }
        return Quaternion.LookRotation(flatForward.normalized, Vector3.up);
    }

    public void SetTarget(Transform newTarget)
    {
        target = newTarget;
        CaptureInitialState();
        UpdateFollower();
    }
}
