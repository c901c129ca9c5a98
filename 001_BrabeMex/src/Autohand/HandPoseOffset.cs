/*
 * Serializable local position and Euler rotation offset tied to one XR hand joint.
 */
using UnityEngine;
using UnityEngine.XR.Hands;

namespace Autohand
{
    [System.Serializable]
    public struct HandPoseOffset
    {
        public XRHandJointID jointID;
        public Vector3 localPositionOffset;
        public Vector3 localEularRotationOffset;
    }
}
