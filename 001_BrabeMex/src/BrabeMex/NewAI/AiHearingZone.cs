/*
 * Tracks whether the local player's body capsule overlaps this zone, treating the zone as a sphere
 * around its collider, and keeps LocalPlayerInside, the ring and LocalPresenceChanged in step.
 * Update, the body enter and exit callbacks, RefreshOccupants and SetZoneActive all lead to
 * SetInside, which acts only when the state changes, so repeated checks raise no extra events.
 * Turning the zone off through SetZoneActive reports the player as outside, while Update just
 * skips a disabled collider.
 */
using UnityEngine;

namespace BrabeMex.NewAI
{
    /// <summary>The floor zone around an avatar. Each frame it checks whether the local player's
    /// body reaches the zone's collider and reports changes through LocalPresenceChanged and the ring.</summary>
    public class AiHearingZone : MonoBehaviour
    {
        [SerializeField] Collider zoneCollider;   // the zone's own trigger collider
        [SerializeField] AiHearingZoneRing ring;

        public bool LocalPlayerInside { get; private set; }
        public event System.Action<bool> LocalPresenceChanged;

        /// <summary>The zone's own collider centre in world space.</summary>
        public Vector3 WorldCenter { get { float _; return ZoneCenter(out _); } }

        void OnEnable()
        {
            // Pushes the current state to the ring without raising LocalPresenceChanged; the ring
            // fires its enter or exit event even when the state has not changed.
            if (ring != null) ring.SetInside(LocalPlayerInside);
        }

        void Update()
        {
            if (zoneCollider == null || !zoneCollider.enabled) return;
            SetInside(ContainsLocalPlayer());
        }

        /// <summary>Is the local player's body within the given radius of the given point?</summary>
        public static bool LocalBodyWithin(Vector3 center, float radius)
        {
            CapsuleCollider body = LocalBody;
            if (body == null || !body.enabled) return false;
            // Takes the point on the capsule nearest the centre and compares squared distances, so
            // there is no square root: with a radius of 2 and a nearest point 1.5 away, 2.25 <= 4
            // counts as inside.
            return (body.ClosestPoint(center) - center).sqrMagnitude <= radius * radius;
        }

        public void OnBodyEntered(Rigidbody body)
        {
            // The test uses the local player's body, not the rigidbody that was passed in, so any
            // entry causes a fresh check.
            if (!isActiveAndEnabled || zoneCollider == null || !zoneCollider.enabled) return;
            SetInside(ContainsLocalPlayer());
        }

        public void OnBodyExited(Rigidbody body)
        {
            // An exit while the collider is missing or disabled forces the state to outside.
            if (zoneCollider == null || !zoneCollider.enabled) { SetInside(false); return; }
            SetInside(ContainsLocalPlayer());
        }

        public void SetZoneActive(bool active)
        {
            if (zoneCollider != null) zoneCollider.enabled = active;
            if (ring != null) ring.SetVisible(active);
            if (!active) SetInside(false);
        }

        public void RefreshOccupants()
        {
            if (zoneCollider == null || !zoneCollider.enabled) { SetInside(false); return; }
            SetInside(ContainsLocalPlayer());
        }

        bool ContainsLocalPlayer()
        {
            CapsuleCollider body = LocalBody;
            if (body == null || !body.enabled || zoneCollider == null) return false;
            Vector3 zoneCenter = ZoneCenter(out float radius);
            return (body.ClosestPoint(zoneCenter) - zoneCenter).sqrMagnitude <= radius * radius;
        }

        Vector3 ZoneCenter(out float radius)
        {
            if (zoneCollider is SphereCollider sphere)
            {
                Vector3 s = sphere.transform.lossyScale;
                // The radius is scaled by the largest absolute lossyScale axis: radius 1.5 with
                // scale (2, -3, 1) gives 4.5.
                radius = sphere.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
                return sphere.transform.TransformPoint(sphere.center);
            }
            // Any other collider uses the half-diagonal of its world bounds, which gives a sphere
            // enclosing the box: extents (1, 2, 2) give a radius of 3.
            Bounds b = zoneCollider.bounds;
            radius = b.extents.magnitude;
            return b.center;
        }

        static CapsuleCollider LocalBody
        {
            get
            {
                // Prefers the player registered with LocalPlayerManager and falls back to
                // AutoHandPlayer.Instance.
                var localPlayer = LocalPlayerManager.GetInstance;
                var player = localPlayer != null ? localPlayer.aHPlayer : null;
                if (player == null) player = Autohand.AutoHandPlayer.Instance;
                return player != null ? player.bodyCollider : null;
            }
        }

        void SetInside(bool inside)
        {
            if (LocalPlayerInside == inside) return;
            LocalPlayerInside = inside;
            if (ring != null) ring.SetInside(inside);
            LocalPresenceChanged?.Invoke(inside);
        }
    }
}
