// Stands in for FinalIK's VRIK (RootMotion.FinalIK): the body's bone references and the VR solver's targets and weights.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class VRIK : IK
    {
        [System.Serializable]
        public class References
        {
            public Transform root, pelvis, spine, chest, neck, head;
            public Transform leftShoulder, leftUpperArm, leftForearm, leftHand;
            public Transform rightShoulder, rightUpperArm, rightForearm, rightHand;
            public Transform leftThigh, leftCalf, leftFoot, leftToes;
            public Transform rightThigh, rightCalf, rightFoot, rightToes;
        }

        public References references = new References();
        public IKSolverVR solver = new IKSolverVR();

        public override IKSolver GetIKSolver() => solver;
    }

    public class IKSolverVR : IKSolver
    {
        [System.Serializable]
        public class Spine
        {
            public Transform headTarget, pelvisTarget;
            public float pelvisPositionWeight, maintainPelvisPosition = 0.2f;
            public float neckStiffness = 0.2f, minHeadHeight = 0.8f;
        }

        [System.Serializable]
        public class Arm
        {
            public Transform target, bendGoal;
            public float positionWeight = 1f, rotationWeight = 1f, bendGoalWeight;
            public float shoulderRotationWeight = 1f, shoulderTwistWeight = 1f;
        }

        [System.Serializable]
        public class Leg
        {
            public Transform target, bendGoal;
            public float positionWeight, rotationWeight, bendGoalWeight, bendToTargetWeight = 0.5f;
        }

        public Spine spine = new Spine();
        public Arm leftArm = new Arm(), rightArm = new Arm();
        public Leg leftLeg = new Leg(), rightLeg = new Leg();
        public int LOD;
        public VRIK.References references { get; private set; }

        public void SetToReferences(VRIK.References references)
        {
            this.references = references;
            // Missing bone references are not checked here: a null or partly filled set still
            // marks the solver initiated, whereas FinalIK logs an error and returns without
            // setting up.
            Initiate(references?.root);
        }
    }
}
