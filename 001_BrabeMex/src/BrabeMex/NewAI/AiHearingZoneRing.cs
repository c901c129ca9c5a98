/*
 * Scales a ring sprite so that its drawn radius matches the world radius of a sphere collider, and
 * turns inside and outside notices into UnityEvents. The sprite's size is taken to match
 * ReferenceRadius, so FitRing multiplies by worldRadius / ReferenceRadius. When the ring has a
 * parent, FitRing also divides out the parent's scale along each ring axis.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.NewAI
{
    /// <summary>The floor ring for an AI hearing zone. Scales its sprite to the zone's world
    /// radius and raises enter/exit events when the local player's presence changes.</summary>
    public class AiHearingZoneRing : MonoBehaviour
    {
        const float ReferenceRadius = 2.25f;
        const float OuterRadius = 2.5f;

        [SerializeField] SphereCollider zone;
        [SerializeField] SpriteRenderer ring;
        [SerializeField] UnityEvent onEnterRing;
        [SerializeField] UnityEvent onExitRing;

        bool visible = true;

        void OnEnable()
        {
            FitRing();

            // Visibility is applied only while playing.
            if (Application.isPlaying && ring != null) ring.enabled = visible;
        }

        public void SetVisible(bool value)
        {
            visible = value;
            if (ring != null) ring.enabled = value;
        }

        public void SetInside(bool isInside)
        {
            if (isInside) onEnterRing?.Invoke();
            else onExitRing?.Invoke();
        }

        void OnDrawGizmos()
        {
        }

        void FitRing()
        {
            if (ring == null || zone == null) return;

            float worldRadius = WorldRadius();
            // A zone radius of 4.5 gives a compensation of 2, which doubles the sprite.
            float compensation = worldRadius / ReferenceRadius;
            if (ring.transform.parent == null)
            {
                ring.transform.localScale = Vector3.one * compensation;
                return;
            }

            float AxisScale(Vector3 ringAxis, float target)
            {
                // Rotates the ring axis into parent space and measures its world length; dividing
                // by that length cancels the parent's scale, so a parent scaled 2 on that axis
                // with a target of 2 gives a local scale of 1.
                Vector3 parentAxis = ring.transform.parent.TransformVector(
                    ring.transform.localRotation * ringAxis);
                float denominator = parentAxis.magnitude;
                // A near-zero parent length would blow up the division, so the target is used
                // unscaled.
                return denominator > 0.0001f ? target / denominator : target;
            }
            ring.transform.localScale = new Vector3(
                AxisScale(Vector3.right, compensation),
                AxisScale(Vector3.up, compensation),
                AxisScale(Vector3.forward, compensation));
        }

        float WorldRadius()
        {
            if (zone == null) return 0f;
            Vector3 scale = zone.transform.lossyScale;
            // This uses the same largest-axis scaling as the zone's own sphere radius, so the ring
            // and the hit test agree.
            float maxScale = Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
            return zone.radius * maxScale;
        }
    }
}
