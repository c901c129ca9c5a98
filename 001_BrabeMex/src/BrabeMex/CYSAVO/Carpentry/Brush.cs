/*
 * Cleans Dirty bodies by scrubbing. While the chosen collider stays in contact with a rigidbody
 * that carries Dirty, it removes dirt scaled by the contact's relative speed. It also raises
 * UnityEvents when that collider's contact starts, stays and ends.
 */
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Breakables;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class Brush : MonoBehaviour
    {
        public UnityEvent onCleanEnter, onCleanExit, onCleanStay;
        [SerializeField]
        private float forceMultiplier = 0.0025f;

        [SerializeField]
        private Collider colliderToUse;

        public void OnCleanStay(Collision col)
        {

            if (col.rigidbody == null) return;

            if (!col.rigidbody.TryGetComponent(out Dirty dirty)) return;

            // The amount per physics step is relative speed times forceMultiplier; for example, 2
            // m/s × 0.0025 gives 0.005.
            dirty.Clean(Vector3.Magnitude(col.relativeVelocity) * forceMultiplier);
            Debug.Log("Cleaning!");
        }

        void OnCollisionStay(Collision other)
        {
            if (other.contactCount == 0) return;

            // Only the first contact is tested, so a collision whose first contact is on another
            // of the brush's colliders is ignored.
            if (other.GetContact(0).thisCollider != colliderToUse) return;

            OnCleanStay(other);

            onCleanStay?.Invoke();
        }

        private void OnCollisionEnter(Collision other)
        {
            if (other.contactCount == 0) return;

            if (other.GetContact(0).thisCollider != colliderToUse) return;

            onCleanEnter?.Invoke();
        }

        private void OnCollisionExit(Collision other)
        {
            if (other.contactCount == 0) return;

            if (other.GetContact(0).thisCollider != colliderToUse) return;

            onCleanExit?.Invoke();
        }
    }
}
