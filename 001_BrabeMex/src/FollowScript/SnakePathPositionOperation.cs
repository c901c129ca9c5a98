/*
 * Makes the follower trace the leader's own path. Each Update records a pose offset from the
 * leader's position into a ring buffer of maxSamples entries. It returns the pose recorded
 * maxSamples calls earlier.
 */
using UnityEngine;
namespace FollowScript
{
    [System.Serializable]
    public class SnakePathPositionOperation : PositionOperation
    {
        [SerializeField]
        [Range(0.0001f, 5)]
        [Tooltip("Distance behind the leader to follow")]
        float followDistance = 1;
        [SerializeField, HideInInspector]
        Vector3[] posSamples;
        [SerializeField, HideInInspector]
        Quaternion[] rotSamples;
        [SerializeField]
        [Range(1, 500)]
        [Tooltip("Frames to record")]
        int maxSamples = 15;
        [SerializeField, HideInInspector]
        int index;

        public override bool Init()
        {
            if (base.Init() == false)
                return false;
            // The arrays are sized from maxSamples here, and Update takes the index modulo that
            // same value.
            posSamples = new Vector3[maxSamples];
            rotSamples = new Quaternion[maxSamples];
            return true;
        }
        public SnakePathPositionOperation(GameObject gameObject) : base(gameObject) { }
        public override Type PositionType => Type.Snake;

        public override Transform Update(Transform transformation)
        {
            // Example: with maxSamples 15 and index 17, this gives slot 2, which holds the pose
            // from call 2. That slot is read before it is overwritten, so the lag is exactly 15
            // calls.
            int arrayIndex = index % maxSamples;
            // Until the buffer has filled once, the target keeps whatever pose it already had.
            if (index >= maxSamples)
            {
                targetTransformation.position = posSamples[arrayIndex];
                targetTransformation.rotation = rotSamples[arrayIndex];
            }
            // The offset uses the follower's own forward axis (transform is the host), not the
            // leader's.
            posSamples[arrayIndex] = transformation.position - (transform.forward * followDistance);
            rotSamples[arrayIndex] = transformation.rotation;
            index++;
            return targetTransformation;
        }
    }
}
