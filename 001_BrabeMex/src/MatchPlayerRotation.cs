/*
 * Turns this object around the world Y axis to follow a head transform's yaw, ignoring head turns
 * inside a dead zone. Each LateUpdate reads the head yaw from a per-frame cache, adds an offset
 * for this instance, and picks a new target only when the head has moved more than bufferAmount
 * from the current target. It then eases toward that target until within snapEpsilonDegrees. After
 * enabling, or on ForceRefresh, it snaps straight to the head yaw. Pitch and roll are dropped,
 * since the rotation is always set from Euler(0, yaw, 0).
 */
using UnityEngine;

/// <summary>
/// Follows the head's yaw with a dead zone and exponential smoothing.
/// The head yaw is read at most once per frame and shared by all instances.
/// </summary>
public sealed class MatchPlayerRotation : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform headTracker;

    [Tooltip("Use this if the menu's forward direction needs an offset from the head yaw.")]
    [SerializeField] private float yawOffsetDegrees;

    [Header("Rotation")]
    [Tooltip("Exponential smoothing speed. Matches the spirit of the old Speed value.")]
    [SerializeField, Range(0.1f, 5f)] private float speed = 1.5f;

    [Tooltip("How far the head can rotate before this object chooses a new target yaw.")]
    [SerializeField, Range(0f, 90f)] private float bufferAmount = 25f;

    [Tooltip("Snap when this close to the target yaw.")]
    [SerializeField, Min(0f)] private float snapEpsilonDegrees = 0.05f;

    [Header("Optional")]
    [Tooltip("If true, disables Update work when this GameObject is not active in hierarchy.")]
    [SerializeField] private bool ignoreWhenInactive = true;

    private Transform selfTransform;
    private bool hasTarget;
    /// <summary>
    /// True from SetTarget until the yaw lands within snapEpsilonDegrees; while false, no easing is
    /// done.
    /// </summary>
    private bool isRotating;
    private float targetYaw;
    private Quaternion targetRotation;

    private void Awake()
    {
        selfTransform = transform;

        if (headTracker == null && Camera.main != null)
        {
            headTracker = Camera.main.transform;
        }
    }

    private void OnEnable()
    {
        // Snap straight to the head yaw again on the next update after being re-enabled.
        hasTarget = false;
        isRotating = false;
    }

    private void LateUpdate()
    {
        if (headTracker == null)
        {
            return;
        }

        if (ignoreWhenInactive && !gameObject.activeInHierarchy)
        {
            return;
        }

        // The offset is added after the cached read, so instances with different offsets can share
        // one read.
        float currentHeadYaw = HeadYawFrameCache.GetHeadYaw(headTracker) + yawOffsetDegrees;

        if (!hasTarget)
        {
            SetTarget(currentHeadYaw);
            selfTransform.rotation = targetRotation;
            isRotating = false;
            return;
        }

        // DeltaAngle wraps, so a target of 350 and a head at 10 differ by 20, which is inside the
        // default 25. A head at 30 against a target of 0 picks a new target.
        if (Mathf.Abs(Mathf.DeltaAngle(targetYaw, currentHeadYaw)) > bufferAmount)
        {
            SetTarget(currentHeadYaw);
        }

        if (!isRotating)
        {
            return;
        }

        float currentYaw = selfTransform.eulerAngles.y;

        if (Mathf.Abs(Mathf.DeltaAngle(currentYaw, targetYaw)) <= snapEpsilonDegrees)
        {
            selfTransform.rotation = targetRotation;
            isRotating = false;
            return;
        }

        // t = deltaTime * speed, so 0.016 * 1.5 = 0.024 covers 2.4% of the remaining angle per
        // frame. The yaw only nears the target this way, which is why the snap check above exists.
        float smoothedYaw = Mathf.LerpAngle(currentYaw, targetYaw, Time.deltaTime * speed);
        selfTransform.rotation = Quaternion.Euler(0f, smoothedYaw, 0f);
    }

    /// <summary>
    /// Optional hook if another script wants to explicitly snap/recapture immediately.
    /// </summary>
    public void ForceRefresh()
    {
        if (headTracker == null)
        {
            return;
        }

        float currentHeadYaw = HeadYawFrameCache.GetHeadYaw(headTracker) + yawOffsetDegrees;
        SetTarget(currentHeadYaw);
        selfTransform.rotation = targetRotation;
        isRotating = false;
    }

    private void SetTarget(float yaw)
    {
        targetYaw = yaw;
        targetRotation = Quaternion.Euler(0f, targetYaw, 0f);

        hasTarget = true;
        isRotating = true;
    }

    private static class HeadYawFrameCache
    {
        private static Transform cachedHead;
        private static int cachedFrame = -1;
        private static float cachedYaw;

        public static float GetHeadYaw(Transform head)
        {
            int frame = Time.frameCount;

            // Holds one entry: the head is read again when the frame changes or a different head
            // Transform is passed.
            if (cachedHead != head || cachedFrame != frame)
            {
                cachedHead = head;
                cachedFrame = frame;
                cachedYaw = head.eulerAngles.y;
            }

            return cachedYaw;
        }
    }
}
