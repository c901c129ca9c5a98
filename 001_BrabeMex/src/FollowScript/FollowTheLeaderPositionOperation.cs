/*
 * Sets the target to the point followDistance units behind the leader along the leader's forward
 * axis, with the leader's rotation, and returns it.
 */
using UnityEngine;

namespace FollowScript
{
    [System.Serializable]
    public class FollowTheLeaderPositionOperation : PositionOperation
    {
        [SerializeField]
        [Range(0.0001f, 5)]
        [Tooltip("Distance behind the leader to follow")]
        float followDistance = 1;
        public FollowTheLeaderPositionOperation(GameObject gameObject) : base(gameObject) { }

        public override Type PositionType => Type.FollowTheLeader;
        public override Transform Update(Transform transform)
        {
            // Example: a leader at (0,0,5) facing +Z with followDistance 1 gives a target at
            // (0,0,4).
            targetTransformation.position = transform.position - (transform.forward * followDistance);
            targetTransformation.rotation = transform.rotation;
            return targetTransformation;
        }
    }
}
