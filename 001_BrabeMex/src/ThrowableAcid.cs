/*
 * Breakable networked acid flask. Once it has been grabbed and let go, a hard enough collision
 * shatters it. Shattering hides and freezes the intact object, plays sound and steam at the
 * contact point, and dissolves the single nearest Dissolvable in range. It then scatters shard
 * prefabs that shrink after a delay and destroys the object through Photon. The _shattered flag
 * makes the sequence run once, and the optional ownership check keeps the area effect to one
 * client.
 */
using Autohand;
using Photon.Pun;
using UnityEngine;
using BrabeMex.Misc; // GameObjectTagExtension.IsTaggedAs
using NaughtyAttributes;

public class ThrowableAcid : MonoBehaviour
{
    [Header("Refs")]
    private Grabbable grabbable;
    private Rigidbody body;
    [SerializeField] private GameObject intactVisualRoot; // disable this on shatter (mesh/model root)
    [SerializeField] private Collider[] collidersToDisable; // optional: disable intact colliders on shatter

    [Header("Shatter")]
    [Tooltip("If (estimated impact force) >= this, shatter.")]
    [SerializeField] private float shatterForceThreshold = 18f;

    [Tooltip("Optional: ignore tiny bumps even if the object is still moving.")]
    [SerializeField] private float minRelativeSpeed = 2f;

    [Header("Dissolve (AoE)")]
    [SerializeField] private float dissolveRadius = 2.5f;
    [Tooltip("Optional: restrict OverlapSphere to only relevant layers.")]
    [SerializeField] private LayerMask overlapMask = ~0;

    [Tooltip("If true, require IsTaggedAs(\"Robot\") to be true before dissolving.")]
    [SerializeField] private bool requireIsTaggedAsTag = false;

    /// <summary>
    /// Read only when requireIsTaggedAsTag is true; it is passed to IsTaggedAs on the rigidbody's
    /// GameObject.
    /// </summary>
    [SerializeField, ShowIf("requireIsTaggedAsTag")]
    private string tagName = "Robot";

    [Tooltip("If true, only the client that owns this PhotonView will apply the AoE dissolve.")]
    [SerializeField] private bool onlyOwnerAppliesDissolve = true;

    [Header("Shards")]
    [SerializeField] private GameObject[] shardPrefabs; // each shard should have Rigidbody + (optional) pickup components
    /// <summary>
    /// An upper bound on shards: a null prefab pick is skipped, so fewer may spawn.
    /// </summary>
    [SerializeField] private int shardCount = 18;
    [SerializeField] private float spawnRadius = 0.12f;
    [SerializeField] private float shardImpulse = 2.5f;
    [SerializeField] private float shardAngularImpulse = 1.2f;

    [Header("Shard Lifetime")]
    [SerializeField] private float delayBeforeShrink = 10f;
    [SerializeField] private float shrinkDuration = 1.2f;

    [Header("FX")]
    [SerializeField] private AudioClip shatterClip;
    [SerializeField, Range(0f, 1f)] private float shatterVolume = 1f;
    [Tooltip("Acid smoke / steam particle prefab")]    
    [SerializeField] private ParticleSystem acidSteamPrefab;
    [Tooltip("Seconds before auto-destroying the spawned steam FX")]
    [SerializeField] private float acidSteamLifetime = 4f;

    /// <summary>
    /// Reused buffer for OverlapSphereNonAlloc. At most 64 colliders are considered per shatter,
    /// and any beyond that are not seen.
    /// </summary>
    private readonly Collider[] _overlapCache = new Collider[64];
    /// <summary>
    /// Latched by OnGrab. Until then collisions are ignored, so a flask that falls or is bumped
    /// before anyone picks it up cannot shatter.
    /// </summary>
    private bool hasBeenGrabbedOnce = false;

    /// <summary>
    /// Set at the very start of Shatter, so later collisions, even in the same physics step, return
    /// early.
    /// </summary>
    private bool _shattered;
    private PhotonView _pv;

    private void Reset()
    {
        grabbable = GetComponent<Grabbable>();
        body = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// A Grabbable must be on this object, since onGrab is subscribed without a check. The
    /// PhotonView may be absent, in which case the dissolve ownership check is skipped.
    /// </summary>
    private void Awake()
    {
        if (grabbable == null) grabbable = GetComponent<Grabbable>();
        if (body == null) body = GetComponent<Rigidbody>();
        _pv = GetComponent<PhotonView>();
        grabbable.onGrab.AddListener(OnGrab);
    }

    private void OnGrab(Hand hand, Grabbable grabbable)
    {
        hasBeenGrabbedOnce = true;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!hasBeenGrabbedOnce || _shattered) return;
        // Impacts while the flask is in a hand are ignored, so only thrown or dropped flasks can
        // break.
        if (grabbable != null && grabbable.IsHeld()) return;

        // Speed gate
        float speed = collision.relativeVelocity.magnitude;
        // Cheap exit before any force math: with minRelativeSpeed 2, a 1.5 m/s bump never
        // shatters, whatever its impulse.
        if (speed < minRelativeSpeed) return;

        // Estimate "impact force" from impulse if available, else from mass*speed
        float estimatedForce;
        // Impulse divided by the fixed step gives the average force over one physics step. An
        // impulse of 0.5 N·s at fixedDeltaTime 0.02 gives 25, which passes the default threshold
        // of 18.
        if (collision.contactCount > 0 && collision.impulse.sqrMagnitude > 0.0001f)
        {
            estimatedForce = collision.impulse.magnitude / Time.fixedDeltaTime;
        }
        else
        {
            // Fallback when no usable impulse is reported: momentum over one step. Mass is floored
            // at 0.001, and 1 is used without a Rigidbody. Mass 0.3 at 2 m/s gives 0.3 * 2 / 0.02
            // = 30.
            float m = body != null ? Mathf.Max(0.001f, body.mass) : 1f;
            estimatedForce = m * speed / Time.fixedDeltaTime;
        }
        Debug.LogError(estimatedForce);
        if (estimatedForce < shatterForceThreshold) return;

        Shatter(collision);
    }

    /// <summary>
    /// The order matters here. The intact body stops colliding before shards appear at the contact
    /// point, and the networked destroy comes last, after every step that reads this transform or
    /// the collision.
    /// </summary>
    private void Shatter(Collision collision)
    {
        _shattered = true;

        // 1) Swap visual → disable intact visuals (or your whole renderer object)
        if (intactVisualRoot != null) intactVisualRoot.SetActive(false);
        if (collidersToDisable != null)
        {
            for (int i = 0; i < collidersToDisable.Length; i++)
                if (collidersToDisable[i] != null) collidersToDisable[i].enabled = false;
        }

        // Stop physics on the intact object
        if (body != null)
        {
            // Kinematic with detectCollisions off keeps the hidden flask from moving or touching
            // the shards spawned around the contact point.
            body.isKinematic = true;
            body.detectCollisions = false;
        }

        // Use contact point if possible
        Vector3 point = collision.contactCount > 0 ? collision.GetContact(0).point : transform.position;
        // Without contacts, the normal falls back to world up, which still gives LookRotation and
        // the shard bias a valid direction.
        Vector3 normal = collision.contactCount > 0 ? collision.GetContact(0).normal : Vector3.up;
        float impactSpeed = collision.relativeVelocity.magnitude;

        // 2) FX: audio
        if (shatterClip != null)
            AudioSource.PlayClipAtPoint(shatterClip, point, shatterVolume);

        // 3) FX: acid steam
        if (acidSteamPrefab != null)
        {
            // The steam starts 0.02 off the struck surface and faces along its normal.
            var fx = Instantiate(acidSteamPrefab, point + normal * 0.02f, Quaternion.LookRotation(normal));
            fx.gameObject.SetActive(true);
            fx.Play();

            // With a lifetime of zero or less, the spawned steam stays in the scene.
            if (acidSteamLifetime > 0f)
                Destroy(fx.gameObject, acidSteamLifetime);
        }

        // 4) AoE Dissolve: OverlapSphere → find closest GameObject with Rigidbody (tagged Robot if enabled) → Dissolve
        TryDissolveInRadius(point);

        // 5) Instantiate shards
        for (int i = 0; i < shardCount; i++)
        {
            // An empty or missing prefab list ends the loop at once, and no shards spawn.
            if (shardPrefabs == null || shardPrefabs.Length == 0) break;

            // Integer Random.Range excludes the upper bound, so any index of shardPrefabs can be
            // picked and none past the end.
            GameObject prefab = shardPrefabs[Random.Range(0, shardPrefabs.Length)];
            if (prefab == null) continue;

            Vector3 offset = Random.insideUnitSphere * spawnRadius;
            Vector3 spawnPos = point + offset + normal * 0.01f;
            Quaternion rot = Random.rotation;

            var shardGO = Instantiate(prefab, spawnPos, rot);


            var shardRb = shardGO.GetComponent<Rigidbody>();
            if (shardRb != null)
            {
                // Bias shards outward from impact point + along impact normal
                Vector3 outward = (offset.sqrMagnitude > 0.0001f) ? offset.normalized : Random.onUnitSphere;
                Vector3 blended = (outward + normal).normalized;

                // Launch strength scales with impact speed up to 8 m/s. At 4 m/s a shard gets 2.5
                // * 0.5 = 1.25 with the default shardImpulse; at 8 m/s or faster it gets the full
                // 2.5.
                shardRb.AddForce(blended * (shardImpulse * Mathf.Clamp01(impactSpeed / 8f)), ForceMode.Impulse);
                shardRb.AddTorque(Random.insideUnitSphere * shardAngularImpulse, ForceMode.Impulse);
            }
            // Start delayed shrink + despawn
            var shrink = shardGO.GetComponent<ShrinkAndDespawn>();
            // Every shard prefab needs a ShrinkAndDespawn component, because Begin is called on
            // the result without a check.
            shrink.Begin(delayBeforeShrink, shrinkDuration);
            
        }
        // Remove this intact acid source

        PhotonNetwork.Destroy(gameObject);

    }

    /// <summary>
    /// Dissolves at most one target: among colliders with an attached Rigidbody inside
    /// dissolveRadius, the Dissolvable whose collider surface lies nearest the impact point. A
    /// radius of zero or less turns the effect off.
    /// </summary>
    private void TryDissolveInRadius(Vector3 center)
    {
        if (dissolveRadius <= 0f) return;

        // With ownership gating on, clients that do not own the object skip the search. With no
        // PhotonView, every client runs it.
        if (onlyOwnerAppliesDissolve && _pv != null && !_pv.IsMine)
            return;

        // Trigger colliders are ignored, and overlapMask limits which layers are searched.
        int hits = Physics.OverlapSphereNonAlloc(center, dissolveRadius, _overlapCache, overlapMask, QueryTriggerInteraction.Ignore);

        Dissolvable best = null;
        float bestDistSqr = float.PositiveInfinity;

        for (int i = 0; i < hits; i++)
        {
            Collider col = _overlapCache[i];
            if (col == null) continue;

            // "Closest GameObject with Rigidbody": get attached rigidbody object
            Rigidbody rb = col.attachedRigidbody;
            // Colliders without a Rigidbody are skipped. When a body has several colliders, each
            // is measured, and the body counts at its closest one.
            if (rb == null) continue;

            // Optional: require tag
            if (requireIsTaggedAsTag)
            {
                if (!rb.gameObject.IsTaggedAs(tagName))
                    continue;
            }

            // Must have Dissolvable on the attached rigidbody object
            var d = rb.GetComponent<Dissolvable>();
            if (d == null) continue;

            // Closest by distance from collider
            float distSqr = (col.ClosestPoint(center) - center).sqrMagnitude;
            // Squared distances rank the same as real ones without a square root. A center inside
            // a collider measures 0, and on equal distances the earlier hit is kept.
            if (distSqr < bestDistSqr)
            {
                bestDistSqr = distSqr;
                best = d;
            }
        }

        if (best != null)
            best.Dissolve();

        // Clear cache references (simple safety so we don't hold onto objects longer than needed)
        for (int i = 0; i < hits; i++) _overlapCache[i] = null;
    }
}
