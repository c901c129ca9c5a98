/*
 * Measures how much of the time this object's forward direction points at eye-contact targets.
 * Each frame that raycasting is on, it casts a ray or sphere from just ahead of the transform
 * against layer 22 only. It adds the frame time to a running total, and also to a hit total when
 * the hit object passes the "EyeContactTrigger" tag check. Once per logInterval it turns the two
 * totals into a percentage. The gizmo drawing reads the hit state that the latest Update left
 * behind.
 */
using System.Linq;
using UnityEngine;
using BrabeMex.Misc;

public class EyeGazeRaycaster : MonoBehaviour
{
    [Tooltip("Hardcoded to Layer 22 for EyeContactTrigger")]
    private LayerMask hitLayers;
    [Header("Raycasting")]
    [SerializeField] private float rayDistance = 10f;
    [SerializeField] private float originNoseOffset = 0.06f;   // forwards from head to avoid self-hit/parallax
    [SerializeField] private bool useSphereCast = true;        // helps with eye-tracking judder
    [SerializeField] private float sphereRadius = 0.035f;      // ~3.5cm; tune 0.02–0.05
    [SerializeField] private float logInterval = 1f; // seconds

    [Header("Tracking / Logging")]
    public bool isRaycasting = false;   // toggled at runtime
    private float timeRaycasting = 0f;
    private float timeHitting = 0f;
    private float lastLogTime = 0f;
    public float percentTimeMakingEyeContact;

    // for gizmos
    private bool lastHitWasEyeContact = false;
    private bool hadHit = false;
    private Vector3 lastHitPoint = Vector3.zero;

    void Awake()
    {
        // Sets only bit 22, so the casts see nothing but layer 22.
        hitLayers = 1 << 22;
    }

    public void ActivateRaycasting() {
        isRaycasting = true;
    }

    public void DeactivateRaycasting() {
        isRaycasting = false;
    }

    void Update()
    {
        // While off, neither total grows, so paused time does not lower the percentage.
        if (!isRaycasting) return;

        // Move the origin slightly forward to avoid clipping the camera plane/goggles
        Vector3 origin = transform.position + transform.forward * originNoseOffset;
        Vector3 dir = transform.forward;

        timeRaycasting += Time.deltaTime;

        // Cleared every frame so the gizmos show this frame's result only, not a stale hit.
        hadHit = false;
        lastHitWasEyeContact = false;

        RaycastHit hit;
        // Collide makes trigger colliders count as hits.
        bool didHit =
            useSphereCast
            ? Physics.SphereCast(origin, sphereRadius, dir, out hit, rayDistance, hitLayers, QueryTriggerInteraction.Collide)
            : Physics.Raycast(origin, dir, out hit, rayDistance, hitLayers, QueryTriggerInteraction.Collide);

        if (didHit)
        {
            hadHit = true;
            lastHitPoint = hit.point;

            var go = hit.collider.gameObject;
            bool isEyeTrigger = go.IsTaggedAs("EyeContactTrigger");
            lastHitWasEyeContact = isEyeTrigger;

            // Other colliders on layer 22 still set hadHit but add no eye-contact time.
            if (isEyeTrigger)
            {
                timeHitting += Time.deltaTime;
            }
        }

        // Periodic stats update
        if (Time.time - lastLogTime >= logInterval)
        {
            lastLogTime = Time.time;
            // For example, 20 s of raycasting with 5 s on the target gives 25; the value stays
            // unchanged between updates.
            percentTimeMakingEyeContact = timeRaycasting > 0 ? (timeHitting / timeRaycasting) * 100f : 0f;
        }
    }

    // Visualize in Scene/Game view (for quick debug)
    private void OnDrawGizmos()
    {
        if (!isRaycasting)
            return;

        Vector3 origin = transform.position + transform.forward * originNoseOffset;
        Vector3 dir = transform.forward;

        Gizmos.color = lastHitWasEyeContact ? Color.green : Color.red;

        // Main ray
        Gizmos.DrawRay(origin, dir * rayDistance);

        // SphereCast visualization (optional)
        if (useSphereCast)
        {
            Gizmos.DrawWireSphere(origin, sphereRadius);
        }

        // Impact marker
        if (hadHit)
        {
            Gizmos.DrawWireSphere(lastHitPoint, 0.03f);
        }
        else
        {
            Gizmos.DrawWireSphere(origin + dir * rayDistance, 0.02f);
        }
    }

    // Handy runtime API
    public void ResetStats()
    {
        timeRaycasting = 0f;
        timeHitting = 0f;
        // Moving lastLogTime to now delays the next recompute by a full interval, and the old
        // percentage stays until then.
        lastLogTime = Time.time;
    }
}
