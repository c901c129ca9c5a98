/*
 * Axis and ShowIf display modes for RootMotion, plus Final IK full-body biped limb chains and
 * effectors covering body, shoulders, thighs, hands and feet.
 */
using System;

namespace RootMotion
{
    [Serializable]
    public enum Axis
    {
        X,
        Y,
        Z
    }

    public enum ShowIfMode
    {
        Disabled,
        Hidden
    }
}

namespace RootMotion.FinalIK
{
    [Serializable]
    public enum FullBodyBipedChain
    {
        LeftArm,
        RightArm,
        LeftLeg,
        RightLeg
    }

    [Serializable]
    public enum FullBodyBipedEffector
    {
        Body,
        LeftShoulder,
        RightShoulder,
        LeftThigh,
        RightThigh,
        LeftHand,
        RightHand,
        LeftFoot,
        RightFoot
    }
}
