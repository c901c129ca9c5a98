using Autohand;
using UnityEngine;

namespace CreatorSpace
{
    // The physical side of the bubble: its grabbable, body and colliders, hand and distance grabs,
    // and the claims of other tools that hold it.
    public partial class SelectionBubble
    {
        public Grabbable grabbable;
        public Rigidbody bubbleRigidbody;
        /// <summary>The bubble's own selection collider (not one of the spawnable's).</summary>
        public Collider BubbleCollider;

        // Set while a hand's distance grab (CreatorSpace.DistanceGrab) holds the bubble.
        bool distanceGrabbed;
        int externalGrabs;

        /// <summary>
        /// The collider that bounds the spawnable (its SpawnableData's), else the bubble's own.
        /// </summary>
        public Collider Bounds
        {
            get
            {
                var data = Spawnable ? Spawnable.GetComponent<SpawnableData>() : null;
                return data && data.bounds ? data.bounds : BubbleCollider;
            }
        }

        void OnEnable()
        {
            if (!grabbable) return;
            grabbable.OnGrabEvent += OnHandGrab;
            grabbable.OnReleaseEvent += OnHandRelease;
        }

        void OnDisable()
        {
            if (!grabbable) return;
            grabbable.OnGrabEvent -= OnHandGrab;
            grabbable.OnReleaseEvent -= OnHandRelease;
        }

        // Taking the bubble in hand takes it over, so its movement is this client's to send.
        void OnHandGrab(Hand hand, Grabbable grabbed)
        {
            MakeMeOwner();
            RaiseAutohandGrab();
        }

        void OnHandRelease(Hand hand, Grabbable grabbed) => RaiseAutohandRelease();

        public bool IsAutoHandGrabbed() => grabbable && grabbable.HeldCount() > 0;

        public void ForceAutohandRelease()
        {
            if (grabbable) grabbable.ForceHandsRelease();
        }

        public bool IsDistanceGrabbed() => distanceGrabbed;

        /// <summary>
        /// Ends a distance grab of this bubble; raises UngrabbedEvent when there was one.
        /// </summary>
        public void AttemptDistanceRelease(bool throwObject)
        {
            if (!distanceGrabbed) return;
            distanceGrabbed = false;
            RaiseUngrabbed();
        }

        /// <summary>
        /// Another tool holds the bubble: while any such claim stands, hands cannot grab it.
        /// Claims are counted, so each Begin needs its End.
        /// </summary>
        public void BeginExternalGrab()
        {
            if (externalGrabs++ == 0 && grabbable) grabbable.isGrabbable = false;
        }

        public void EndExternalGrab()
        {
            if (externalGrabs == 0) return;
            if (--externalGrabs == 0 && grabbable) grabbable.isGrabbable = true;
        }
    }
}
