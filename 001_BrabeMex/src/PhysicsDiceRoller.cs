using System;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.Events;
using TMPro;
using CreatorSpace;
using TelegramSystem;
using NaughtyAttributes;
using Newtonsoft.Json;


/// <summary>
/// Reads the die by checking which face marker's up axis points most nearly along world up.
/// CurrentResult is raised on change, and OnDieSettled fires once for each continuous settled
/// period.
/// </summary>
[DisallowMultipleComponent]
public class PhysicsDiceRoller : MonoBehaviourPun
{
    [Header("Faces")]
    [SerializeField] private Face[] faces;

    [Header("Top-Face Detection")]
    [Tooltip("Minimum dot value required to accept a face as 'up' (1 = perfectly up).")]
    [Range(0f, 1f)]
    [SerializeField] private float minDotThreshold = 0.90f;

    [Tooltip("Require the same top face to be detected for this long before it's considered stable.")]
    [Min(0f)]
    [SerializeField] private float stableTopFaceTime = 0.20f;

    [Header("Checking (Public Toggle)")]
    [Tooltip("If false, the script will stop updating CurrentResult / stability timers.")]
    public bool checkingEnabled = true;

    [Header("Output Control")]
    [Tooltip("If true, CurrentResult will remain 0 until IsSettled is true.")]
    [SerializeField] private bool onlyOutputResultOnceSettled = true;

    [Header("Settling (No-Physics by Default)")]
    [Tooltip("If true, IsSettled is determined from transform deltas (no Rigidbody needed).")]
    [SerializeField] private bool useTransformSettling = true;

    [Tooltip("How long the die must remain 'still' to be considered settled.")]
    [Min(0f)]
    [SerializeField] private float settledTimeSeconds = 0.35f;

    [Tooltip("Max position change per frame (meters) to count as still (transform-based).")]
    [Min(0f)]
    [SerializeField] private float settledPositionDelta = 0.0015f;

    [Tooltip("Max rotation change per frame (degrees) to count as still (transform-based).")]
    [Min(0f)]
    [SerializeField] private float settledRotationDeltaDeg = 0.20f;

    [Tooltip("If true and a Rigidbody exists, IsSettled can be determined using Rigidbody velocities (optional).")]
    [SerializeField] private bool useRigidbodySettlingIfPresent = false;

    [Header("Optional Rigidbody Thresholds")]
    [Tooltip("Max linear speed (m/s) to be considered settled (rigidbody-based).")]
    [Min(0f)]
    [SerializeField] private float settledLinearSpeed = 0.15f;

    [Tooltip("Max angular speed (deg/sec) to be considered settled (rigidbody-based).")]
    [Min(0f)]
    [SerializeField] private float settledAngularSpeedDeg = 10f;

    [field: Header("Results")]
    public int CurrentResult { get; private set; }   // stable top value, or 0 if none/unstable
    public bool IsSettled { get; private set; }      // optional
    public int SettledResult { get; private set; }

    [Header("Events")]
    public UnityEvent<int> OnValueChanged;
    public UnityEvent<int> OnDieSettled; // Fires once when die has settled that face

    [Tooltip("Optional Debug Text")]
    [SerializeField] private TextMeshPro DebugText;

    // internal timing state
    private int _candidateValue = 0;
    private float _candidateHeldTime = 0f;

    private Vector3 _lastPos;
    private Quaternion _lastRot;
    private float _stillTime = 0f;
    private int _lastReportedValue;
    private bool _settleEventFired = false;
    private Rigidbody _rb;

    [Serializable]
    public class Face
    {
        public Transform marker; // empty GameObject positioned at the face
        /// <summary>
        /// 0 means "no result" everywhere below, so a face given value 0 can never be reported or
        /// settle.
        /// </summary>
        public int value;        // 1..6
    }

    private void Awake()
    {
        _rb = GetComponent<Rigidbody>(); // optional
        _lastPos = transform.position;
        _lastRot = transform.rotation;
    }

    private void OnEnable()
    {
        // Re-baseline the pose so the first frame after enabling does not count movement made
        // while disabled.
        _lastPos = transform.position;
        _lastRot = transform.rotation;

        _stillTime = 0f;
        IsSettled = false;

        CurrentResult = 0;
        _lastReportedValue = 0;

        SettledResult = 0;
    }

    private void Update()
    {
        // While off, the stored pose is not refreshed either. The first check after turning back
        // on compares against the pose from before it was turned off.
        if (!checkingEnabled) return;

        // Settling is updated before face detection so this frame's IsSettled reflects this
        // frame's motion.
        UpdateSettledState();

        // Determine "up" face
        int candidate = GetTopFaceValue(out float bestDot);

        // A dot of 0.90 accepts a face tilted up to about 25.8 degrees from straight up.
        bool aboveThreshold = (candidate != 0) && (bestDot >= minDotThreshold);

        // Build stability on candidate
        int value = 0;
        if (aboveThreshold)
        {
            // A new candidate restarts its hold time at 0. At the default 0.20 s and 60 fps it
            // must stay up for about 12 more frames.
            if (candidate != _candidateValue)
            {
                _candidateValue = candidate;
                _candidateHeldTime = 0f;
            }
            else
            {
                _candidateHeldTime += Time.deltaTime;
            }

            bool stable = _candidateHeldTime >= stableTopFaceTime;

            // Decide if we output a value
            if (onlyOutputResultOnceSettled)
            {
                // Output only once settled, and that face is stably up
                if (IsSettled && stable)
                {
                    value = candidate;
                }
            }
            else
            {
                // Always output stable top face (even while moving)
                value = candidate;
            }

            //SettledResult is a couple frame buffer on settled to account for momenutm
            SettledResult = IsSettled && stable ? candidate : 0;
        }
        else
        {
            // Losing the face resets the hold time, so a wobble restarts the stability wait.
            _candidateValue = 0;
            _candidateHeldTime = 0f;
            SettledResult = 0;
        }

        // Fire change event only when value changes
        if (value != _lastReportedValue)
        {
            _lastReportedValue = value;
            CurrentResult = value;

            OnValueChanged?.Invoke(CurrentResult);

            //Debug
            if (this.DebugText)
            {
                this.DebugText.color = Color.white;
                this.DebugText.text = CurrentResult.ToString();
            }
        }

        // This re-arms whenever the die is unsettled or shows no stable face, so a later settle
        // fires again even on the same value.
        if (IsSettled && SettledResult != 0)
        {
            if (_settleEventFired == false)
            {
                _settleEventFired = true;
                TryDoSettleEvent(SettledResult);
                //Debug
                if (this.DebugText)
                {
                    this.DebugText.color = Color.yellow;
                    this.DebugText.text = SettledResult.ToString();
                }
            }
        }
        else
        {
            _settleEventFired = false;
        }
    }

    /// <summary>
    /// Hook for the networked subclasses to route the result. The base class raises OnDieSettled
    /// locally straight away.
    /// </summary>
    protected virtual void TryDoSettleEvent(int result) { DoSettleEvent(result); }

    protected void DoSettleEvent(int result)
    {
        OnDieSettled?.Invoke(result);
    }

    /// <summary>
    /// Returns the face value whose marker has the best alignment with world-up.
    /// bestDot is True to Perfect Up Measurement.
    /// </summary>
    public int GetTopFaceValue(out float bestDot)
    {
        // With no usable markers, the method returns 0 and bestDot stays -1. Ties keep the earlier
        // face because the comparison is strict.
        bestDot = -1f;
        int bestValue = 0;

        if (faces == null || faces.Length == 0) return 0;

        Vector3 up = Vector3.up; // global world up
        for (int i = 0; i < faces.Length; i++)
        {
            var face = faces[i];
            Transform marker = face?.marker;
            if (!marker) continue;

            // Each marker's local up axis must point outward from its face.
            float dot = Vector3.Dot(marker.up.normalized, up);

            if (dot > bestDot)
            {
                bestDot = dot;
                bestValue = faces[i].value;
            }
        }

        return bestValue;
    }

    /// <summary>
    /// Resets the state of the d6.
    /// </summary>
    public void ResetState()
    {
        // Like OnEnable, this also clears _lastReportedValue, so the next nonzero face fires
        // OnValueChanged. Dropping to 0 here raises no event.
        CurrentResult = 0;
        SettledResult = 0;

        _candidateValue = 0;
        _candidateHeldTime = 0f;

        _lastReportedValue = 0;
        _settleEventFired = false;

        _lastPos = transform.position;
        _lastRot = transform.rotation;
        _stillTime = 0f;

        IsSettled = false;
    }

    public void SetCheckingEnabled(bool enabled) { checkingEnabled = enabled; }

    /// <summary>
    /// IsSettled can be essentially calculated two ways. Transform settling, and Rigidbody settling.
    /// You can calculate settled state in motionless way by checking position and rotation deltas with how fast you compute it per second.
    /// You can also use velocities using a rigidbody if one is available, if the die has rigidbody physics on it.
    /// </summary>
    private void UpdateSettledState()
    {
        // Transform deltas are measured per frame, so the thresholds depend on frame rate. For
        // example, 0.0015 m per frame at 90 fps is about 0.135 m/s.
        bool still = false;

        if (useTransformSettling)
        {
            float posDelta = Vector3.Distance(transform.position, _lastPos);
            float rotDelta = Quaternion.Angle(transform.rotation, _lastRot);
            still = (posDelta <= settledPositionDelta) && (rotDelta <= settledRotationDeltaDeg);

            _lastPos = transform.position;
            _lastRot = transform.rotation;
        }

        if (useRigidbodySettlingIfPresent && _rb != null)
        {
            // angularVelocity is in radians per second. The default 10 deg/s equals about 0.17
            // rad/s.
            bool rbStill = (_rb.linearVelocity.magnitude <= settledLinearSpeed) &&
                           (_rb.angularVelocity.magnitude * Mathf.Rad2Deg <= settledAngularSpeedDeg);

            // If both are enabled, require both; otherwise just rigidbody path.
            still = useTransformSettling ? (still && rbStill) : rbStill;
        }

        // With neither method active the die never settles. If onlyOutputResultOnceSettled is set,
        // CurrentResult then stays 0 and OnDieSettled never fires.
        if (!useTransformSettling && !(useRigidbodySettlingIfPresent && _rb != null))
        {
            // No settling method active
            IsSettled = false;
            _stillTime = 0f;
            return;
        }

        // Any moving frame resets the timer. The default 0.35 s needs about 32 consecutive still
        // frames at 90 fps.
        _stillTime = still ? (_stillTime + Time.deltaTime) : 0f;
        IsSettled = _stillTime >= settledTimeSeconds;
    }

}
