/*
 * Moves bodies along a straight conveyor in a networked Unity scene, and drives the belt's
 * scrolling texture and its audio. Dynamic rigidbodies are collected from this object's collision
 * callbacks and pushed with clamped forces, but only when a contact normal lies close to the
 * belt's up axis. Kinematic robots are collected from an external trigger's enter and exit events
 * and moved with MovePosition, and only on the master client. Update turns changes of isOn into
 * audio cues and a ramped texture scroll. The target speed starts from beltSpeed, which the
 * base-speed and multiplier setters recompute, and a ConveyorRider on a body can scale it or zero
 * it.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using BrabeMex.Misc;
using NaughtyAttributes;

[DisallowMultipleComponent]
public class ConveyorBeltPhysics : MonoBehaviour
{
    // -----------------------------
    // Motion
    // -----------------------------
    [Header("Belt Motion")]
    [SerializeField] private float beltSpeed = 1.5f;

    /// <summary>
    /// Serves two roles: for kinematic riders it is the speed change per second, and for dynamic
    /// riders it is the gain that turns speed error into acceleration in ApplyBelt.
    /// </summary>
    [Tooltip("How quickly riders accelerate toward beltSpeed (both dynamic + kinematic).")]
    [SerializeField] private float accel = 25f;

    [Tooltip("Max force applied to dynamic rigidbodies.")]
    [SerializeField] private float maxForce = 250f;
    
    /// <summary>
    /// Only read through RecomputeBeltSpeed, which overwrites beltSpeed with baseBeltSpeed times
    /// this value.
    /// </summary>
    [SerializeField, ReadOnly] private float speedMultiplier = 1f;
    
    /// <summary>
    /// Compared with the absolute dot of the best contact normal and the up axis. A normal lying
    /// flat against a side wall gives 0 and is rejected, while a normal straight up gives 1 and is
    /// accepted.
    /// </summary>
    [Range(0f, 1f)] [SerializeField] private float minUpNormalDot = 0.35f;

    [SerializeField] private bool useBeltUp = true;

    // -----------------------------
    // Path (straight)
    // -----------------------------
    [Header("Path (straight belt)")]
    [SerializeField] private Transform startPoint;
    [SerializeField] private Transform endPoint;

    // -----------------------------
    // Robot queue / spacing (traffic)
    // -----------------------------
    [Header("Traffic (for agents only)")]
    [SerializeField] private float minAgentSpacing = 1.25f;
    [SerializeField, ReadOnly] private float baseBeltSpeed;

    // -----------------------------
    // Contact filtering (DYNAMIC ONLY)
    // -----------------------------
    [Header("Contact Filtering (dynamic only)")]
    [SerializeField] private TriggerDelegateObject trigger; // kinematic driver still uses this
    /// <summary>
    /// Seconds after switching on before the running loop audio starts, which leaves time for the
    /// startup clip.
    /// </summary>
    [SerializeField] private float loopStartDelay = 2.5f;
    
    // -----------------------------
    // Belt visual scroll (Shader Graph / URP Lit)
    // -----------------------------
    [Header("Belt Visual Scroll")]
    [SerializeField] private Material beltMaterial;
    [SerializeField] private string textureProperty = "_BaseMap"; // rename if needed
    [SerializeField] private float fullScrollSpeedY = 0.75f; // scroll units/sec when fully ON
    /// <summary>
    /// The ramp rate is |fullScrollSpeedY| / scrollRampSeconds, so 0.75 / 0.6 gives 1.25 scroll
    /// units per second squared.
    /// </summary>
    [SerializeField] private float scrollRampSeconds = 0.6f; // accel to full scroll when turning on
    [SerializeField] private bool wrapOffset = true;
    
    // -----------------------------
    // Belt Audio
    // -----------------------------
    [Header("Belt Audio")]
    [SerializeField] private AudioSource startupAudio;
    [SerializeField] private AudioSource runningLoopAudio;
    [SerializeField] private AudioSource shutdownAudio;

    private float loopStartTimer;

    private float currentScrollSpeedY; // smoothed
    private float currentYOffset;      // accumulated
    private float baseYOffset;         // from material
    /// <summary>
    /// The previous frame's isOn, which Update uses to detect OFF to ON and ON to OFF edges.
    /// </summary>
    private bool wasOn;
    private bool pendingLoopStart;

    // -----------------------------
// Debug
// -----------------------------
[Header("Debug")]
[SerializeField] private bool debugLogs = false;
[SerializeField] private bool debugLogsEveryFixedUpdate = false;

// -----------------------------
    // State & Tracking (full)
    // -----------------------------
    public bool isOn = false;
    private readonly HashSet<Rigidbody> dynamicOnBelt = new HashSet<Rigidbody>();
    /// <summary>
    /// The largest contact up-dot reported for each body since the last FixedUpdate. Collision
    /// callbacks fill it after a physics step, and the next FixedUpdate reads it and clears it, so
    /// a body gets pushed only if it reported a collision in the preceding step.
    /// </summary>
    private readonly Dictionary<Rigidbody, float> bestUpDotThisStep = new Dictionary<Rigidbody, float>();

    // Kinematic crowds
    private readonly HashSet<Rigidbody> kinematicOnBelt = new HashSet<Rigidbody>();
    /// <summary>
    /// Keyed by GetStableRobotId. A robot with several colliders raises one trigger event per
    /// collider, so only the first enter and the last exit change tracking.
    /// </summary>
    private readonly Dictionary<int, int> robotInsideCounts = new Dictionary<int, int>();
    public event System.Action<AlgebraRobot> OnRobotEnteredBelt;
    public event System.Action<AlgebraRobot> OnRobotExitedBelt;

    // Smooth response per-robot (TARGET SPEED already multiplier-scaled)
    private readonly Dictionary<Rigidbody, float> kinematicAlongSpeed = new Dictionary<Rigidbody, float>();

    // Temp lists to avoid HashSet modification while iterating
    private readonly List<Rigidbody> _kinematicIter = new List<Rigidbody>(32);
    /// <summary>
    /// Snapshots let FixedUpdate iterate while _toRemove collects destroyed entries to drop after
    /// both loops.
    /// </summary>
    private readonly List<Rigidbody> _dynamicIter = new List<Rigidbody>(64);
    private readonly List<Rigidbody> _toRemove = new List<Rigidbody>(16);

    // Registered agentized bots only (no manager structure)
    private readonly List<RobotConveyorAgent> agents = new List<RobotConveyorAgent>();

    public float BeltSpeed => beltSpeed;
    public float BaseBeltSpeed => baseBeltSpeed;
    public float SpeedMultiplier => speedMultiplier;
    public float MinAgentSpacing => minAgentSpacing;

    /// <summary>
    /// The unit vector from startPoint to endPoint. If either point is missing, or the two are
    /// within 0.01 units of each other, it falls back to the object's local right axis.
    /// </summary>
    public Vector3 Direction
    {
        get
        {
            if (startPoint == null || endPoint == null) return transform.right.normalized;

            var dir = (endPoint.position - startPoint.position);
            if (dir.sqrMagnitude < 0.0001f) return transform.right.normalized;

            return dir.normalized;
        }
    }

    private void Awake()
    {
        if (debugLogs)
        {
            if (startPoint == null) Debug.LogError($"[ConveyorBeltPhysics] startPoint is NULL on {name}");
            if (endPoint == null) Debug.LogError($"[ConveyorBeltPhysics] endPoint is NULL on {name}");
            if (beltSpeed == 0f) Debug.LogError($"[ConveyorBeltPhysics] beltSpeed is 0 on {name} (nothing will move)");
            if (accel <= 0f) Debug.LogError($"[ConveyorBeltPhysics] accel <= 0 on {name} (nothing will accelerate)");
            if (maxForce <= 0f) Debug.LogError($"[ConveyorBeltPhysics] maxForce <= 0 on {name} (force capped to 0)");
            // These checks only run when debugLogs is set, and they only log: none of them stops
            // the component.
            if (trigger == null) Debug.LogError($"[ConveyorBeltPhysics] TriggerDelegateObject is NULL on {name}. Kinematic robots won't be detected.");
        }
        
        // Cache base offset so wrapping doesn't drift
        if (beltMaterial != null && beltMaterial.HasProperty(textureProperty))
        {
            baseYOffset = beltMaterial.GetTextureOffset(textureProperty).y;
            currentYOffset = baseYOffset;
        }

        // Initialize edge detector so Update() can fire on the NEXT toggle only
        wasOn = isOn;
    }

    // ---------------------------------
    // Kinematic trigger driver (FULL)
    // ---------------------------------
    private void OnEnable()
    {
        if (trigger != null)
        {
            trigger.OnTriggerEnterEvent += OnBeltTriggerEnterForKinematic;
            trigger.OnTriggerExitEvent  += OnBeltTriggerExitForKinematic;
        }
    }

    private void OnDisable()
    {
        if (trigger != null)
        {
            trigger.OnTriggerEnterEvent -= OnBeltTriggerEnterForKinematic;
            trigger.OnTriggerExitEvent  -= OnBeltTriggerExitForKinematic;
        }

        dynamicOnBelt.Clear();
        bestUpDotThisStep.Clear();

        kinematicOnBelt.Clear();
        robotInsideCounts.Clear();
        kinematicAlongSpeed.Clear();
    }

    // ---------------------------------
    // Dynamic detection (FULL)
    // ---------------------------------
    private void OnCollisionEnter(Collision collision) => TryTrackDynamicCollision(collision);
    private void OnCollisionStay(Collision collision)  => TryTrackDynamicCollision(collision);

    /// <summary>
    /// Drops the body as soon as one collision exit is received.
    /// </summary>
    private void OnCollisionExit(Collision collision)
    {
        var rb = collision?.rigidbody;
        if (rb == null) return;

        dynamicOnBelt.Remove(rb);
        bestUpDotThisStep.Remove(rb);
    }

    /// <summary>
    /// Ignores collisions without a rigidbody and kinematic bodies. The master client tracks all
    /// other bodies, while other clients track only bodies tagged HandPlayer.
    /// </summary>
    private void TryTrackDynamicCollision(Collision collision)
    {
        if (collision == null) return;

        var rb = collision.rigidbody;
        if (rb == null) return;

        if (rb.isKinematic) return;

        if (!PhotonNetwork.IsMasterClient && !rb.gameObject.CompareTag("HandPlayer")) return;
        
        dynamicOnBelt.Add(rb);

        var beltUp = (useBeltUp ? transform.up : Vector3.up);
        float bestDot = -1f;

        // The absolute value makes a normal pointing down count the same as one pointing up, since
        // the sign depends on which collider reports the contact.
        for (int i = 0; i < collision.contactCount; i++)
        {
            var cp = collision.GetContact(i);
            float d = Mathf.Abs(Vector3.Dot(cp.normal, beltUp));
            if (d > bestDot) bestDot = d;
        }

        // Several callbacks in one step, such as from multiple colliders, are merged by keeping
        // the best dot.
        if (bestUpDotThisStep.TryGetValue(rb, out var prev))
            bestUpDotThisStep[rb] = Mathf.Max(prev, bestDot);
        else
            bestUpDotThisStep.Add(rb, bestDot);
    }

    // ---------------------------------
    // Kinematic detection (FULL)
    // ---------------------------------
    private void OnBeltTriggerEnterForKinematic(Collider other)
    {
        var rb = other ? other.attachedRigidbody : null;
        if (!rb) return;
        if (!rb.isKinematic) return;
        
        if (!rb.gameObject.IsTaggedAs("Robot")) return;
        if (!rb.gameObject.TryGetComponent<AlgebraRobot>(out var robot)) return;

        int id = GetStableRobotId(rb.gameObject);

        robotInsideCounts.TryGetValue(id, out int count);
        count++;
        robotInsideCounts[id] = count;

        if (count != 1) return;

        kinematicOnBelt.Add(rb);
        if (!kinematicAlongSpeed.ContainsKey(rb))
            kinematicAlongSpeed.Add(rb, 0f);
        
        OnRobotEnteredBelt?.Invoke(robot);
    }

    private void OnBeltTriggerExitForKinematic(Collider other)
    {
        var rb = other ? other.attachedRigidbody : null;
        if (!rb) return;
        if (!rb.isKinematic) return;
        
        if (!rb.gameObject.IsTaggedAs("Robot")) return;
        if (!rb.gameObject.TryGetComponent<AlgebraRobot>(out var robot)) return;

        int id = GetStableRobotId(rb.gameObject);

        // Exits with no recorded enter are ignored. The robot is removed and OnRobotExitedBelt is
        // raised only when the count reaches 0.
        if (!robotInsideCounts.TryGetValue(id, out int count)) return;

        count--;
        if (count <= 0)
        {
            robotInsideCounts.Remove(id);
            kinematicOnBelt.Remove(rb);
            kinematicAlongSpeed.Remove(rb);
            OnRobotExitedBelt?.Invoke(robot);
            return;
        }

        robotInsideCounts[id] = count;
    }

    /// <summary>
    /// Prefers the PhotonView's ViewID and treats 0 as unassigned, in which case it falls back to
    /// the GameObject's instance ID.
    /// </summary>
    private int GetStableRobotId(GameObject go)
    {
        var pv = go.GetComponent<PhotonView>();
        return (pv != null && pv.ViewID != 0) ? pv.ViewID : go.GetInstanceID();
    }

    /// <summary>
    /// Clears the caller's list and refills it, skipping destroyed bodies and bodies without an
    /// AlgebraRobot.
    /// </summary>
    public void GetRobotsOnBeltNonAlloc(List<AlgebraRobot> results)
    {
        results.Clear();
        foreach (var rb in kinematicOnBelt)
            if (rb && rb.TryGetComponent<AlgebraRobot>(out var r))
                results.Add(r);
    }

    // ---------------------------------
    // Agent registry
    // ---------------------------------
    public void RegisterAgent(RobotConveyorAgent agent)
    {
        // Duplicates and null are ignored.
        if (agent != null && !agents.Contains(agent)) agents.Add(agent);
    }

    public void UnregisterAgent(RobotConveyorAgent agent)
    {
        if (agent != null) agents.Remove(agent);
    }

    /// <summary>
    /// The signed distance along Direction from startPoint. For example, with start at (0,0,0), end
    /// at (10,0,0) and position (3,2,0), it returns 3. It returns 0 when startPoint is missing.
    /// </summary>
    public float GetS(Vector3 worldPos)
    {
        if (startPoint == null) return 0f;
        return Vector3.Dot(worldPos - startPoint.position, Direction);
    }

    /// <summary>
    /// A linear scan that returns the agent with the smallest positive distance ahead. Agents at
    /// the same position or behind are skipped, and null is returned if none is ahead.
    /// </summary>
    public RobotConveyorAgent GetNextAgentAhead(RobotConveyorAgent me)
    {
        if (me == null || agents.Count == 0) return null;

        float meS = GetS(me.transform.position);

        RobotConveyorAgent best = null;
        float bestDist = float.MaxValue;

        for (int i = 0; i < agents.Count; i++)
        {
            var other = agents[i];
            if (other == null || other == me) continue;

            float otherS = GetS(other.transform.position);
            float dist = otherS - meS;

            if (dist <= 0f) continue;
            if (dist < bestDist)
            {
                bestDist = dist;
                best = other;
            }
        }

        return best;
    }

    // ---------------------------------
    // Physics (FULL)
    // ---------------------------------
    private void FixedUpdate()
    {
        if (!isOn) return;

        var dir = Direction;

        // 1) KINEMATIC
        // IMPORTANT: speedMultiplier also applies here (belt-level)
        if (PhotonNetwork.IsMasterClient)
        {
            _kinematicIter.Clear();
            _kinematicIter.AddRange(kinematicOnBelt);

            for (int i = 0; i < _kinematicIter.Count; i++)
            {
                var rb = _kinematicIter[i];
                // Destroyed Unity objects compare equal to null. They are removed from the sets
                // after both loops.
                if (rb == null)
                {
                    _toRemove.Add(rb);
                    continue;
                }

                float targetSpeed = GetTargetSpeed(rb);

                MoveKinematicWithAccel(rb, dir, targetSpeed);
            }
        }

        // 2) DYNAMIC (AGENTS ONLY)
        if (dynamicOnBelt.Count > 0)
        {
            _dynamicIter.Clear();
            _dynamicIter.AddRange(dynamicOnBelt);

            for (int i = 0; i < _dynamicIter.Count; i++)
            {
                var rb = _dynamicIter[i];
                if (rb == null)
                {
                    _toRemove.Add(rb);
                    continue;
                }

                // A body with no contact reported this step, or whose best contact is too steep,
                // such as a wall hit, receives no force.
                if (bestUpDotThisStep.TryGetValue(rb, out float dot) && dot >= minUpNormalDot)
                {
                    float targetSpeed = GetTargetSpeed(rb);
                    ApplyBelt(rb, dir, targetSpeed, accel, maxForce);
                }
            }

            // Cleared here so the next step's collision callbacks start fresh.
            bestUpDotThisStep.Clear();
        }

        // 3) cleanup
        if (_toRemove.Count > 0)
        {
            for (int i = 0; i < _toRemove.Count; i++)
            {
                dynamicOnBelt.Remove(_toRemove[i]);
                kinematicOnBelt.Remove(_toRemove[i]);
                bestUpDotThisStep.Remove(_toRemove[i]);
                kinematicAlongSpeed.Remove(_toRemove[i]);
            }

            _toRemove.Clear();
        }
    }

    private void Update()
    {
        // --- Edge detection: OFF -> ON ---
        if (isOn && !wasOn)
        {
            // Kill shutdown WAV if it was playing from a previous OFF
            if (shutdownAudio && shutdownAudio.isPlaying)
                shutdownAudio.Stop();

            // Stop running loop just in case
            if (runningLoopAudio && runningLoopAudio.isPlaying)
                runningLoopAudio.Stop();

            // Start startup WAV
            if (startupAudio)
                startupAudio.Play();

            pendingLoopStart = true;
            loopStartTimer = loopStartDelay;
        }
        // --- Edge detection: ON -> OFF ---
        else if (!isOn && wasOn)
        {
            pendingLoopStart = false;

            // Stop startup WAV
            if (startupAudio && startupAudio.isPlaying)
                startupAudio.Stop();

            // Stop running loop
            if (runningLoopAudio && runningLoopAudio.isPlaying)
                runningLoopAudio.Stop();

            // Start shutdown WAV
            if (shutdownAudio)
                shutdownAudio.Play();
        }

        // Update previous state
        wasOn = isOn;

        // --- Scroll acceleration ---
        float targetScroll = isOn ? fullScrollSpeedY : 0f;

        // A ramp time of nearly zero uses a rate of 999, which makes the change effectively
        // instant.
        float rampRate = scrollRampSeconds <= 0.0001f
            ? 999f
            : Mathf.Abs(fullScrollSpeedY) / scrollRampSeconds;

        // MoveTowards also ramps the scroll back down to 0 after switching off, so the texture
        // decelerates instead of stopping at once.
        currentScrollSpeedY = Mathf.MoveTowards(
            currentScrollSpeedY,
            targetScroll,
            rampRate * Time.deltaTime
        );

        // --- Loop start timer ---
        if (pendingLoopStart && isOn)
        {
            loopStartTimer -= Time.deltaTime;
            if (loopStartTimer <= 0f)
            {
                pendingLoopStart = false;

                if (runningLoopAudio)
                {
                    runningLoopAudio.loop = true;
                    if (!runningLoopAudio.isPlaying)
                        runningLoopAudio.Play();
                }
            }
        }

        // Visual scroll only when something is moving
        if (beltMaterial && Mathf.Abs(currentScrollSpeedY) > 0.00001f)
        {
            currentYOffset += currentScrollSpeedY * Time.deltaTime;

            if (wrapOffset)
            {
                // Keeps the offset within one unit above the base. For example, base 0.2 and
                // current 1.5 give 0.2 + Repeat(1.3, 1), which is 0.5.
                currentYOffset = baseYOffset + Mathf.Repeat(currentYOffset - baseYOffset, 1f);
            }

            // Read-modify-write keeps the x offset unchanged.
            var offset = beltMaterial.GetTextureOffset(textureProperty);
            offset.y = currentYOffset;
            beltMaterial.SetTextureOffset(textureProperty, offset);
        }
    }

    // -----------------------------
    // Speed resolution (FULL)
    // -----------------------------
    private float GetTargetSpeed(Rigidbody rb)
    {
        // base belt speed
        float speed = beltSpeed;

        // per-robot rider multiplier (ONLY if attached)
        var rider = rb.GetComponent<ConveyorRider>();
        if (rider != null)
        {
            if (!rider.enabled || rider.IgnoreBelt || rider.Braked)
                return 0f;

            speed *= Mathf.Max(0f, rider.SpeedMultiplier);
        }

        return speed;
    }

    // -----------------------------
    // Movement helpers (FULL)
    // -----------------------------
    private void MoveKinematicWithAccel(Rigidbody rb, Vector3 dir, float targetSpeed)
    {
        if (!kinematicAlongSpeed.TryGetValue(rb, out float curSpeed))
            curSpeed = 0f;

        curSpeed = Mathf.MoveTowards(curSpeed, targetSpeed, accel * Time.fixedDeltaTime);

        kinematicAlongSpeed[rb] = curSpeed;

        Vector3 delta = dir * (curSpeed * Time.fixedDeltaTime);
        // Displacement only along the belt direction, applied through MovePosition so kinematic
        // bodies are interpolated by physics.
        rb.MovePosition(rb.position + delta);
    }

    /// <summary>
    /// A proportional controller on the velocity component along the belt. For example, with mass
    /// 2, target 1.5 and current 0.5, the force is 2 × 1 × 25 = 50, which is within ±maxForce. A
    /// body moving faster than the target gets a negative, braking force, and velocity across the
    /// belt is left alone.
    /// </summary>
    private static void ApplyBelt(Rigidbody rb, Vector3 dir, float speed, float accel, float maxForce)
    {
        float v = Vector3.Dot(rb.linearVelocity, dir);
        float error = speed - v;

        float desired = error * accel;
        float forceAmount = Mathf.Clamp(rb.mass * desired, -maxForce, maxForce);

        rb.AddForce(dir * forceAmount, ForceMode.Force);
    }

    // -----------------------------
    // Debug helpers
    // -----------------------------
    [Button]
    public void OnTest() => SetOn(true);

    /// <summary>
    /// Update handles the audio and scroll changes on the next frame, and FixedUpdate starts or
    /// stops pushing.
    /// </summary>
    public void SetOn(bool on)
    {
        isOn = on;
    }

    /// <summary>
    /// Writes beltSpeed directly, bypassing the base speed and multiplier. The next call to
    /// SetBaseSpeed or SetSpeedMultiplier overwrites it.
    /// </summary>
    public void SetBeltSpeed(float speed)
    {
        beltSpeed = speed;
    }

    /// <summary>
    /// Drops all tracking for the robot regardless of its enter count and raises OnRobotExitedBelt
    /// if it has an AlgebraRobot. Later trigger exits for it find no count and are ignored.
    /// </summary>
    public void ForceRemoveKinematicRobot(Rigidbody rb)
    {
        if (!rb) return;

        int id = GetStableRobotId(rb.gameObject);

        robotInsideCounts.Remove(id);
        kinematicOnBelt.Remove(rb);
        kinematicAlongSpeed.Remove(rb);

        if (rb.TryGetComponent<AlgebraRobot>(out var robot))
            OnRobotExitedBelt?.Invoke(robot);
    }
    
    // -----------------------------
    // Speed multiplier API
    // -----------------------------
    private void RecomputeBeltSpeed()
    {
        beltSpeed = baseBeltSpeed * speedMultiplier;
    }

    /// <summary>
    /// Sets the underlying base speed and recomputes effective beltSpeed.
    /// </summary>
    public void SetBaseSpeed(float speed)
    {
        baseBeltSpeed = speed;
        RecomputeBeltSpeed();
    }

    /// <summary>
    /// Sets the multiplier (0..∞) and recomputes effective beltSpeed.
    /// </summary>
    public void SetSpeedMultiplier(float mult)
    {
        speedMultiplier = Mathf.Max(0f, mult);
        RecomputeBeltSpeed();
    }

    /// <summary>
    /// Returns the underlying base speed.
    /// </summary>
    public float GetBaseSpeed() => baseBeltSpeed;

    /// <summary>
    /// Optional helper for UI.
    /// </summary>
    public float GetSpeedMultiplier() => speedMultiplier;
}
