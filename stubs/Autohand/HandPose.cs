// Stands in for Autohand's hand pose data (HandPoseData, HandPoseScriptable, GrabbablePose, the pose gizmo, AutoHeader).
using System.Collections.Generic;
using UnityEngine;

namespace Autohand
{
    // A hand's place relative to a transform and the local pose of each finger joint.
    [System.Serializable]
    public struct HandPoseData
    {
        public Vector3 handOffset;
        public Quaternion localQuaternionOffset;
        public Vector3[] posePositions;
        public Quaternion[] poseRotations;
        public bool isDataDeprecated;

        public HandPoseData(Hand hand, Transform relativeTo)
        {
            handOffset = relativeTo.InverseTransformPoint(hand.transform.position);
            localQuaternionOffset = Quaternion.Inverse(relativeTo.rotation) * hand.transform.rotation;
            var joints = Joints(hand);
            posePositions = new Vector3[joints.Count];
            poseRotations = new Quaternion[joints.Count];
            for (int i = 0; i < joints.Count; i++)
            {
                posePositions[i] = joints[i].localPosition;
                poseRotations[i] = joints[i].localRotation;
            }
            isDataDeprecated = false;
        }

        public void SetPose(Hand hand, Transform relativeTo)
        {
            if (relativeTo != null)
                hand.transform.SetPositionAndRotation(relativeTo.TransformPoint(handOffset), relativeTo.rotation * localQuaternionOffset);
            var joints = Joints(hand);
            for (int i = 0; i < joints.Count && posePositions != null && i < posePositions.Length; i++)
            {
                joints[i].localPosition = posePositions[i];
                joints[i].localRotation = poseRotations[i];
            }
        }

        public void UpdateDepricatedData(Hand hand, Transform relativeTo)
        {
            if (!isDataDeprecated) return;
            this = new HandPoseData(hand, relativeTo);
        }

        static List<Transform> Joints(Hand hand)
        {
            var joints = new List<Transform>();
            foreach (var finger in hand.fingers)
                if (finger != null)
                    foreach (var joint in finger.FingerJoints)
                        if (joint != null) joints.Add(joint);
            return joints;
        }
    }

    public class HandPoseScriptable : ScriptableObject
    {
        public HandPoseData leftPose, rightPose;
        public bool leftSaved, rightSaved;
    }

    public class GrabbablePose : HandPoseDataContainer { }

    public static class GrabbablePoseGizmo
    {
        // Nothing is drawn here.
        public static void DrawHandGizmo(HandPoseData pose, Transform relativeTo, Color color) { }
    }

    public class AutoHeaderAttribute : PropertyAttribute
    {
        public string label;
        public AutoHeaderAttribute(string label) { this.label = label; }
    }
}
