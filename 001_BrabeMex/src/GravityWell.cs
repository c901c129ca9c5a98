using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A “gravity well” that attracts rigidbodies that enter its SphereCollider trigger.
/// Once a rigidbody reaches the inner radius, it is released (so it won’t be
/// re-pulled unless it leaves and re-enters the trigger).
/// </summary>
public class GravityWell : MonoBehaviour
{
    [Header("Targeting")]
    public LayerMask targetLayers = ~0; // Everything by default
    public string requiredTag = ""; // e.g. "Ball"; leave empty to ignore
    public bool ignoreKinematic = true; // Skip rigidbodies flagged as kinematic

    [Header("Center & Radii")]
    public Transform center; // Defaults to this transform
    [Min(0)] public float innerRadius = 1f; // Capture region

    [Header("Force")]
    [Min(0)] public float pullAcceleration = 5f; // Base m/s² (scaled by falloff)
    public AnimationCurve falloff = AnimationCurve.EaseInOut(0, 0, 1, 1);

    public bool respectMass = false;

    private const int LUT_SIZE = 64;

    [Header("Release Behavior")]
    public bool releaseAfterInnerHit = true;

    // ------------------------------------------------------------------------

    readonly HashSet<Rigidbody> _inside = new();
    /// <summary>
    /// Bodies that reached the inner radius. They stay in _inside but get no force until they exit
    /// and re-enter.
    /// </summary>
    readonly HashSet<Rigidbody> _released = new();
    private SphereCollider _trigger;
    /// <summary>
    /// The outer radius in world units, taken from the trigger.
    /// </summary>
    private float _outerRadius;
    private float _innerR2;

    // -----------------------------------------------------------

    // Uniform-spaced falloff LUT, rebuilt on Awake/OnValidate
    float[] _falloffLut = new float[LUT_SIZE];
    // -----------------------------------------------------------

    void Reset() => center = transform;

    void Awake()
    {
        _trigger = GetComponent<SphereCollider>();
        if (_trigger == null || !_trigger.isTrigger)
            Debug.LogError("[GravityWellTrigger] Requires a SphereCollider with isTrigger=true.");

        // Useful so Enter/Exit fire while the well rigidbody is kinematic.
        var rb = GetComponent<Rigidbody>();
        if (rb == null)
            rb = gameObject.AddComponent<Rigidbody>();
        // Any existing body on the well is forced kinematic, so physics never moves the well
        // itself.
        rb.isKinematic = true;

        RebuildFalloffLut();
        // This needs _trigger from above. When OnValidate runs before Awake, _trigger is null and
        // _outerRadius stays unchanged.
        RecomputeRadii();
    }

    void OnValidate()
    {
        RebuildFalloffLut();
        RecomputeRadii();
    }

    // ---------------------------------------------------------------

    void RecomputeRadii()
    {
        Transform c = center ? center : transform;
        if (_trigger != null)
            _outerRadius = _trigger.radius * Mathf.Abs(c.lossyScale.x);
        // The floor keeps the squared radius positive, so innerRadius 0 still captures bodies
        // within 0.0001 of the centre.
        _innerR2 = Mathf.Max(innerRadius * innerRadius, 0.00000001f);
    }

    /// <summary>Build or refresh the uniform-spaced 0->1 falloff LUT.</summary>
    void RebuildFalloffLut()
    {
        if (_falloffLut == null || _falloffLut.Length != LUT_SIZE)
            _falloffLut = new float[LUT_SIZE];

        for (int i = 0; i < LUT_SIZE; i++)
        {
            // t covers 0 to 1 inclusive: i = 0 gives 0, and i = 63 gives 1.
            float t = i / (float)(LUT_SIZE - 1);
            // Negative curve values are clamped, so the well never pushes outward.
            _falloffLut[i] = Mathf.Max(0, falloff.Evaluate(t));
        }
    }

    /// <summary>LUT + linear interpolation lookup for normalized t (0 = inner, 1 = outer).</summary>
    float SampleFalloff(float t)
    {
        t = Mathf.Clamp01(t);
        // For example, t = 0.5 gives f = 31.5, which blends entries 31 and 32 equally.
        float f = t * (LUT_SIZE - 1);
        int i0 = (int)f;
        // Clamping makes t = 1 read the last entry twice instead of reading past the end.
        int i1 = Mathf.Min(i0 + 1, LUT_SIZE - 1);
        float frac = f - i0;
        return _falloffLut[i0] * (1f - frac) + _falloffLut[i1] * frac;
    }

    // ------------------------------------------------------------------------

    void FixedUpdate()
    {
        if (pullAcceleration <= 0) return;

        Vector3 centerPos = center ? center.position : transform.position;
        float outerLimit = _outerRadius;
        // Nothing is pulled unless the trigger reaches beyond the inner radius.
        if (outerLimit <= innerRadius) return;

        float innerLimit = innerRadius;
        float invRange = 1 / Mathf.Max(outerLimit - innerLimit, 1e-6f); // Hoisted reciprocal

        // Iterate directly over the HashSet, no ToList
        foreach (var rb in _inside)
        {
            if (rb == null) continue;

            // Checked again because a body can become kinematic after it entered.
            if (ignoreKinematic && rb.isKinematic) continue;

            // Store vector once instead of recomputing worldCenterOfMass
            Vector3 toCore = centerPos - rb.worldCenterOfMass;

            float dist2 = toCore.sqrMagnitude;

            // The capture test comes before the released test, so a body inside the core is
            // re-added each step. The set ignores duplicates.
            if (releaseAfterInnerHit && dist2 <= _innerR2)
            {
                _released.Add(rb);
                continue;
            }

            // Already released
            if (releaseAfterInnerHit && _released.Contains(rb))
                continue;

            float dist = Mathf.Sqrt(dist2);
            // For example, inner 1, outer 3 and distance 2 give t = 0.5. Inside the inner radius t
            // clamps to 0.
            float t = (dist - innerLimit) * invRange; // 0 (inner) :  1 (outer)
            float fall = SampleFalloff(t);

            // With the default curve, falloff is 0 at the inner radius, so no force is applied
            // there.
            if (fall <= 0) continue;

            // Compute unit direction once and scale
            Vector3 accelDir = (toCore / Mathf.Max(dist, 1e-6f)) * (pullAcceleration * fall);

            // Acceleration: unified pull regardless of rigidbody mass
            // Force: mass-dependent pull (heavier objects feel stronger pull)
            if (respectMass) rb.AddForce(accelDir * rb.mass, ForceMode.Force);
            else rb.AddForce(accelDir, ForceMode.Acceleration);
        }
    }

    // ------------------------------------------------------------------------

    bool PassesFilters(Collider col, out Rigidbody rb)
    {
        // Tracking is per attached rigidbody, so a body with several colliders is stored once.
        rb = col.attachedRigidbody;
        if (rb == null) return false;
        if (ignoreKinematic && rb.isKinematic) return false;
        if (!string.IsNullOrEmpty(requiredTag) && !col.CompareTag(requiredTag)) return false;
        // The layer is tested on the collider's object, not the rigidbody's.
        if ((targetLayers.value & (1 << col.gameObject.layer)) == 0) return false;
        return true;
    }

    // ------------------------------------------------------------------------

    void OnTriggerEnter(Collider other)
    {
        if (!PassesFilters(other, out var rb)) return;

        _inside.Add(rb);
        _released.Remove(rb); // Reset if re-entering
    }

    void OnTriggerExit(Collider other)
    {
        // Exit skips the filters, so any tracked body is removed when any one of its colliders
        // leaves.
        var rb = other.attachedRigidbody;
        if (rb == null) return;

        _inside.Remove(rb);
        _released.Remove(rb);
    }
}
