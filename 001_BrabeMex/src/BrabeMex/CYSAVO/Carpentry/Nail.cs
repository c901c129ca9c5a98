/*
 * A nail that can stick into a surface and be driven in or pulled out. While stuck, inValue
 * measures depth: 0 is where it first stuck, and maxInSurfaceValue counts as fully driven. The
 * nail sits at its stuck position plus forward times inValue times the tip-to-head length.
 * Hammer-head hits raise inValue by an amount based on velocity. Hammer-tail contact lowers it by
 * the distance the tail moves, and dropping below 0 frees the nail, restoring physics and
 * grabbing.
 */
using Autohand;
using NaughtyAttributes;
using System;
using TriLibCore.Extensions;
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class Nail : MonoBehaviour
    {
        public UnityEvent onEnterWall;
        public UnityEvent onRemoveFromWall;
        public UnityEvent onNailedInAllTheWay;

        public UnityEvent onRevertNailedInAllTheWay;
        [SerializeField]
        private LayerMask layerMask;
        [SerializeField]
        private Vector2 hitRange = new Vector2(0.05f, 0.35f);
        [SerializeField]
        private float hammerVelocityMultiplier = 0.5f;
        [Tag]
        [SerializeField]
        private string nailableTag;
        [Tag]
        [SerializeField]
        private string hammerTag;
        [SerializeField]
        private Rigidbody rigidbody;
        [SerializeField]
        private Grabbable grabbable;
        private Collider hammerTailCollider;
    
        [SerializeField]
        private float maxInSurfaceValue = 0.8f;

        [ReadOnly]
        [SerializeField]
        private static float tipToHeadDistance = -1;

        private Vector3 initialStuckPosition;
        [SerializeField]
        private Transform nailTip;
        [SerializeField]
        private Transform nailHead;
        [ShowIf("isStuck")]
        [ReadOnly]
        [SerializeField]
        [Range(0,1)]
        private float inValue;

        [ReadOnly]
        [SerializeField]
        private bool isStuck;

        private GameObject stuckTo;

        private Vector3 tailPosition;

        private void Awake()
        {
            // Only the first nail to wake measures the length, and later nails reuse that value.
            if(tipToHeadDistance == -1) tipToHeadDistance = Vector3.Distance(nailTip.position, nailHead.position);
            grabbable = GetComponent<Grabbable>();
            rigidbody = GetComponent<Rigidbody>();
        }

        float CalculateInValue()
        {
            // Casts from the head along its forward axis for one nail length. A hit at distance d
            // on a nailable object gives 1 - d/length; with a length of 0.1, d = 0.03 gives 0.7.
            // No such hit gives -1.
            bool cast = Physics.Raycast(nailHead.position, nailHead.forward, out var hit, tipToHeadDistance, layerMask);
            Debug.Log("Cast: " + cast);
            if (cast && hit.transform.gameObject.CompareTag(nailableTag))
            {
                return 1 - (hit.distance / tipToHeadDistance);
            }
            return -1;
        }

        public void HammerHeadEnter(Collider collider)
        {
            Debug.Log("hammer?");
            if (!isStuck) return;
            Debug.Log("Hit Nail");
            Vector3 localHammerVelocity = transform.InverseTransformDirection(collider.attachedRigidbody.linearVelocity);
            Debug.Log("Hammer Velocity: " + localHammerVelocity);
            // Speed along the nail's local z, times the multiplier, is clamped to hitRange before
            // it is added, so even a slow or backward swing drives the nail at least 0.05. For
            // example, z = 2 gives 1.0, clamped to 0.35. Starting at 0.6, the sum of 0.95 is then
            // capped at 0.8.
            inValue = Mathf.Clamp(inValue + Mathf.Clamp(localHammerVelocity.z * hammerVelocityMultiplier, hitRange.x, hitRange.y), -1f, maxInSurfaceValue);
            transform.position = initialStuckPosition + (transform.forward * (inValue * tipToHeadDistance));
            // Once the nail is at the cap, inValue stays there, so every later hit raises
            // onNailedInAllTheWay again.
            if(inValue >= maxInSurfaceValue)
            {
                NailedInAllTheWay();
            }
        }

        public void HammerTailEnter(Collider collider)
        {
            if (!isStuck) return;
            // A repeat enter from the same collider is ignored, so the tracked tail position is
            // not reset mid-contact.
            if (hammerTailCollider == collider) return;
            hammerTailCollider = collider;
            tailPosition = collider.transform.position;
        }

        public void HammerTailExit(Collider collider)
        {
            if (!isStuck) return;
            if (collider != hammerTailCollider) return;
            hammerTailCollider = null;
        }

        /// <summary>
        /// Needs a tail collider recorded by HammerTailEnter.
        /// </summary>
        public void HammerTailStay()
        {
            if (!isStuck) return;
            // Depth drops by the world-space distance the tail moved since the last call, and the
            // upper clamp keeps it from rising. At 0.3, a move of 0.1 leaves 0.2.
            inValue = Mathf.Clamp(inValue - Vector3.Distance(tailPosition, hammerTailCollider.transform.position), -1f, inValue);
            tailPosition = hammerTailCollider.transform.position;
            transform.position = initialStuckPosition + (transform.forward * (inValue * tipToHeadDistance));
            // Pulling the nail past its first stuck position frees it.
            if (inValue < 0)
            {
                RemoveFromWall();
            }
        }

        public void EnterWall()
        {
            inValue = 0;
            // The current position becomes the depth-0 reference for all later moves.
            initialStuckPosition = transform.position;
            rigidbody.isKinematic = true;
            grabbable.enabled = false;
            isStuck = true;
            onEnterWall?.Invoke();
        }

        public void ForceEnterWall(float inValue)
        {
            Debug.Log("Force Nail Into Wall");
            this.inValue = inValue;
            // Works back to a reference so the nail stays where it is at the given depth. With
            // depth 0.5 and length 0.1, the reference is 0.05 units behind it along forward.
            initialStuckPosition = transform.position - (transform.forward * (inValue * tipToHeadDistance));
            rigidbody.isKinematic = true;
            grabbable.enabled = false;
            isStuck = true;
            onEnterWall?.Invoke();
        }

        public void TryEnterWall()
        {
            // Nails that are not being held do not stick.
            if (!grabbable.IsHeld()) return;
            EnterWall();
        }

        public void RemoveFromWall()
        {
            if (!isStuck) return;
            // Depth is set to -1 and tail tracking is cleared, so a later EnterWall starts fresh.
            inValue = -1;
            rigidbody.isKinematic = false;
            grabbable.enabled = true;
            isStuck = false;
            hammerTailCollider = null;
            onRemoveFromWall?.Invoke();
        }

        public void NailedInAllTheWay()
        {
            onNailedInAllTheWay?.Invoke();
        }

        public void RevertNailedInAllTheWay()
        {
            onRevertNailedInAllTheWay?.Invoke();
        }

        public void HammerHeadExit(Collider collider)
        {
        }
    }
}
