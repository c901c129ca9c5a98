// Stands in for Autohand's HandFollow: keeps the hand on the transform it follows (no physics here) and its last velocity.
using UnityEngine;

namespace Autohand
{
    public class HandFollow : MonoBehaviour
    {
        public Hand hand;
        public bool moveTo;
        public Vector3 lastVelocity { get; private set; }
        Vector3 lastPosition;

        void Awake()
        {
            if (hand == null) hand = GetComponent<Hand>();
            lastPosition = Target.position;
        }

        Transform Target => hand != null ? hand.transform : transform;

        public void SetMoveTo(bool value) => moveTo = value;

        public void ResetHandLocation()
        {
            if (hand != null && hand.follow != null)
                hand.transform.SetPositionAndRotation(hand.follow.position, hand.follow.rotation);
            lastPosition = Target.position;
        }

        void Update()
        {
            if (hand != null && hand.follow != null)
                hand.transform.SetPositionAndRotation(hand.follow.position, hand.follow.rotation);
            var position = Target.position;
            lastVelocity = Time.deltaTime > 0f ? (position - lastPosition) / Time.deltaTime : Vector3.zero;
            lastPosition = position;
        }
    }
}
