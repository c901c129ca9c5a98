// Stands in for Autohand's Grabbable: who holds it, the grab/release/squeeze events, its place point.
using System.Collections.Generic;
using UnityEngine;

namespace Autohand
{
    public partial class Grabbable : MonoBehaviour
    {
        public HandType handType = HandType.both;
        public HandGrabType grabType = HandGrabType.Default;
        public bool isGrabbable = true;
        public bool singleHandOnly;
        public bool allowHeldSwapping = true;
        public bool instantGrab;
        public bool parentOnGrab = true;
        public bool maintainGrabOffset = true;
        public bool ignoreWeight;
        public float jointBreakForce = 3500f;
        public float ignoreReleaseTime = 0.5f;
        public float targetMass = 1f;
        public float targetDrag, targetAngularDrag = 0.05f;

        public UnityHandGrabEvent onGrab = new UnityHandGrabEvent();
        public UnityHandGrabEvent onRelease = new UnityHandGrabEvent();
        public UnityHandGrabEvent onSqueeze = new UnityHandGrabEvent();
        public UnityHandGrabEvent onUnsqueeze = new UnityHandGrabEvent();

        public HandGrabEvent OnBeforeGrabEvent, OnGrabEvent, OnReleaseEvent, OnForceReleaseEvent;
        public HandGrabEvent OnSqueezeEvent, OnUnsqueezeEvent, OnJointBreakEvent;
        public PlacePointEvent OnPlacePointAddEvent, OnPlacePointRemoveEvent, OnPlacePointHighlightEvent, OnPlacePointUnhighlightEvent;

        public List<Hand> heldBy = new List<Hand>();
        public List<Grabbable> grabbableChildren = new List<Grabbable>();
        public List<Grabbable> grabbableParents = new List<Grabbable>();
        public Grabbable rootGrabbable;
        public Transform originalParent;
        public PlacePoint placePoint;
        public Hand lastHeldBy;
        public List<Rigidbody> jointedBodies = new List<Rigidbody>();
        float savedMass = 1f, savedDrag, savedAngularDrag = 0.05f;
        bool savedKinematic, savedGravity = true;

        protected virtual void Awake()
        {
            if (rootGrabbable == null) rootGrabbable = this;
            originalParent = transform.parent;
        }

        protected virtual void OnDisable()
        {
            ForceHandsRelease();
        }

        public bool IsHeld() => heldBy.Count > 0;

        public List<Hand> GetHeldBy(bool includedChildren = false, bool includedParents = false)
        {
            var hands = new List<Hand>(heldBy);
            if (includedChildren) foreach (var g in grabbableChildren) if (g != null && g != this) hands.AddRange(g.heldBy);
            if (includedParents) foreach (var g in grabbableParents) if (g != null && g != this) hands.AddRange(g.heldBy);
            return hands;
        }

        /// <summary>
        /// includeJoined is ignored in this stub, so hands on jointed grabbables are not counted.
        /// In Autohand they can be.
        /// </summary>
        public int HeldCount(bool includedChildren = true, bool includedParents = true, bool includeJoined = true)
        {
            return GetHeldBy(includedChildren, includedParents).Count;
        }

        public virtual bool CanGrab(Hand hand)
        {
            if (!isGrabbable || !enabled || !gameObject.activeInHierarchy) return false;
            if (handType == HandType.none) return false;
            if (handType == HandType.left && !hand.left || handType == HandType.right && hand.left) return false;
            if (singleHandOnly && heldBy.Count > 0 && !heldBy.Contains(hand) && !allowHeldSwapping) return false;
            return true;
        }

        // Called by the hand that takes hold of this object.
        internal void OnGrab(Hand hand)
        {
            if (singleHandOnly) foreach (var other in heldBy.ToArray()) if (other != hand) other.Release();
            if (placePoint != null) placePoint.Remove(this);
            if (!heldBy.Contains(hand)) heldBy.Add(hand);
            lastHeldBy = hand;
            OnGrabEvent?.Invoke(hand, this);
            onGrab?.Invoke(hand, this);
        }

        internal void OnBeforeGrab(Hand hand) => OnBeforeGrabEvent?.Invoke(hand, this);

        // Called by the hand that lets go of this object.
        // Let go by its last hand, it goes to the place point in reach that takes it (chosen while still held).
        internal void OnRelease(Hand hand)
        {
            if (!heldBy.Contains(hand)) return;
            var point = heldBy.Count == 1 ? PlacePoint.ReleaseTarget(this) : null;
            heldBy.Remove(hand);
            OnReleaseEvent?.Invoke(hand, this);
            onRelease?.Invoke(hand, this);
            if (point != null && heldBy.Count == 0) point.Place(this);
        }

        internal void OnSqueeze(Hand hand)
        {
            OnSqueezeEvent?.Invoke(hand, this);
            onSqueeze?.Invoke(hand, this);
        }

        internal void OnUnsqueeze(Hand hand)
        {
            OnUnsqueezeEvent?.Invoke(hand, this);
            onUnsqueeze?.Invoke(hand, this);
        }

        public void ForceHandRelease(Hand hand)
        {
            if (hand == null || !heldBy.Contains(hand)) return;
            OnForceReleaseEvent?.Invoke(hand, this);
            hand.Release();
        }

        public void ForceHandsRelease()
        {
            foreach (var hand in heldBy.ToArray()) ForceHandRelease(hand);
        }

        public void HandsRelease()
        {
            foreach (var hand in heldBy.ToArray()) hand.Release();
        }

        public void SetPlacePoint(PlacePoint point) => placePoint = point;

        public void RemoveJointedBody(Rigidbody jointed) => jointedBodies.Remove(jointed);

        // Takes the rigidbody away (while the object sits inside another), keeping its settings for ActivateRigidbody.
        public void DeactivateRigidbody()
        {
            if (body == null) return;
            savedMass = body.mass; savedDrag = body.linearDamping; savedAngularDrag = body.angularDamping;
            savedKinematic = body.isKinematic; savedGravity = body.useGravity;
            Destroy(body);
            body = null;
        }

        // Gives the object a rigidbody again, with the settings it had before DeactivateRigidbody.
        public void ActivateRigidbody()
        {
            if (body != null) return;
            body = gameObject.AddComponent<Rigidbody>();
            body.mass = savedMass; body.linearDamping = savedDrag; body.angularDamping = savedAngularDrag;
            body.isKinematic = savedKinematic; body.useGravity = savedGravity;
        }

        public void UpdateGrabbableRigidbodySettings(float drag, float angularDrag, float mass)
        {
            targetDrag = drag;
            targetAngularDrag = angularDrag;
            targetMass = mass;
        }
    }
}
