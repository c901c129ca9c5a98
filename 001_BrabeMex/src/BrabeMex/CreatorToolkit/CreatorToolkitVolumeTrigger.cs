/*
 * Detects which objects are inside a volume by running physics overlap queries with the host's own
 * trigger colliders, rather than waiting for trigger callbacks. Poll rebuilds the set of
 * overlapping colliders and groups them by the GameObject that resolveTarget returns for each one.
 * It keeps a count of groups that pass the matches predicate and raises the any/first/last entered
 * and exited UnityEvents through a queue; when localPresenceChanged is supplied, it reports only
 * the 0↔1 presence edges instead. Initialize must succeed before anything else does work.
 * OnHostEnabled and OnHostDisabled resume polling or force every occupant out. Tag-change
 * subscriptions can re-run the predicate between polls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.CreatorToolkit
{
    internal sealed class CreatorToolkitVolumeTrigger
    {
        /// <summary>
        /// Per-target state. colliderCount is how many of the target's colliders currently overlap,
        /// matching records whether this target is included in matchingCount, and tags/tagHandler
        /// keep the subscription so it can be removed later.
        /// </summary>
        private sealed class Occupant
        {
            public GameObject owner;
            public int colliderCount;
            public bool matching;
            public Misc.Tags.Tags tags;
            public Action tagHandler;
        }

        /// <summary>
        /// The query buffer starts at 32 and doubles: 32, 64, … 4096. That is six doublings at
        /// most, after which results are truncated.
        /// </summary>
        private const int MaxQueryBuffer = 4096;

        private readonly MonoBehaviour host;
        private readonly UnityEvent anyEntered;
        private readonly UnityEvent anyExited;
        private readonly UnityEvent firstEntered;
        private readonly UnityEvent lastExited;
        private readonly Func<Collider, GameObject> resolveTarget;
        private readonly Func<GameObject, bool> matches;
        private readonly bool watchTagChanges;
        private readonly Action<bool> localPresenceChanged;
        /// <summary>
        /// Keyed by the target GameObject's instance id.
        /// </summary>
        private readonly Dictionary<int, Occupant> occupants = new Dictionary<int, Occupant>();
        /// <summary>
        /// Maps an overlapping collider id to its owner id, only for colliders whose resolved
        /// target is non-null and not the host itself.
        /// </summary>
        private readonly Dictionary<int, int> colliderOwners = new Dictionary<int, int>();
        /// <summary>
        /// Holds every collider counted as inside, including ones with no usable target, so they
        /// are not begun again on every pass.
        /// </summary>
        private readonly HashSet<int> insideColliders = new HashSet<int>();
        /// <summary>
        /// Dedupes hits within one pass, since several volume colliders can report the same
        /// collider.
        /// </summary>
        private readonly HashSet<int> seenThisPass = new HashSet<int>();
        private readonly List<Collider> hits = new List<Collider>();
        private readonly List<int> toExit = new List<int>();
        /// <summary>
        /// Events are queued during state changes and fired in order by Drain, so handlers run
        /// after the counts are already consistent.
        /// </summary>
        private readonly Queue<UnityEvent> pending = new Queue<UnityEvent>();
        private Collider[] volumeColliders = Array.Empty<Collider>();
        private Collider[] queryBuffer = new Collider[32];
        private int matchingCount;
        /// <summary>
        /// ready is set only once SetupColliders succeeds. exiting, polling and draining are
        /// re-entrancy guards for event handlers that call back into this object.
        /// </summary>
        private bool ready;
        private bool exiting;
        private bool polling;
        private bool draining;

        public CreatorToolkitVolumeTrigger(
            MonoBehaviour host,
            UnityEvent anyEntered,
            UnityEvent anyExited,
            UnityEvent firstEntered,
            UnityEvent lastExited,
            Func<Collider, GameObject> resolveTarget,
            Func<GameObject, bool> matches,
            bool watchTagChanges,
            Action<bool> localPresenceChanged = null)
        {
            this.host = host;
            this.anyEntered = anyEntered;
            this.anyExited = anyExited;
            this.firstEntered = firstEntered;
            this.lastExited = lastExited;
            this.resolveTarget = resolveTarget;
            this.matches = matches;
            this.watchTagChanges = watchTagChanges;
            this.localPresenceChanged = localPresenceChanged;
        }

        public void Initialize()
        {
            if (!SetupColliders()) return;
            ready = true;
            // If the host is inactive now, the first pass waits for OnHostEnabled.
            if (host.isActiveAndEnabled) Poll();
        }

        public void OnHostEnabled()
        {
            // Skipping while polling stops a handler that re-enables the host mid-pass from
            // starting a nested pass.
            if (!ready || exiting || polling) return;
            Poll();
        }

        public void OnHostDisabled()
        {
            if (!ready) return;
            // An unloaded scene means teardown, so state is dropped without firing any exit
            // events.
            if (!host.gameObject.scene.isLoaded)
            {
                ClearSilent();
                return;
            }

            ForceExitAll();
        }

        public void Poll()
        {
            if (!ready || exiting || polling || !host.isActiveAndEnabled) return;
            polling = true;
            try
            {
                Rebuild();
            }
            finally
            {
                polling = false;
            }
        }

        private bool SetupColliders()
        {
            // If no collider is a trigger, all of them are converted and used. Otherwise only the
            // trigger ones form the volume. Example: a solid box plus a trigger sphere gives a
            // volume of just the sphere.
            var owned = host.GetComponents<Collider>();
            if (owned.Length == 0)
            {
                Debug.LogError("Creator Toolkit trigger requires a Collider on the same GameObject.", host);
                return false;
            }

            int triggerCount = 0;
            for (int i = 0; i < owned.Length; i++)
                if (owned[i] != null && owned[i].isTrigger) triggerCount++;

            if (triggerCount == 0)
            {
                for (int i = 0; i < owned.Length; i++) MakeTrigger(owned[i]);
                volumeColliders = owned;
            }
            else
            {
                // Volumes may carry extra non-trigger colliders - use trigger ones only.
                volumeColliders = new Collider[triggerCount];
                int insertAt = 0;
                for (int i = 0; i < owned.Length; i++)
                    if (owned[i] != null && owned[i].isTrigger) volumeColliders[insertAt++] = owned[i];
            }

            return true;
        }

        private static void MakeTrigger(Collider collider)
        {
            // Unity only allows convex MeshColliders to be triggers, so convexity is forced first.
            if (collider is MeshCollider mesh && !mesh.convex) mesh.convex = true;
            collider.isTrigger = true;
        }

        /// <summary>
        /// Works in three phases: gather filtered hits from every enabled volume collider, begin
        /// overlaps for colliders not yet inside, then end overlaps for inside colliders this pass
        /// did not see.
        /// </summary>
        private void Rebuild()
        {
            // OverlapSphereNonAlloc does not update Rigidbody-only transforms.
            Physics.SyncTransforms();

            hits.Clear();
            seenThisPass.Clear();
            for (int i = 0; i < volumeColliders.Length; i++)
            {
                var volume = volumeColliders[i];
                if (volume == null || !volume.enabled) continue;
                int found = Query(volume);
                for (int j = 0; j < found; j++)
                {
                    var hit = queryBuffer[j];
                    if (Consider(volume, hit)) hits.Add(hit);
                }
            }

            for (int i = 0; i < hits.Count; i++)
            {
                // A handler fired by BeginOverlap may disable the host or force an exit, which
                // resets all state. The pass stops rather than continuing on cleared data.
                if (exiting || !host.isActiveAndEnabled) return;
                var hit = hits[i];
                int instanceId = hit.GetInstanceID();
                // A collider already inside is skipped, but the Add has still marked it seen, so
                // it is not exited below.
                if (!seenThisPass.Add(instanceId) || insideColliders.Contains(instanceId)) continue;
                BeginOverlap(hit, instanceId);
            }

            if (exiting || !host.isActiveAndEnabled) return;

            // Ids are copied into toExit first because EndOverlap removes entries from
            // insideColliders, which cannot change while it is enumerated.
            toExit.Clear();
            foreach (int insideId in insideColliders)
            {
                if (!seenThisPass.Contains(insideId)) toExit.Add(insideId);
            }

            for (int i = 0; i < toExit.Count; i++)
            {
                if (exiting || !host.isActiveAndEnabled) return;
                EndOverlap(toExit[i]);
            }
        }

        private void BeginOverlap(Collider hit, int colliderId)
        {
            // The collider is recorded before the target check, so a hit that resolves to null or
            // to the host is remembered without an owner and is not retried each pass.
            insideColliders.Add(colliderId);
            var target = resolveTarget(hit);
            if (target == null || target == host.gameObject) return;

            int ownerId = target.GetInstanceID();
            colliderOwners[colliderId] = ownerId;

            if (!occupants.TryGetValue(ownerId, out var occupant))
            {
                occupant = new Occupant { owner = target };
                occupants.Add(ownerId, occupant);
                Subscribe(occupant, ownerId);
            }

            // Only an owner's first collider triggers evaluation. Example: a player with two
            // colliders raises count 1 and is evaluated; the second raises count 2 with no event.
            occupant.colliderCount++;
            if (occupant.colliderCount == 1) Reevaluate(ownerId);
        }

        private void EndOverlap(int colliderId)
        {
            insideColliders.Remove(colliderId);
            // Colliders inserted without an owner only leave insideColliders.
            if (!colliderOwners.TryGetValue(colliderId, out int ownerId)) return;

            colliderOwners.Remove(colliderId);
            if (!occupants.TryGetValue(ownerId, out var occupant)) return;

            // The occupant is removed only when its last collider leaves. SetMatch(false) fires
            // exits before the tag subscription is dropped.
            occupant.colliderCount = Mathf.Max(0, occupant.colliderCount - 1);
            if (occupant.colliderCount > 0) return;

            SetMatch(occupant, false);
            Unsubscribe(occupant);
            occupants.Remove(ownerId);
        }

        private void Reevaluate(int ownerId)
        {
            // This is also reached from tag-change callbacks. An owner that is inactive or fails
            // the predicate stays an occupant but stops being counted as matching.
            if (!occupants.TryGetValue(ownerId, out var occupant) || occupant.owner == null) return;
            bool match = occupant.colliderCount > 0
                && occupant.owner.activeInHierarchy
                && matches(occupant.owner);
            SetMatch(occupant, match);
        }

        private void SetMatch(Occupant occupant, bool match)
        {
            // Only transitions change counts or raise events, so repeated evaluations with the
            // same result are silent.
            if (occupant.matching == match) return;
            occupant.matching = match;

            if (match) matchingCount++;
            else matchingCount = Mathf.Max(0, matchingCount - 1);

            // In presence mode no UnityEvents are queued. Only the 0→1 and 1→0 edges of
            // matchingCount are reported.
            if (localPresenceChanged != null)
            {
                if (match && matchingCount == 1) localPresenceChanged(true);
                else if (!match && matchingCount == 0) localPresenceChanged(false);
                return;
            }

            // Example: going from 0 to 1 match queues anyEntered then firstEntered. Going from 1
            // to 2 queues only anyEntered.
            if (match)
            {
                Enqueue(anyEntered);
                if (matchingCount == 1) Enqueue(firstEntered);
            }
            else
            {
                Enqueue(anyExited);
                if (matchingCount == 0) Enqueue(lastExited);
            }

            // If a handler's call chain is already inside Drain, this call returns at once and the
            // outer loop fires the newly queued events.
            Drain();
        }

        private void ForceExitAll()
        {
            // While exiting is set, Poll and OnHostEnabled do nothing and Rebuild aborts, so
            // handlers fired below cannot repopulate state mid-exit.
            if (exiting) return;
            exiting = true;
            try
            {
                int exitCount = 0;
                // Matching occupants are counted before ClearSilent resets matchingCount.
                foreach (var o in occupants.Values) if (o.matching) exitCount++;

                ClearSilent();
                if (localPresenceChanged != null)
                {
                    if (exitCount > 0) localPresenceChanged(false);
                    return;
                }

                // Example: three matching occupants give anyExited ×3 followed by one lastExited.
                // With zero, nothing is queued.
                for (int i = 0; i < exitCount; i++)
                {
                    Enqueue(anyExited);
                    if (i == exitCount - 1) Enqueue(lastExited);
                }

                Drain();
            }
            finally
            {
                exiting = false;
            }
        }

        private void ClearSilent()
        {
            // Tag handlers are detached so cleared occupants get no further Reevaluate calls.
            foreach (var o in occupants.Values) Unsubscribe(o);
            occupants.Clear();
            colliderOwners.Clear();
            insideColliders.Clear();
            seenThisPass.Clear();
            matchingCount = 0;
        }

        private void Subscribe(Occupant occupant, int ownerId)
        {
            if (!watchTagChanges || occupant.owner == null) return;
            if (!occupant.owner.TryGetComponent(out Misc.Tags.Tags tags)) return;
            occupant.tags = tags;
            // The closure captures ownerId rather than the occupant. Reevaluate looks the occupant
            // up again and returns if it has since been removed.
            occupant.tagHandler = () => Reevaluate(ownerId);
            tags.TagMembershipChanged += occupant.tagHandler;
        }

        private static void Unsubscribe(Occupant occupant)
        {
            if (occupant.tags == null || occupant.tagHandler == null) return;
            occupant.tags.TagMembershipChanged -= occupant.tagHandler;
            occupant.tags = null;
            occupant.tagHandler = null;
        }

        private void Enqueue(UnityEvent evt)
        {
            // Null events are skipped here so callers never need to check before queueing.
            if (evt != null) pending.Enqueue(evt);
        }

        private void Drain()
        {
            if (draining) return;
            draining = true;
            try
            {
                while (pending.Count > 0)
                {
                    // An exception from one handler is logged, and the loop goes on so the
                    // remaining queued events still fire.
                    var evt = pending.Dequeue();
                    try
                    {
                        evt.Invoke();
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception, host);
                    }
                }
            }
            finally
            {
                draining = false;
            }
        }

        private bool Consider(Collider volume, Collider hit)
        {
            // IsChildOf below is also true for the host's own transform, so the volume's own
            // colliders never count as hits.
            if (hit == null || !hit.enabled || !hit.gameObject.activeInHierarchy) return false;
            // CC's own AvatarPhysics lives inside the CC prefab, so without this
            // every callback would point back at the rig.
            if (hit.transform.IsChildOf(host.transform)) return false;
            if (!PassesLayers(volume, hit)) return false;
            return !Physics.GetIgnoreCollision(volume, hit);
        }

        // Include/Exclude masks first, else the layer collision matrix.
        private static bool PassesLayers(Collider volume, Collider other)
        {
            // Exclude masks on either collider win over include masks. Example: volume on layer 8,
            // other on layer 3, so otherBit is 8. If the volume excludes layer 3, this returns
            // false even when it also includes layer 3.
            int v = volume.gameObject.layer;
            int o = other.gameObject.layer;
            int volumeBit = 1 << v;
            int otherBit = 1 << o;
            if ((volume.excludeLayers.value & otherBit) != 0 || (other.excludeLayers.value & volumeBit) != 0) return false;
            if ((volume.includeLayers.value & otherBit) != 0 || (other.includeLayers.value & volumeBit) != 0) return true;
            return !Physics.GetIgnoreLayerCollision(v, o);
        }

        // A FULL buffer may be hiding results - grow it and query again.
        private int Query(Collider volume)
        {
            // Each retry repeats the whole query into a buffer twice as large. Once the buffer
            // reaches 4096, a full result is returned as-is.
            while (true)
            {
                int found = QueryOnce(volume);
                if (found < queryBuffer.Length || queryBuffer.Length >= MaxQueryBuffer)
                    return Mathf.Min(found, queryBuffer.Length);
                queryBuffer = new Collider[queryBuffer.Length * 2];
            }
        }

        private int QueryOnce(Collider volume)
        {
            // All layers and triggers are queried here, and filtering is left to Consider so that
            // layer rules and ignore pairs apply per hit.
            switch (volume)
            {
                case BoxCollider box:
                    // Absolute scale keeps extents positive on mirrored transforms. The box keeps
                    // the transform's rotation.
                    var scale = Abs(box.transform.lossyScale);
                    var center = box.transform.TransformPoint(box.center);
                    var extents = Vector3.Scale(box.size * 0.5f, scale);
                    return Physics.OverlapBoxNonAlloc(center, extents, queryBuffer, box.transform.rotation, Physics.AllLayers, QueryTriggerInteraction.Collide);
                case SphereCollider s:
                {
                    var c = s.transform.TransformPoint(s.center);
                    // The sphere radius scales by the largest axis, as Unity does for non-uniform
                    // scale.
                    float r = s.radius * MaxComponent(Abs(s.transform.lossyScale));
                    return Physics.OverlapSphereNonAlloc(c, r, queryBuffer, Physics.AllLayers, QueryTriggerInteraction.Collide);
                }
                case CapsuleCollider capsule:
                    CapsuleWorld(capsule, out var point0, out var point1, out float radius);
                    return Physics.OverlapCapsuleNonAlloc(point0, point1, radius, queryBuffer, Physics.AllLayers, QueryTriggerInteraction.Collide);
                default:
                    // Other shapes fall back to their world-space, axis-aligned bounds, which can
                    // cover more space than the collider.
                    var bounds = volume.bounds;
                    return Physics.OverlapBoxNonAlloc(bounds.center, bounds.extents, queryBuffer, Quaternion.identity, Physics.AllLayers, QueryTriggerInteraction.Collide);
            }
        }

        private static void CapsuleWorld(CapsuleCollider capsule, out Vector3 point0, out Vector3 point1, out float radius)
        {
            var transform = capsule.transform;
            var centerLocal = capsule.center;
            var center = transform.TransformPoint(centerLocal);
            var lossy = Abs(transform.lossyScale);

            Vector3 axis;
            float heightScale;
            float radiusScale;
            // Direction 0, 1 and 2 are the X, Y and Z axes. Height scales along the chosen axis,
            // and radius scales by the larger of the other two.
            switch (capsule.direction)
            {
                case 0:
                    axis = transform.right;
                    heightScale = lossy.x;
                    radiusScale = Mathf.Max(lossy.y, lossy.z);
                    break;
                case 2:
                    axis = transform.forward;
                    heightScale = lossy.z;
                    radiusScale = Mathf.Max(lossy.x, lossy.y);
                    break;
                default:
                    axis = transform.up;
                    heightScale = lossy.y;
                    radiusScale = Mathf.Max(lossy.x, lossy.z);
                    break;
            }

            radius = capsule.radius * radiusScale;
            // The points are the centers of the end spheres, so radius is subtracted from the half
            // height and clamped at 0. Example: height 2 and radius 0.5 at unit scale give points
            // ±0.5 from center. A Y-axis capsule scaled (3,1,1) gets radius 1.5, so 1 − 1.5 clamps
            // to 0, making it a sphere.
            float halfSegment = Mathf.Max(capsule.height * heightScale * 0.5f - radius, 0f);
            point0 = center + axis * halfSegment;
            point1 = center - axis * halfSegment;
        }

        private static Vector3 Abs(Vector3 value)
        {
            return new Vector3(Mathf.Abs(value.x), Mathf.Abs(value.y), Mathf.Abs(value.z));
        }

        private static float MaxComponent(Vector3 value)
        {
            return Mathf.Max(value.x, Mathf.Max(value.y, value.z));
        }
    }
}
