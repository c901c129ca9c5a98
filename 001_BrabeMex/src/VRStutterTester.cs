/*
 * Guards the local player's rigidbodies against physics pops by spotting frames where physics
 * steps pile up before a render, or where the unscaled frame time exceeds a threshold. A detection
 * arms a countdown measured in rendered frames. While the countdown is positive, each FixedUpdate
 * clamps linear and angular velocity, lowers maxDepenetrationVelocity and can optionally pull the
 * main body back toward its last rendered position. Once the countdown reaches zero, each
 * FixedUpdate writes back the depenetration limits that Awake captured once. LateUpdate closes
 * each rendered frame by resetting the step counter, decrementing the countdown and recording the
 * body's position.
 */
using UnityEngine;

/// <summary>
/// damps the local player's physics bodies for a few frames whenever rendering appears to lag behind the physics engine
/// </summary>
[DefaultExecutionOrder(10000)]
public class VRStutterTester : MonoBehaviour
{
    [Header("Protected Bodies")]
    [Tooltip("The main player/body Rigidbody.")]
    public Rigidbody playerBody;

    [Tooltip("Additional local-player Rigidbodies to protect, such as physics hands or held-object anchors.")]
    public Rigidbody[] additionalBodies;

    [Header("Detection")]
    [Tooltip("How many FixedUpdates are allowed before the next rendered frame. For VR, start with 1.")]
    public int allowedFixedStepsPerRenderedFrame = 1;

    [Tooltip("If the previous rendered frame took longer than this, enter shock absorber mode next physics step.")]
    public float renderHitchThreshold = 1f / 45f;

    [Tooltip("How many rendered frames to keep protection active after a detected stutter.")]
    public int protectionRenderFrames = 2;

    [Header("Velocity Clamps During Protection")]
    [Tooltip("Maximum horizontal velocity while protection is active.")]
    public float maxHorizontalVelocity = 4.0f;

    [Tooltip("Maximum upward/downward velocity while protection is active.")]
    public float maxVerticalVelocity = 4.0f;

    [Tooltip("Maximum angular velocity while protection is active.")]
    public float maxAngularVelocity = 8.0f;

    [Header("Depenetration Clamp")]
    [Tooltip("Temporary maxDepenetrationVelocity while protection is active. This is often the most important setting for preventing physics pops.")]
    public float protectedMaxDepenetrationVelocity = 1.5f;

    [Tooltip("Restore original maxDepenetrationVelocity values when protection ends.")]
    public bool restoreOriginalDepenetrationVelocity = true;

    [Header("Optional Position Explosion Clamp")]
    [Tooltip("If enabled, clamps the player's body movement from the last rendered frame. Use carefully. This can prevent huge pops, but it is more invasive than velocity/depenetration damping.")]
    public bool clampPlayerBodyPositionExplosion = false;

    [Tooltip("Maximum player body displacement allowed from one rendered frame to the next while protected.")]
    public float maxProtectedBodyDisplacement = 0.12f;

    [Header("Debug")]
    public bool logDetections = false;

    /// <summary>
    /// Counts FixedUpdate calls since the last LateUpdate; with the default limit of 1, the first
    /// step makes it 1, and a second step in the same frame makes it 2 and triggers protection.
    /// </summary>
    private int fixedStepsSinceLastRender = 0;
    /// <summary>
    /// Remaining rendered frames of protection, decremented once per LateUpdate.
    /// </summary>
    private int protectionFramesRemaining = 0;

    private Vector3 lastRenderedPlayerPosition;
    private bool hasLastRenderedPlayerPosition = false;

    private float originalPlayerDepenetrationVelocity;
    /// <summary>
    /// Parallel to additionalBodies by index; slots whose body was null at capture stay 0.
    /// </summary>
    private float[] originalAdditionalDepenetrationVelocities;
    private bool originalsCaptured = false;

    private void Awake()
    {
        // Captures the originals before any protection step can overwrite them; because the
        // capture runs only once, bodies assigned after Awake are not captured.
        CaptureOriginals();

        if (playerBody != null)
        {
            lastRenderedPlayerPosition = playerBody.position;
            hasLastRenderedPlayerPosition = true;
        }
    }

    private void OnEnable()
    {
        // Clears counters so a stale count from before disabling cannot trigger protection
        // straight away.
        fixedStepsSinceLastRender = 0;
        protectionFramesRemaining = 0;
    }

    private void Update()
    {
        // Unscaled time keeps Time.timeScale from hiding or faking hitches; at the default 1/45 s
        // (about 22.2 ms), a 25 ms frame triggers protection.
        if (Time.unscaledDeltaTime > renderHitchThreshold)
        {
            EnterProtection("render hitch");
        }
    }

    private void FixedUpdate()
    {
        fixedStepsSinceLastRender++;

        if (fixedStepsSinceLastRender > allowedFixedStepsPerRenderedFrame)
        {
            // More physics steps than allowed happened before the next render.
            EnterProtection("extra fixed step");
        }

        // Protection is reapplied on every physics step it covers, because the simulation can push
        // velocities back up between steps.
        if (protectionFramesRemaining > 0)
        {
            ApplyProtection();
        }
        else
        {
            // Runs on every unprotected step, so the captured values overwrite any other change to
            // maxDepenetrationVelocity on these bodies.
            RestoreDepenetrationVelocities();
        }
    }

    private void LateUpdate()
    {
        // LateUpdate runs once per rendered frame, after that frame's physics steps, which makes
        // the counter a per-frame step count.
        fixedStepsSinceLastRender = 0;

        if (protectionFramesRemaining > 0)
        {
            // With the default of 2 and a hitch detected in Update, this LateUpdate drops the
            // count to 1, the next frame's physics steps are protected, and that frame's
            // LateUpdate reaches 0.
            protectionFramesRemaining--;
        }

        if (playerBody != null)
        {
            lastRenderedPlayerPosition = playerBody.position;
            hasLastRenderedPlayerPosition = true;
        }
    }

    private void EnterProtection(string reason)
    {
        // Taking the maximum lets repeated detections extend protection without ever shortening a
        // longer countdown already running.
        protectionFramesRemaining = Mathf.Max(protectionFramesRemaining, protectionRenderFrames);

        if (logDetections)
        {
            Debug.Log(
                "VRPhysicsStutterGuard: protection entered due to " + reason + ". " +
                    $"fixedStepsSinceLastRender:{fixedStepsSinceLastRender}, " +
                    $"dt:{(Time.unscaledDeltaTime * 1000.0f):F2}ms",
                this
            );
        }
    }

    private void ApplyProtection()
    {
        // Only the main body is eligible for the position clamp.
        ApplyBodyProtection(playerBody, true);

        if (additionalBodies != null)
        {
            for (int i = 0; i < additionalBodies.Length; i++)
            {
                ApplyBodyProtection(additionalBodies[i], false);
            }
        }
    }

    private void ApplyBodyProtection(Rigidbody body, bool isPlayerBody)
    {
        if (body == null)
        {
            return;
        }

        body.maxDepenetrationVelocity = protectedMaxDepenetrationVelocity;

        ClampVelocity(body);

        if (isPlayerBody && clampPlayerBodyPositionExplosion)
        {
            ClampPlayerBodyPosition(body);
        }
    }

    private void ClampVelocity(Rigidbody body)
    {
        Vector3 velocity = body.linearVelocity;
        // Speed in the XZ plane is scaled down with its direction kept; for example, (3, 4) has
        // magnitude 5, which above 4 becomes (2.4, 3.2).
        Vector2 horizontal = new Vector2(velocity.x, velocity.z);

        if (horizontal.magnitude > maxHorizontalVelocity)
        {
            horizontal = horizontal.normalized * maxHorizontalVelocity;
            velocity.x = horizontal.x;
            velocity.z = horizontal.y;
        }

        // The vertical axis is clamped separately, so total speed can reach about 5.66 when both
        // limits are 4.
        velocity.y = Mathf.Clamp(velocity.y, -maxVerticalVelocity, maxVerticalVelocity);

        body.linearVelocity = velocity;

        if (body.angularVelocity.magnitude > maxAngularVelocity)
        {
            body.angularVelocity = body.angularVelocity.normalized * maxAngularVelocity;
        }
    }

    private void ClampPlayerBodyPosition(Rigidbody body)
    {
        if (!hasLastRenderedPlayerPosition)
        {
            return;
        }

        // Measured from the position recorded at the last LateUpdate, so the limit applies per
        // rendered frame, not per physics step.
        Vector3 displacement = body.position - lastRenderedPlayerPosition;
        if (displacement.magnitude <= maxProtectedBodyDisplacement)
        {
            return;
        }

        // A 0.3 m jump with the default 0.12 m limit puts the body 0.12 m from the last rendered
        // position in the same direction.
        Vector3 clampedPosition = lastRenderedPlayerPosition + displacement.normalized * maxProtectedBodyDisplacement;
        body.position = clampedPosition;

        Vector3 direction = displacement.normalized;
        // Only the velocity component carrying the body further along the jump is removed; inward
        // and sideways motion is kept.
        float outwardVelocity = Vector3.Dot(body.linearVelocity, direction);
        if (outwardVelocity > 0.0f)
        {
            body.linearVelocity -= direction * outwardVelocity;
        }
    }

    private void CaptureOriginals()
    {
        if (originalsCaptured)
        {
            return;
        }

        if (playerBody != null)
        {
            originalPlayerDepenetrationVelocity = playerBody.maxDepenetrationVelocity;
        }

        if (additionalBodies != null)
        {
            originalAdditionalDepenetrationVelocities = new float[additionalBodies.Length];

            for (int i = 0; i < additionalBodies.Length; i++)
            {
                if (additionalBodies[i] != null)
                {
                    originalAdditionalDepenetrationVelocities[i] = additionalBodies[i].maxDepenetrationVelocity;
                }
            }
        }

        originalsCaptured = true;
    }

    private void RestoreDepenetrationVelocities()
    {
        if (!restoreOriginalDepenetrationVelocity || !originalsCaptured)
        {
            return;
        }

        if (playerBody != null)
        {
            playerBody.maxDepenetrationVelocity = originalPlayerDepenetrationVelocity;
        }

        if (additionalBodies != null && originalAdditionalDepenetrationVelocities != null)
        {
            // Using the shorter length keeps indexing in range if additionalBodies was resized
            // after the capture.
            int count = Mathf.Min(additionalBodies.Length, originalAdditionalDepenetrationVelocities.Length);
            for (int i = 0; i < count; i++)
            {
                if (additionalBodies[i] != null)
                {
                    additionalBodies[i].maxDepenetrationVelocity =
                        originalAdditionalDepenetrationVelocities[i];
                }
            }
        }
    }
}
