/*
 * Captures robots that enter a trigger, freezes their physics and pulls them along a waypoint
 * path, then hands them to the furnace. OnEnterTrigger filters by tag and by activeVictims and
 * starts SuckRoutine. That coroutine spins up the vacuum, plays a shrink-and-rebound scale punch
 * and starts MoveAlongPath partway through the rebound. When the robot reaches the second-to-last
 * waypoint, the path also squashes a box. Physics settings are restored and the robot's ID is
 * cleared from activeVictims just before the furnace receives it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BrabeMex.Misc;

public class AlgebraTube : MonoBehaviour
{
    [SerializeField] private AlgebraFurnace furnace;

    [Header("Trigger")]
    [SerializeField] private TriggerDelegateObject triggerCollider;

    [Header("FX")]
    [SerializeField] private ParticleSystem vacuumParticles;

    [Header("Audio")]
    [SerializeField] private AudioSource vacuumLoop;
    [SerializeField] private AudioSource suctionOneShot;

    [Header("Tube Path")]
    [SerializeField] private Transform[] waypoints;

    [Header("Spin-Up")]
    [SerializeField, Min(0f)] private float spinUpSeconds = 1.0f;

    [Header("Robot Scale Punch")]
    [SerializeField] private float scaleDownMultiplier = 0.92f;
    [SerializeField] private float scaleDownSeconds = 0.12f;
    [SerializeField] private float scaleUpSeconds = 0.35f;
    [SerializeField] private LeanTweenType scaleUpEase = LeanTweenType.easeOutElastic;

    [Header("Speed Ramp")]
    [SerializeField, Min(0.01f)] private float firstSegmentSeconds = 0.35f;
    [SerializeField, Min(0.01f)] private float lastSegmentSeconds = 0.06f;
    [Tooltip("0 = start of path, 1 = end. Value is lerp factor between first->last seconds.")]
    [SerializeField] private AnimationCurve speedRamp = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    [Tooltip("When to begin suction during the scale-up (0..1). 0.85 = near the end.")]
    [Range(0f, 1f)]
    [SerializeField] private float suctionStartNormalized = 0.85f;

    [SerializeField] private float segmentSeconds = 0.15f;
    [SerializeField] private LeanTweenType moveEase = LeanTweenType.easeInOutSine;

    [Header("Suction Settings")]
    [SerializeField] private bool snapRotationToPath = true;
    [SerializeField] private bool keepParticlesDuringTravel = true;

    [Header("Second-to-last Waypoint Event")]
    [SerializeField] private Transform boxToAnimate;

    [Tooltip("Box Y scale multiplier for squash down.")]
    [SerializeField] private float boxSquashY = 0.55f;
    [Tooltip("Box Y scale multiplier for stretch up (relative to start).")]
    [SerializeField] private float boxStretchY = 1.18f;

    [SerializeField] private float boxSquashSeconds = 0.10f;
    [SerializeField] private float boxStretchSeconds = 0.14f;
    [SerializeField] private float boxReturnSeconds = 0.10f;

    [SerializeField] private LeanTweenType boxSquashEase = LeanTweenType.easeInCubic;
    [SerializeField] private LeanTweenType boxStretchEase = LeanTweenType.easeOutBack;
    [SerializeField] private LeanTweenType boxReturnEase = LeanTweenType.easeOutCubic;

    /// <summary>
    /// Instance IDs of robots being processed, added before the coroutine starts and removed at its
    /// end. Repeated trigger enters, for example from the same robot's other colliders, are ignored
    /// meanwhile.
    /// </summary>
    private readonly HashSet<int> activeVictims = new HashSet<int>();

    private void Awake()
    {
        triggerCollider.OnTriggerEnterEvent += OnEnterTrigger;
    }

    private void OnEnterTrigger(Collider other)
    {
        // attachedRigidbody maps child colliders to the robot's body; colliders without a
        // rigidbody are ignored.
        Rigidbody victimRb = other.attachedRigidbody;
        if (victimRb == null)
            return;

        GameObject victimObj = victimRb.gameObject;

        if (!victimObj.IsTaggedAs("Robot"))
            return;

        int victimId = victimObj.GetInstanceID();
        if (activeVictims.Contains(victimId))
            return;

        // Checked before the ID is added, so a rejected robot is not left marked as active.
        if (waypoints == null || waypoints.Length < 2)
        {
            Debug.LogWarning(name + ": Need at least 2 waypoints for tube path.");
            return;
        }

        activeVictims.Add(victimId);

        AlgebraRobot victimRobot = victimObj.GetComponent<AlgebraRobot>();
        if (victimRobot != null)
        {
            // The display is detached at once on entry, before the spin-up delay.
            victimRobot.DetatchDisplay();
        }

        StartCoroutine(SuckRoutine(victimRb));
    }

    private IEnumerator SuckRoutine(Rigidbody victimRb)
    {
        Transform victim = victimRb.transform;
        AlgebraRobot victimRobot = victim.GetComponent<AlgebraRobot>();
        Vector3 startScale = victim.localScale;

        // Original physics settings are saved before being overridden and are put back at the end,
        // so the robot leaves with its pre-capture behaviour. Kinematic, discrete and
        // uninterpolated while the transform is driven directly.
        bool hadRb = victimRb != null;
        bool rbWasKinematic = false;
        bool rbUsedGravity = false;
        CollisionDetectionMode rbCdm = CollisionDetectionMode.Continuous;
        RigidbodyInterpolation rbInterp = RigidbodyInterpolation.Interpolate;

        if (hadRb)
        {
            victimRb.linearVelocity = Vector3.zero;
            victimRb.angularVelocity = Vector3.zero;
            rbUsedGravity = victimRb.useGravity;
            rbWasKinematic = victimRb.isKinematic;
            rbCdm = victimRb.collisionDetectionMode;
            rbInterp = victimRb.interpolation;

            victimRb.useGravity = false;
            victimRb.isKinematic = true;

            victimRb.collisionDetectionMode = CollisionDetectionMode.Discrete;
            victimRb.interpolation = RigidbodyInterpolation.None;
        }

        if (vacuumLoop) vacuumLoop.Play();
        if (vacuumParticles) vacuumParticles.Play();

        // Counts frames of deltaTime; a spinUpSeconds of 0 skips the loop without waiting a frame.
        float t = 0f;
        while (t < spinUpSeconds)
        {
            t += Time.deltaTime;
            yield return null;
        }

        if (vacuumParticles && !keepParticlesDuringTravel)
        {
            vacuumParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
        // Stops any running tweens on the robot so the punch starts from the saved scale.
        LeanTween.cancel(victim.gameObject);

        victim.localScale = startScale;

        bool suctionStarted = false;

        // With scale (1,1,1) and 0.92 it shrinks to (0.92,0.92,0.92) over 0.12s, then rebounds to
        // the start scale with the elastic ease.
        LeanTween.scale(victim.gameObject, startScale * scaleDownMultiplier, scaleDownSeconds)
                 .setEase(LeanTweenType.easeInOutSine);
        yield return new WaitForSeconds(scaleDownSeconds);

        float scaleUpElapsed = 0f;

        LeanTween.scale(victim.gameObject, startScale, scaleUpSeconds)
                 .setEase(scaleUpEase);

        bool moveDone = false;
        bool pooledEarly = false;
        // This loop times the rebound itself. Suction fires once normalized reaches
        // suctionStartNormalized; at 0.35s and 0.85 that happens near 0.2975s. The path runs as
        // its own coroutine, so it overlaps the rest of the rebound, and moveDone is set by its
        // callback.
        while (scaleUpElapsed < scaleUpSeconds)
        {
            scaleUpElapsed += Time.deltaTime;
            // The Max keeps the division defined; normalized clamps to 1 on the last pass.
            float normalized = Mathf.Clamp01(scaleUpElapsed / Mathf.Max(0.0001f, scaleUpSeconds));

            if (!suctionStarted && normalized >= suctionStartNormalized)
            {
                suctionStarted = true;
                if (suctionOneShot) suctionOneShot.Play();

                if (victimRobot != null) victimRobot.ReleasePlacedParts();

                StartCoroutine(MoveAlongPathTracked(victim, victimRobot, () => { moveDone = true; }));
            }
            yield return null;
        }

        // Reached if the threshold was never hit, for example when scaleUpSeconds is 0 and the
        // loop never runs. This branch moves the robot without the one-shot sound or
        // ReleasePlacedParts.
        if (!suctionStarted)
        {
            yield return MoveAlongPath(victim, victimRobot);
        }
        else
        {
            yield return new WaitUntil(() => moveDone);
        }

        // Particles stop here whatever keepParticlesDuringTravel is, since travel is over.
        if (vacuumParticles)
        {
            vacuumParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
        if (vacuumLoop)
            vacuumLoop.Stop();

        if (pooledEarly)
        {
            activeVictims.Remove(victim.gameObject.GetInstanceID());
            yield break;
        }

        if (hadRb)
        {
            victimRb.isKinematic = rbWasKinematic;
            victimRb.useGravity = rbUsedGravity;
            victimRb.collisionDetectionMode = rbCdm;
            victimRb.interpolation = rbInterp;
        }

        // The ID is cleared before handing over, so the object can be captured again once reused.
        activeVictims.Remove(victim.gameObject.GetInstanceID());
        furnace.ReturnRobot(victimRobot);
    }

    /// <summary>
    /// Moves the robot to each waypoint in turn. Each segment starts from the robot's current pose,
    /// so the first goes from where it stands to waypoints[1]. Segment time ramps by segT01 =
    /// i/(segCount-1): with 5 waypoints, 4 segments get 0, 1/3, 2/3 and 1, running from
    /// firstSegmentSeconds to lastSegmentSeconds through the curve. A single segment gets segT01 1
    /// and uses lastSegmentSeconds.
    /// </summary>
    private IEnumerator MoveAlongPath(Transform victim, AlgebraRobot victimRobot)
    {
        int segCount = waypoints.Length - 1; 
        int secondToLastWaypointIndex = waypoints.Length - 2;

        bool boxAnimTriggered = false;

        for (int i = 0; i < segCount; i++)
        {
            Transform a = waypoints[i];
            Transform b = waypoints[i + 1];
            // The robot is not moved for a segment with a null end, and the next segment starts
            // from wherever it stands.
            if (a == null || b == null) continue;

            Vector3 fromPos = victim.position;
            Vector3 toPos = b.position;

            Quaternion fromRot = victim.rotation;
            Quaternion toRot = b.rotation;

            float segT01 = segCount <= 1 ? 1f : i / (float)(segCount - 1);
            float rampT = Mathf.Clamp01(speedRamp.Evaluate(segT01));

            float segSeconds = Mathf.Lerp(firstSegmentSeconds, lastSegmentSeconds, rampT);
            // Floor of 0.01s keeps the division below finite.
            segSeconds = Mathf.Max(0.01f, segSeconds);

            float elapsed = 0f;
            while (elapsed < segSeconds)
            {
                elapsed += Time.deltaTime;
                float lt = Mathf.Clamp01(elapsed / segSeconds);
                // A manual eased lerp replaces a tween so each frame can be driven inside the
                // coroutine.
                float e = EaseApprox(lt, moveEase);

                victim.position = Vector3.LerpUnclamped(fromPos, toPos, e);
                victim.rotation = Quaternion.SlerpUnclamped(fromRot, toRot, e);

                yield return null;
            }

            // Snaps to the exact target pose before the next segment reads it as its start.
            victim.position = toPos;
            victim.rotation = toRot;

            if (!boxAnimTriggered)
            {
                // i+1 is the waypoint just reached. With 5 waypoints the box fires on reaching
                // index 3, after segment 2. With 2 waypoints, index 0 is never reached, so the box
                // does not animate.
                int targetSegmentIndex = i + 1;

                if (targetSegmentIndex == secondToLastWaypointIndex)
                {
                    boxAnimTriggered = true;

                    if (boxToAnimate)
                    {
                        StartCoroutine(PlayBoxCartoonYScale(boxToAnimate));
                    }
                    else
                    {
                        Debug.LogWarning(name + ": boxToAnimate is not assigned, so no box animation will play.");
                    }
                }
            }
        }
    }

    private IEnumerator MoveAlongPathTracked(Transform victim, AlgebraRobot victimRobot, System.Action onDone)
    {
        yield return MoveAlongPath(victim, victimRobot);
        onDone?.Invoke();
    }

    /// <summary>
    /// Three phases relative to the box's current scale. A Y of 1 goes 0.55, 1.18, 1 over
    /// 0.10+0.14+0.10 = 0.34s with the defaults. The start is read after the cancel, so a box hit
    /// mid-animation treats its partly squashed scale as the new start.
    /// </summary>
    private IEnumerator PlayBoxCartoonYScale(Transform box)
    {
        LeanTween.cancel(box.gameObject);

        Vector3 start = box.localScale;
        Vector3 squashed = new Vector3(start.x, start.y * boxSquashY, start.z);
        Vector3 stretched = new Vector3(start.x, start.y * boxStretchY, start.z);

        LeanTween.scale(box.gameObject, squashed, boxSquashSeconds).setEase(boxSquashEase);
        yield return new WaitForSeconds(boxSquashSeconds);

        LeanTween.scale(box.gameObject, stretched, boxStretchSeconds).setEase(boxStretchEase);
        yield return new WaitForSeconds(boxStretchSeconds);

        LeanTween.scale(box.gameObject, start, boxReturnSeconds).setEase(boxReturnEase);
        yield return new WaitForSeconds(boxReturnSeconds);
    }

    /// <summary>
    /// Approximates three sine eases for the manual lerp; any other type falls back to linear.
    /// easeInOutSine gives 0.5 at t=0.5 and about 0.146 at t=0.25, since cos(π/4) ≈ 0.7071.
    /// </summary>
    private static float EaseApprox(float t, LeanTweenType ease)
    {
        switch (ease)
        {
            case LeanTweenType.easeInOutSine:
                return -(Mathf.Cos(Mathf.PI * t) - 1f) * 0.5f;
            case LeanTweenType.easeInSine:
                return 1f - Mathf.Cos((t * Mathf.PI) * 0.5f);
            case LeanTweenType.easeOutSine:
                return Mathf.Sin((t * Mathf.PI) * 0.5f);
            default:
                return t; 
        }
    }
}
