// Stands in for UnityEngine.Avatar, HumanDescription, SkeletonBone and HumanBodyBones: plain descriptions that keep what they are given.
using System;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal, LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
        LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal, LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
        LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
        RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal, RightRingIntermediate, RightRingDistal,
        RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
        UpperChest, LastBone
    }

    [Serializable]
    public struct SkeletonBone { public string name; public Quaternion rotation; }

    [Serializable]
    public struct HumanDescription { public SkeletonBone[] skeleton; }

    public class Avatar : Object
    {
        /// <summary>
        /// isHuman and humanDescription can be set here; in Unity both are read-only and come from
        /// the imported model.
        /// </summary>
        public bool isHuman { get; set; }
        public HumanDescription humanDescription { get; set; }
    }
}
