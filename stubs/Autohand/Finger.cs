// Stands in for Autohand's Finger: the finger's joints and tip, its bend offset and its open/closed grip poses.
using UnityEngine;

namespace Autohand
{
    public class Finger : MonoBehaviour
    {
        public FingerEnum fingerType = FingerEnum.index;
        public Transform tip;
        public Transform knuckleJoint, middleJoint, distalJoint;
        public float bendOffset;
        public float secondaryOffset;
        internal float lastHitBend;
        public Vector3[] minGripPosPose = new Vector3[3], maxGripPosPose = new Vector3[3];
        public Quaternion[] minGripRotPose = new Quaternion[3], maxGripRotPose = new Quaternion[3];

        public float GetLastHitBend() => lastHitBend;

        public Transform[] FingerJoints => new[] { knuckleJoint, middleJoint, distalJoint };
    }
}
