using UnityEngine;
using Autohand;
using Autohand.Demo;
using UnityEngine.XR;

/// <summary>
/// Rotates the robot arm around local Z from the right stick's Y while the object is grabbed,
/// keeping it within [minZAngle, maxZAngle].
/// </summary>
public class LegoRobotController : MonoBehaviour
{
    [Header("Target")]
    // SerializeField allows you to assign in editor but keep variable private.
    [SerializeField]
    private Transform robotArmTransform;

    [Header("Rotation")]
    [SerializeField] private float rotateSpeed = 90f;
    [SerializeField] private float inputDeadzone = 0.1f;

    [Header("Limits (Local Z, 0..360)")]
    [SerializeField] private float minZAngle = 260f;
    [SerializeField] private float maxZAngle = 340f;

    [Header("Audio")]
    [SerializeField] private AudioSource robotAudioSource;

    private Grabbable grabComponent;
    private bool isGrabbed;
    private bool setMovementComplete;
    /// <summary>
    /// The angle is kept here instead of being read back each frame, so Euler decomposition from
    /// other axes cannot make it drift.
    /// </summary>
    private float currentZDeg;

    private VXRLHand rightHand => LocalPlayerManager.GetInstance.RotatingHand;

    // Start is called before the first frame update
void Start()
{
    grabComponent = GetComponent<Grabbable>();
    grabComponent.onGrab.AddListener(OnGrab);
    grabComponent.onRelease.AddListener(OnRelease);

    // Track Single-axis rotation around local +Z (0..360).
    currentZDeg = Wrap360(robotArmTransform.localEulerAngles.z);

    if (robotAudioSource != null)
    {
        robotAudioSource.loop = true;
    }
}

    
    private void OnDestroy()
    {
        if (grabComponent != null)
        {
            grabComponent.onGrab.RemoveListener(OnGrab);
            grabComponent.onRelease.RemoveListener(OnRelease);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!isGrabbed) 
        {
            return;
        }

        CheckRotateRobot();

    }

    private void OnGrab(Hand _, Grabbable __)
    {
        isGrabbed = true;
        // Snap turn is turned off while grabbed, so the stick drives the arm instead of turning
        // the player. OnRelease turns it back on.
        LocalPlayerManager.GetInstance.DisablePlayerSnapTurn();
        // Lesson four progress is reported only on the first grab.
        if (!setMovementComplete)
        {
            RoboticsLessonManager.Instance.LessonFourMovementComplete = true;
            RoboticsLessonManager.Instance.CheckLessonFourComplete();
            setMovementComplete = true;
        }

        // Re-sync from actual rotation to avoid contamination from any other axes.
        currentZDeg = Wrap360(robotArmTransform.localEulerAngles.z);
    }

    private void OnRelease(Hand _, Grabbable __)
    {
        isGrabbed = false;
        if (robotAudioSource != null && robotAudioSource.isPlaying)
        {
            robotAudioSource.Stop();
        }
        LocalPlayerManager.GetInstance.EnablePlayerSnapTurn();
    }

    public void CheckRotateRobot()
    {
        Vector2 v = Vector2.zero;
        var devices = rightHand?.ControllerLink?.Devices();
        if (devices == null || devices.Count == 0)
        {
            return;
        }

        if (!devices[0].TryGetFeatureValue(XRHandControllerLink.GetCommon2DAxis(Common2DAxis.primaryAxis), out v))
        {
            return;
        }

        // Deadzone example: with a 0.1 deadzone, a y of 0.05 counts as 0, while a y of -0.3 is
        // used as it is.
        float raw = Mathf.Abs(v.y) < inputDeadzone ? 0f : v.y;
        bool moving = !Mathf.Approximately(raw, 0f);

        // Audio: play while directional input is held.
        if (robotAudioSource != null)
        {
            if (moving && !robotAudioSource.isPlaying)
            {
                robotAudioSource.Play();
            }
            else if (!moving && robotAudioSource.isPlaying)
            {
                robotAudioSource.Stop();
            }
        }

        if (!moving)
        {
            return;
        }

        // Example: full stick at 90°/s and 72 fps gives 1.25° per frame.
        float delta = raw * rotateSpeed * Time.deltaTime;
        float candidate = Wrap360(currentZDeg + delta);

        bool range = minZAngle > maxZAngle; // allowed range wraps past 0/360
        bool cameFromAllowed = AngleInRange(currentZDeg, minZAngle, maxZAngle, range);
        bool candidateInAllowed = AngleInRange(candidate, minZAngle, maxZAngle, range);

        // Case 1: currently inside the allowed range.
        if (cameFromAllowed)
        {
            // When a step would leave the range, it stops on the boundary it is heading toward
            // (max for positive delta, min for negative) and the audio is cut.
            if (!candidateInAllowed)
            {
                // Clamp at the boundary along the rotation direction.
                float clamped = ClampToArcBoundary(currentZDeg, delta, minZAngle, maxZAngle, range);
                ApplyAngle(clamped);

                if (robotAudioSource != null && robotAudioSource.isPlaying)
                {
                    robotAudioSource.Stop();
                }
                return;
            }

            ApplyAngle(candidate);
            return;
        }

        // Case 2: currently outside the allowed range. Only move back toward it.
        float dirToward = DirectionTowardArc(currentZDeg, minZAngle, maxZAngle, range);

        // Only accept the delta if it moves us in the rebound direction.
        if (Mathf.Sign(delta) != Mathf.Sign(dirToward))
        {
            // Wrong way — ignore. Do not move.
            return;
        }

        // Snap to the nearest allowed edge if the move would still leave us
        // outside the range.
        candidate = Wrap360(currentZDeg + Mathf.Sign(dirToward) * Mathf.Abs(delta));
        // A step too small to re-enter the range snaps straight to the nearest boundary. Example:
        // at 350 with range 260–340, any step toward the range lands on 340.
        if (!AngleInRange(candidate, minZAngle, maxZAngle, range))
        {
            float edge = NearestBoundary(currentZDeg, minZAngle, maxZAngle, range);
            ApplyAngle(edge);

            if (robotAudioSource != null && robotAudioSource.isPlaying)
            {
                robotAudioSource.Stop();
            }
            return;
        }

        ApplyAngle(candidate);
    }

    private void ApplyAngle(float zDeg)
    {
        currentZDeg = zDeg;
        Vector3 eul = robotArmTransform.localEulerAngles;
        eul.z = currentZDeg;
        robotArmTransform.localEulerAngles = eul;
    }

    // Returns true if angle `a` lies within the allowed arc [min..max],
    // where `wraps` indicates the range crosses the 0/360 seam.
    private static bool AngleInRange(float a, float min, float max, bool wraps)
    {
        if (!wraps)
        {
            return a >= min && a <= max;
        }

        // Wrapping: allowed region is [min..360] ∪ [0..max].
        return (a >= min || a <= max);
    }

    // Of the two boundaries (min, max), return whichever is closer to `a`
    // along the shortest path (used to snap a candidate back into the range).
    private static float NearestBoundary(float a, float min, float max, bool wraps)
    {
        float dMin = ArcDistance(a, min, wraps);
        float dMax = ArcDistance(a, max, wraps);
        return (dMin <= dMax) ? min : max;
    }

    // Clamp a candidate along the shortest delta toward whichever boundary the
    // rotation is heading toward.
    private static float ClampToArcBoundary(float current, float delta, float min, float max, bool wraps)
    {
        // The non-wrapping case is a plain clamp. Example: current 335 with delta +10 gives 340.
        float target = (delta > 0f) ? max : min;
        // Move toward target without passing it (stop exactly on the boundary).
        if (wraps)
        {
            float stepToTarget = ShortestStep(current, target, Mathf.Abs(delta));
            return Wrap360(current + stepToTarget);
        }
        return Mathf.Clamp(current + delta, min, max);
    }

    // Returns the rotation direction (+1 or -1) that moves `a` back toward
    // the allowed arc [min..max], or 0 when `a` already lies inside it.
    private static float DirectionTowardArc(float a, float min, float max, bool wraps)
    {
        // DeltaAngle picks the shorter way round. Example: from 350 to 340 it gives -10.
        float dMin = SignedShortestDelta(a, min); // signed, in (-180, 180]
        float dMax = SignedShortestDelta(a, max);

        if (!wraps)
        {
            if (a < min) return Mathf.Sign(dMin);
            if (a > max) return Mathf.Sign(dMax);
            return 0f;
        }

        float midOfAllowed = MidpointWrapped(max, min);
        // When wrapping, [max..min] is the excluded gap and is tested as a plain non-wrapping
        // range.
        if (!AngleInRange(a, max, min, false))
        {
            // Outside [max..min]: head toward min along the shorter direction.
            return Mathf.Sign(SignedShortestDelta(a, min));
        }
        // Inside [max..min]: head toward max along the shorter direction.
        return Mathf.Sign(SignedShortestDelta(a, max));
    }

    private static float ArcDistance(float a, float b, bool wraps)
    {
        // Wrap-aware straight-line distance between angles, ignoring the shape
        // of the dead zone (used only to snap back into the range).
        return Mathf.Abs(SignedShortestDelta(a, b));
    }

    private static float ShortestStep(float from, float to, float maxStep)
    {
        float signed = SignedShortestDelta(from, to);
        return Mathf.Clamp(signed, -maxStep, maxStep);
    }

    private static float SignedShortestDelta(float from, float to)
    {
        return Mathf.DeltaAngle(from, to);
    }

    /// <summary>
    /// Example: a=340, b=20 gives 0.
    /// </summary>
    private static float MidpointWrapped(float a, float b)
    {
        float signed = Mathf.DeltaAngle(a, b);
        return Wrap360(a + signed * 0.5f);
    }

    /// <summary>
    /// Maps any angle into [0, 360). Example: -30 becomes 330, and 725 becomes 5.
    /// </summary>
    private static float Wrap360(float deg)
    {
        float x = deg % 360f;
        if (x < 0f) x += 360f;
        return x;
    }
}
