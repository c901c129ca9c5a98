/*
 * Animates a rigged face's eyes every frame: the eyelids close and reopen at random intervals, and
 * the eyeballs make short random glances away from a rest pose and back. Init records the current
 * lid and eyeball rotations as the open and rest poses, and it derives the closed lid poses from
 * them. Update counts time to start the Blink coroutine and drives UpdateSaccades. The transforms
 * come either from the Inspector or from a search by bone name in AutoFindReferences, which reruns
 * Init once the four required transforms are found. The bottom lids are optional throughout.
 */
using System.Collections;
using UnityEngine;


public class EyeBlink : MonoBehaviour

{
    public Transform leftEyeLidTop;

    public Transform rightEyeLidTop;

    public Transform leftEyeLidBottom;

    public Transform rightEyeLidBottom;

    public Transform leftEye;

    public Transform rightEye;

    public float openAngle;
    /// <summary>
    /// Total lid swing in degrees about local z. When both bottom lids exist it is split two thirds
    /// to the top lids and one third to the bottom lids, so 45 gives 30 and 15.
    /// </summary>
    public float closedAngle = 45.0f;

    public float blinkSpeed = 5.0f;

    /// <summary>
    /// Each blink picks its speed from this range, and t grows by deltaTime times that speed in
    /// each phase. At a speed of 5 and 60 fps, closing takes about 12 frames, roughly 0.2 s, and
    /// opening takes as long.
    /// </summary>
    public float minBlinkSpeed = 4.5f;
    public float maxBlinkSpeed = 5.5f;


    /// <summary>
    /// Seconds since the last blink finished. It keeps counting during a blink and is reset to zero
    /// only once the lids are fully open again.
    /// </summary>
    private float blinkTimer;

    private float blinkInterval;

    /// <summary>
    /// Stops Update from starting a second Blink coroutine while one is still running.
    /// </summary>
    private bool isBlinking;

    private Quaternion leftEyeOpenRot;

    private Quaternion rightEyeOpenRot;

    private Quaternion leftEyeClosedRot;

    private Quaternion rightEyeClosedRot;

    private Quaternion leftEyeBottomOpenRot;

    private Quaternion rightEyeBottomOpenRot;

    private Quaternion leftEyeBottomClosedRot;

    private Quaternion rightEyeBottomClosedRot;

    /// <summary>
    /// Eyeball rotations captured in Init; every saccade target is applied relative to these rest
    /// poses.
    /// </summary>
    private Quaternion leftEyeStartRotation;

    private Quaternion rightEyeStartRotation;

    /// <summary>
    /// Saccade target in degrees: x becomes pitch after scaling by scaleVerticalRotation, y becomes
    /// yaw and is negated for the right eye, and zero means looking straight ahead.
    /// </summary>
    private Vector2 saccadeTarget = new Vector2();

    private Vector2 prevSaccadeTarget = new Vector2();

    /// <summary>
    /// Seconds until the next saccade is chosen. Starting at 1 makes the first glance come about a
    /// second after Update starts running.
    /// </summary>
    private float saccadeDelay = 1.0f;

    private float saccadeDuration = 0.5f;

    /// <summary>
    /// Fraction of the current saccade already done. Starting at 1 holds the eyes at the rest pose
    /// until the first target is picked.
    /// </summary>
    private float saccadeProgress = 1.0f;

    public float maxSaccadeMagnitude = 15.0f;
    public float minSaccadeMagnitude;

    private float minSaccadeDuration = 0.1f;

    private float maxSaccadeDuration = 0.5f;

    public float minSaccadeDelay = 2.0f;
    public float maxSaccadeDelay = 5.0f;

    public float scaleVerticalRotation = 0.33f;

    /// <summary>
    /// A uniform roll above this value sends the eyes back to centre. With 0.6 there is a 40%
    /// chance of looking forward and a 60% chance of a new offset.
    /// </summary>
    public float lookForwardThreshold = 0.6f;

    private void Start()
    {
        Init();
    }

    /// <summary>
    /// Must run after the transforms are set and while the lids are open and the eyes centred,
    /// because the current local rotations become the open and rest poses.
    /// </summary>
    private void Init()
    {
        leftEyeOpenRot = leftEyeLidTop.localRotation;
        rightEyeOpenRot = rightEyeLidTop.localRotation;

        float leftAngle = closedAngle;
        float rightAngle = closedAngle;

        // Without both bottom lids, the top lids take the whole closedAngle. With them, the top
        // lids get two thirds added to z and the bottom lids one third subtracted from z, so the
        // two sets turn in opposite directions.
        if (leftEyeLidBottom != null && rightEyeLidBottom != null)
        {
            leftEyeBottomOpenRot = leftEyeLidBottom.localRotation;
            rightEyeBottomOpenRot = rightEyeLidBottom.localRotation;
            leftAngle *= 0.6666667f;
            rightAngle *= 0.33333334f;
            leftEyeBottomClosedRot = Quaternion.Euler(leftEyeLidBottom.localEulerAngles.x, leftEyeLidBottom.localEulerAngles.y,
                                                   leftEyeLidBottom.localEulerAngles.z - rightAngle);
            rightEyeBottomClosedRot = Quaternion.Euler(rightEyeLidBottom.localEulerAngles.x, rightEyeLidBottom.localEulerAngles.y,
                                                   rightEyeLidBottom.localEulerAngles.z - rightAngle);
        }

        leftEyeClosedRot = Quaternion.Euler(leftEyeLidTop.localEulerAngles.x, leftEyeLidTop.localEulerAngles.y,
                                            leftEyeLidTop.localEulerAngles.z + leftAngle);
        rightEyeClosedRot = Quaternion.Euler(rightEyeLidTop.localEulerAngles.x, rightEyeLidTop.localEulerAngles.y,
                                             rightEyeLidTop.localEulerAngles.z + leftAngle);

        // The int overload of Random.Range excludes its maximum, so the next blink waits a whole 2
        // to 8 seconds.
        blinkInterval = Random.Range(2, 9);
        isBlinking = false;

        saccadeTarget = Vector2.zero;
        leftEyeStartRotation = leftEye.localRotation;
        rightEyeStartRotation = rightEye.localRotation;

    }

    private void Update()
    {
        // Only the bottom lids are optional; the top lids and eyeballs must all be set before
        // anything animates.
        if (leftEyeLidTop == null || rightEyeLidTop == null || leftEye == null || rightEye == null)
        {
            return;
        }

        blinkTimer += Time.deltaTime;

        if (blinkTimer >= blinkInterval && !isBlinking)
        {
            StartCoroutine(Blink());

            // The next interval is picked as soon as a blink starts, but it is compared against
            // blinkTimer, which Blink resets only at its end.
            blinkInterval = Random.Range(2, 9);
        }

        UpdateSaccades();
    }


    /// <summary>
    /// Closes and then reopens the lids in two phases, each running t from 0 to 1. Because t is
    /// advanced after each yield, the first frame of each phase shows that phase's starting pose.
    /// </summary>
    private IEnumerator Blink()
    {
        isBlinking = true;

        float currentBlinkSpeed = Random.Range(minBlinkSpeed, maxBlinkSpeed);

        float t = 0f;

        while (t < 1f)
        {
            leftEyeLidTop.localRotation = Quaternion.Lerp(leftEyeOpenRot, leftEyeClosedRot, t);
            rightEyeLidTop.localRotation = Quaternion.Lerp(rightEyeOpenRot, rightEyeClosedRot, t);

            if (leftEyeLidBottom != null && rightEyeLidBottom != null)
            {
                leftEyeLidBottom.localRotation = Quaternion.Lerp(leftEyeBottomOpenRot, leftEyeBottomClosedRot, t);
                rightEyeLidBottom.localRotation = Quaternion.Lerp(rightEyeBottomOpenRot, rightEyeBottomClosedRot, t);
            }

            yield return null;

            t += Time.deltaTime * currentBlinkSpeed;
        }

        // The opening phase begins exactly at the closed pose, so the lids stay closed for one
        // extra frame between the phases.
        t = 0f;

        while (t < 1f)
        {
            leftEyeLidTop.localRotation = Quaternion.Lerp(leftEyeClosedRot, leftEyeOpenRot, t);
            rightEyeLidTop.localRotation = Quaternion.Lerp(rightEyeClosedRot, rightEyeOpenRot, t);

            if (leftEyeLidBottom != null && rightEyeLidBottom != null)
            {
                leftEyeLidBottom.localRotation = Quaternion.Lerp(leftEyeBottomClosedRot, leftEyeBottomOpenRot, t);
                rightEyeLidBottom.localRotation = Quaternion.Lerp(rightEyeBottomClosedRot, rightEyeBottomOpenRot, t);
            }

            yield return null;

            t += Time.deltaTime * currentBlinkSpeed;
        }

        isBlinking = false;
        blinkTimer = 0f;

    }

    /// <summary>
    /// Counts down saccadeDelay each frame. When it runs out, a new target, duration and delay are
    /// chosen and progress restarts. The eyes then ease toward the target until progress reaches 1
    /// and are held exactly on it afterwards.
    /// </summary>
    protected void UpdateSaccades()
    {
        saccadeDelay -= Time.deltaTime;

        if (saccadeDelay < 0.0f)
        {
            if (Random.Range(0.0f, 1.0f) > lookForwardThreshold)
            {
                saccadeTarget = Vector2.zero;
            }
            else
            {
                // Each case puts the random magnitude on one axis and 1 minus or plus its absolute
                // value on the other. For example, case 0 with magnitude 10 gives (-9, 10): the
                // left eye gets pitch -2.97 and yaw 10, and the right eye yaw -10.
                int index = Random.Range(0, 4);
                float magnitude = Random.Range(minSaccadeMagnitude, maxSaccadeMagnitude);
                switch (index)
                {
                    case 0:
                        saccadeTarget = new Vector2(1.0f - Mathf.Abs(magnitude), magnitude);
                        break;
                    case 1:
                        saccadeTarget = new Vector2(-1.0f + Mathf.Abs(magnitude), magnitude);
                        break;
                    case 2:
                        saccadeTarget = new Vector2(magnitude, 1.0f - Mathf.Abs(magnitude));
                        break;
                    default:
                        saccadeTarget = new Vector2(magnitude, -1.0f + Mathf.Abs(magnitude));
                        break;
                }
            }

            // Duration is 0.1 to 0.5 s and the next delay is 2 to 5 s by default. The delay counts
            // from this moment, not from the end of the movement.
            saccadeDuration = UnityEngine.Random.Range(minSaccadeDuration, maxSaccadeDuration);
            saccadeProgress = 0.0f;
            saccadeDelay = UnityEngine.Random.Range(minSaccadeDelay, maxSaccadeDelay);
        }

        if (saccadeProgress < 1.0f)
        {
            // Base step is the share of the duration that this frame covers, e.g. 0.0167 s over
            // 0.5 s gives 0.033.
            float deltaProgress = Time.deltaTime / saccadeDuration;

            // Simulate acceleration and deceleration using a parabolic curve.
            // A quick rotation to target, slows down as it gets closer to 
            // avoid overshoot
            float speedCorrection = (1.5f - 3.0f * Mathf.Pow(saccadeProgress - 0.5f, 2.0f));

            // The factor is 0.75 at progress 0 and at 1, and peaks at 1.5 at progress 0.5.
            saccadeProgress += deltaProgress * speedCorrection;

            Quaternion saccadeTargetQuatL = leftEyeStartRotation * Quaternion.Euler(saccadeTarget.x * scaleVerticalRotation, saccadeTarget.y, 0.0f);
            Quaternion saccadeTargetQuatR = rightEyeStartRotation * Quaternion.Euler(saccadeTarget.x * scaleVerticalRotation, -saccadeTarget.y, 0.0f);

            // Lerp blends from the eye's current rotation rather than the rest pose, with progress
            // as the weight, so the eye closes on the target faster than progress alone suggests.
            // Quaternion.Lerp clamps the weight at 1.
            leftEye.localRotation = Quaternion.Lerp(leftEye.localRotation, saccadeTargetQuatL, saccadeProgress);
            rightEye.localRotation = Quaternion.Lerp(rightEye.localRotation, saccadeTargetQuatR, saccadeProgress);
        }
        else
        {
            // Once progress reaches 1, the eyes are set exactly on the target every frame, closing
            // any gap left by the blended approach.
            leftEye.localRotation = leftEyeStartRotation * Quaternion.Euler(saccadeTarget.x * scaleVerticalRotation, saccadeTarget.y, 0.0f);
            rightEye.localRotation = rightEyeStartRotation * Quaternion.Euler(saccadeTarget.x * scaleVerticalRotation, -saccadeTarget.y, 0.0f);
        }

    }

    /// <summary>
    /// Looks up the exact bone names below under root. A missing top lid or eyeball logs an error,
    /// while a missing bottom lid logs only a warning because the animation runs without the bottom
    /// lids.
    /// </summary>
    public void AutoFindReferences(GameObject root)
    {

        leftEyeLidTop = FindChildWithName(root, "QuickRigCharacter_EyeLid_L")?.transform;
        if (leftEyeLidTop == null)
        {
            Debug.LogError("Left eyelid not found");
        }

        rightEyeLidTop = FindChildWithName(root, "QuickRigCharacter_EyeLid_R")?.transform;
        if (rightEyeLidTop == null)
        {
            Debug.LogError("Right eyelid not found");
        }

        leftEye = FindChildWithName(root, "QuickRigCharacter_Eyeball_L")?.transform;
        if (leftEye == null)
        {
            Debug.LogError("Left eye not found");
        }

        rightEye = FindChildWithName(root, "QuickRigCharacter_Eyeball_R")?.transform;
        if (rightEye == null)
        {
            Debug.LogError("Right eye not found");
        }


        leftEyeLidBottom = FindChildWithName(root, "QuickRigCharacter_EyeLid_Bottom_L")?.transform;
        if (leftEyeLidBottom == null)
        {
            Debug.LogWarning("Left bottom eyelid not found");
        }

        rightEyeLidBottom = FindChildWithName(root, "QuickRigCharacter_EyeLid_Bottom_R")?.transform;
        if (rightEyeLidBottom == null)
        {
            Debug.LogWarning("Right bottom eyelid not found");
        }

        // Init runs only when all four required transforms were found, and it recaptures the poses
        // from the newly assigned bones.
        if (leftEyeLidTop != null && rightEyeLidTop != null && leftEye != null && rightEye != null)
        {
            Init();
        }
    }

    /// <summary>
    /// Depth-first, pre-order search that checks root itself first. It returns the first exact,
    /// case-sensitive name match, or null if nothing in the subtree matches.
    /// </summary>
    public GameObject FindChildWithName(GameObject root, string name)
    {
        if (root.name == name)
            return root;

        foreach (Transform child in root.transform)
        {
            GameObject result = FindChildWithName(child.gameObject, name);
            if (result != null)
                return result;
        }

        return null;
    }

}
