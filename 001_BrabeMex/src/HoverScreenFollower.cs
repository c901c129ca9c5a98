/*
 * Keeps an object hovering near a target transform: a damped spring chases a point offset from the
 * target, with Perlin drift, micro jitter, sine bob and acceleration-driven wobble layered on top.
 * Each LateUpdate derives the target's velocity and acceleration from its movement since the last
 * frame, moves the object, then turns it through ApplyRotation by yaw mode, optional camera
 * facing, motion tilt and rotational wobble. SetTarget, also reached through Initialize, resets
 * that motion history and fires OnSetTarget.
 */
using UnityEngine;

public class HoverScreenFollower : MonoBehaviour
{
    public enum YawMode
    {
        /// <summary>
        /// Yaw is determined by direction from this to target position
        /// </summary>
        FaceTargetPosition,

        /// <summary>
        /// Yaw matches the target transform's forward direction.
        /// </summary>
        MatchTargetForward
    }

    [SerializeField] private Vector3 worldOffset = new Vector3(0f, 1.2f, 0f);

    /// <summary>
    /// With followOnlyX only x is driven by the spring; y is placed at the target's height plus
    /// offset and z at fixedZ, each with the noise layers added.
    /// </summary>
    [Header("Axis Rules")]
    [SerializeField] private bool followOnlyX = true;

    [Header("Follow Spring")]
    [SerializeField] private float springStrength = 45f;
    /// <summary>
    /// With stiffness 45 and damping 12 the unit-mass spring is underdamped (critical damping is
    /// about 2·√45 ≈ 13.4), so it slightly overshoots.
    /// </summary>
    [SerializeField] private float damping = 12f;
    [SerializeField] private float maxSpeed = 6f;

    [Header("Base Rotation")]
    [SerializeField] private bool enableRotation = true;
    [SerializeField] private float rotationSmoothing = 10f;

    /// <summary>
    /// If we're facing our target position instead of just matching the yaw direction of its forward,
    /// should our yaw pitch when the target goes above/below us?
    /// </summary>
    [SerializeField] private bool allowPitchToTarget = true;

    [SerializeField] private float faceCameraSmoothing = 12f;

    [Header("Layer: Bob")]
    [SerializeField] private bool enableBob = true;
    [SerializeField] private float hoverAmplitude = 0.06f;
    [SerializeField] private float hoverFrequency = 1.6f;
    [SerializeField] private float bobAmplitude = 0.03f;
    [SerializeField] private float bobSpeedMultiplier = 0.08f;

    [Header("Layer: Drift (Perlin)")]
    [SerializeField] private bool enableDrift = true;
    [SerializeField] private Vector3 driftAmplitude = new Vector3(0.10f, 0.04f, 0.08f);
    [SerializeField] private float driftFrequency = 0.35f;

    [Header("Layer: Micro Jitter (Perlin)")]
    [SerializeField] private bool enableJitter = true;
    [SerializeField] private Vector3 jitterAmplitude = new Vector3(0.015f, 0.010f, 0.015f);
    [SerializeField] private float jitterFrequency = 5.5f;

    [Header("Layer: Reactive Wobble")]
    [SerializeField] private bool enableWobble = true;
    [SerializeField] private float accelKick = 0.015f;
    [SerializeField] private float wobbleDecay = 6f;
    [SerializeField] private float wobbleMaxOffset = 0.08f;

    [Header("Rotation: Motion Tilt")]
    [SerializeField] private Vector3 maxTiltDegrees = new Vector3(10f, 6f, 14f);

    [Header("Rotation: Wobble")]
    [SerializeField] private float wobbleRotKickStrength = 18f;
    [SerializeField] private Vector3 wobbleMaxRotDegrees = new Vector3(10f, 6f, 16f);

    [Header("LeanTween (optional)")]
    [SerializeField] private bool playSpawnPop = true;
    [SerializeField] private float spawnPopScaleFrom = 0.95f;
    [SerializeField] private float spawnPopDuration = 0.25f;

    public delegate void OnSetTargetDelegate(HoverScreenFollower follower);

    private Vector3 velocity;
    private Vector3 lastTargetPos;
    private Vector3 lastTargetVel;

    private Vector3 wobbleOffset;
    private Vector3 wobbleVel;

    private Vector3 rotWobble;
    private Vector3 rotWobbleVel;

    /// <summary>
    /// Per-instance offsets into Perlin noise so several followers don't move in step.
    /// </summary>
    private float seedA, seedB, seedC;

    [Header("Target")]
    [SerializeField] private Transform target;
    [SerializeField] private float fixedZ;

    [Header("Facing")]
    [SerializeField] private YawMode yawMode;
    [SerializeField] private float yawOffsetDegrees;
    [SerializeField] private bool faceCamera;

    public OnSetTargetDelegate OnSetTarget;

    private void Awake()
    {
        // Detaching keeps the follower in world space, so a parent's motion doesn't add to the
        // spring's.
        transform.parent = null;

        float a = Random.value * 1000f;
        seedA = a + 11.1f;
        seedB = a + 37.7f;
        seedC = a + 91.3f;

        // Starts at spawnPopScaleFrom and eases to full size; cancelling first stops a running
        // tween from fighting it.
        if (playSpawnPop)
        {
            LeanTween.cancel(gameObject);
            transform.localScale = Vector3.one * spawnPopScaleFrom;
            LeanTween.scale(gameObject, Vector3.one, spawnPopDuration).setEaseOutBack();
        }
    }

    public void Initialize(Transform target)
    {
        SetTarget(target);
    }

    public void SetTarget(Transform newTarget)
    {
        target = newTarget;
        if (target != null)
        {
            // Resetting history to the new target's position avoids a velocity and acceleration
            // spike next frame that would kick the wobble and tilt.
            lastTargetPos = target.position;
            lastTargetVel = Vector3.zero;
        }

        // Fires after the target is stored, also when the new target is null.
        OnSetTarget?.Invoke(this);
        
        if (playSpawnPop)
        {
            LeanTween.cancel(gameObject);
            LeanTween.scale(gameObject, Vector3.one * 1.05f, 0.12f).setEaseOutBack()
                .setOnComplete(() => LeanTween.scale(gameObject, Vector3.one, 0.12f).setEaseOutBack());
        }
    }

    private void LateUpdate()
    {
        if (target == null) return;

        Vector3 targetPos = target.position;

        // The 0.0001 floor on deltaTime avoids dividing by zero on a zero-length frame.
        Vector3 targetVel = (targetPos - lastTargetPos) / Mathf.Max(Time.deltaTime, 0.0001f);
        Vector3 targetAccel = (targetVel - lastTargetVel) / Mathf.Max(Time.deltaTime, 0.0001f);

        Vector3 desired = targetPos + worldOffset;

        if (followOnlyX)
        {
            desired.x = targetPos.x + worldOffset.x;
            desired.z = fixedZ;
            // Desired y is the follower's own height, so the spring has no vertical pull here.
            desired.y = transform.position.y;
        }

        Vector3 extraOffset = Vector3.zero;

        if (enableDrift) extraOffset += GetDriftOffset();
        if (enableJitter) extraOffset += GetJitterOffset();
        if (enableBob) extraOffset += GetBobOffset(targetVel.magnitude);
        if (enableWobble) extraOffset += GetWobbleOffset(targetAccel);

        Vector3 pos = transform.position;
        Vector3 toDesired = (desired + extraOffset) - pos;

        // Semi-implicit Euler on a unit-mass spring: from rest with 0.1 m to go, accel is 4.5, and
        // one 1/60 s frame gives 0.075 m/s.
        Vector3 accel = toDesired * springStrength - velocity * damping;
        velocity += accel * Time.deltaTime;

        if (velocity.magnitude > maxSpeed)
            velocity = velocity.normalized * maxSpeed;

        pos += velocity * Time.deltaTime;

        // This overwrites the integrated y and z, so noise on those axes is applied directly
        // without spring smoothing, while x keeps the spring.
        if (followOnlyX)
        {
            float baseY = targetPos.y + worldOffset.y;
            pos.y = baseY + extraOffset.y;
            pos.z = fixedZ + extraOffset.z;
        }

        transform.position = pos;

        ApplyRotation(targetVel, targetAccel);

        lastTargetPos = targetPos;
        lastTargetVel = targetVel;
    }

    private Vector3 GetDriftOffset()
    {
        float t = Time.time * driftFrequency;

        // Perlin noise is about 0..1; subtracting 0.5 centres it, so each axis swings about half
        // its amplitude either way.
        float x = (Mathf.PerlinNoise(seedA, t) - 0.5f);
        float y = (Mathf.PerlinNoise(seedB, t) - 0.5f);
        float z = (Mathf.PerlinNoise(seedC, t) - 0.5f);

        return new Vector3(
            x * driftAmplitude.x,
            y * driftAmplitude.y,
            z * driftAmplitude.z
        );
    }

    private Vector3 GetJitterOffset()
    {
        float t = Time.time * jitterFrequency;

        // The +100, +200 and +300 shifts sample other parts of the noise, so jitter isn't a scaled
        // copy of drift.
        float x = (Mathf.PerlinNoise(seedA, t + 100f) - 0.5f);
        float y = (Mathf.PerlinNoise(seedB, t + 200f) - 0.5f);
        float z = (Mathf.PerlinNoise(seedC, t + 300f) - 0.5f);

        return new Vector3(
            x * jitterAmplitude.x,
            y * jitterAmplitude.y,
            z * jitterAmplitude.z
        );
    }

    private Vector3 GetBobOffset(float targetSpeed)
    {
        float t = Time.time + seedA;

        float hover = Mathf.Sin(t * Mathf.PI * 2f * hoverFrequency) * hoverAmplitude;
        // A second sine at 1.35 times the hover frequency whose height grows with target speed: at
        // 5 m/s with defaults, 0.03 × (1 + 5 × 0.08) = 0.042.
        float bob = Mathf.Sin(t * Mathf.PI * 2f * (hoverFrequency * 1.35f)) * (bobAmplitude * (1f + targetSpeed * bobSpeedMultiplier));

        return new Vector3(0f, hover + bob, 0f);
    }

    private Vector3 GetWobbleOffset(Vector3 targetAccel)
    {
        // The kick points against the target's acceleration, half as strong vertically, with each
        // axis clamped to wobbleMaxOffset.
        Vector3 kick = new Vector3(
            Mathf.Clamp(-targetAccel.x * accelKick, -wobbleMaxOffset, wobbleMaxOffset),
            Mathf.Clamp(-targetAccel.y * accelKick * 0.5f, -wobbleMaxOffset, wobbleMaxOffset),
            Mathf.Clamp(-targetAccel.z * accelKick, -wobbleMaxOffset, wobbleMaxOffset)
        );

        wobbleVel += kick;
        // Removing 1 − e^(−decay·dt) of the velocity each frame gives the same decay per second at
        // any frame rate.
        wobbleVel = Vector3.Lerp(wobbleVel, Vector3.zero, 1f - Mathf.Exp(-wobbleDecay * Time.deltaTime));

        wobbleOffset += wobbleVel * Time.deltaTime;
        // Caps the wobble's total length, not each axis.
        wobbleOffset = Vector3.ClampMagnitude(wobbleOffset, wobbleMaxOffset);

        return wobbleOffset;
    }

    private void ApplyRotation(Vector3 targetVel, Vector3 targetAccel)
    {
        if (!enableRotation && !faceCamera) return;

        Quaternion yawBase = transform.rotation;

        if (target != null)
        {
            if (yawMode == YawMode.MatchTargetForward)
            {
                Vector3 fwd = target.forward;
                fwd.y = 0f;

                // Falls back to world forward when the target faces nearly straight up or down and
                // flattening leaves almost nothing.
                if (fwd.sqrMagnitude < 0.0001f)
                    fwd = Vector3.forward;

                yawBase = Quaternion.LookRotation(fwd.normalized, Vector3.up) * Quaternion.Euler(0f, yawOffsetDegrees, 0f);
            }
            else
            {
                Vector3 toT = target.position - transform.position;

                if (!allowPitchToTarget)
                    toT.y = 0f;

                if (toT.sqrMagnitude < 0.0001f)
                    toT = Vector3.forward;

                yawBase = Quaternion.LookRotation(toT.normalized, Vector3.up) * Quaternion.Euler(0f, yawOffsetDegrees, 0f);
            }
        }

        if (faceCamera && Camera.main != null)
        {
            Vector3 toC = Camera.main.transform.position - transform.position;
            toC.y = 0f; // don't let the wand pitch up and down to face us
            
            if (toC.sqrMagnitude > 0.0001f)
            {
                // Forward is turned along the camera-to-object line, away from the camera, and
                // blended in with the same exponential factor used elsewhere.
                Quaternion camYaw = Quaternion.LookRotation(-toC.normalized, Vector3.up);
                yawBase = Quaternion.Slerp(yawBase, camYaw, 1f - Mathf.Exp(-faceCameraSmoothing * Time.deltaTime));
            }
        }

        if (!enableRotation)
        {
            transform.rotation = yawBase;
            return;
        }

        // Velocity is clamped to ±1 per axis, so full tilt comes at 1 m/s: an x speed of 0.5 gives
        // 3° yaw and -7° roll with the default limits.
        float tiltX = Mathf.Clamp(targetVel.x, -1f, 1f);
        float tiltZ = Mathf.Clamp(targetVel.z, -1f, 1f);

        Vector3 driftRot = Vector3.zero;
        // Uses the same noise samples as positional drift, so sway and drift move together, at
        // most ±0.3 of the wobble limit per axis.
        if (enableDrift)
        {
            float t = Time.time * driftFrequency;
            driftRot = new Vector3(
                (Mathf.PerlinNoise(seedA, t) - 0.5f) * wobbleMaxRotDegrees.x * 0.6f,
                (Mathf.PerlinNoise(seedB, t) - 0.5f) * wobbleMaxRotDegrees.y * 0.6f,
                (Mathf.PerlinNoise(seedC, t) - 0.5f) * wobbleMaxRotDegrees.z * 0.6f
            );
        }

        Vector3 tilt = new Vector3(
            Mathf.Clamp(-tiltZ * maxTiltDegrees.x, -maxTiltDegrees.x, maxTiltDegrees.x),
            Mathf.Clamp(tiltX * maxTiltDegrees.y, -maxTiltDegrees.y, maxTiltDegrees.y),
            Mathf.Clamp(-tiltX * maxTiltDegrees.z, -maxTiltDegrees.z, maxTiltDegrees.z)
        );

        if (enableWobble)
        {
            Vector3 rotKick = new Vector3(
                Mathf.Clamp(-targetAccel.z * accelKick * wobbleRotKickStrength, -wobbleMaxRotDegrees.x, wobbleMaxRotDegrees.x),
                Mathf.Clamp( targetAccel.x * accelKick * wobbleRotKickStrength, -wobbleMaxRotDegrees.y, wobbleMaxRotDegrees.y),
                Mathf.Clamp(-targetAccel.x * accelKick * wobbleRotKickStrength, -wobbleMaxRotDegrees.z, wobbleMaxRotDegrees.z)
            );

            rotWobbleVel += rotKick * Time.deltaTime;
            rotWobbleVel = Vector3.Lerp(rotWobbleVel, Vector3.zero, 1f - Mathf.Exp(-wobbleDecay * Time.deltaTime));

            rotWobble += rotWobbleVel;

            rotWobble = new Vector3(
                Mathf.Clamp(rotWobble.x, -wobbleMaxRotDegrees.x, wobbleMaxRotDegrees.x),
                Mathf.Clamp(rotWobble.y, -wobbleMaxRotDegrees.y, wobbleMaxRotDegrees.y),
                Mathf.Clamp(rotWobble.z, -wobbleMaxRotDegrees.z, wobbleMaxRotDegrees.z)
            );
        }
        else
        {
            // Cleared when wobble is off, so turning it back on starts from rest.
            rotWobble = Vector3.zero;
            rotWobbleVel = Vector3.zero;
        }

        Quaternion addRot = Quaternion.Euler(tilt + driftRot + rotWobble);
        Quaternion targetRot = yawBase * addRot;

        // At 10 per second and a 1/60 s frame, about 15% of the gap to the target rotation closes
        // each frame.
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, 1f - Mathf.Exp(-rotationSmoothing * Time.deltaTime));
    }
}
