// Stands in for FinalIK's LookAtIK (RootMotion.FinalIK): the look-at target, bones and weights.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class LookAtIK : IK
    {
        public IKSolverLookAt solver = new IKSolverLookAt();

        public override IKSolver GetIKSolver() => solver;
    }

    public class IKSolverLookAt : IKSolver
    {
        [System.Serializable]
        public class LookAtBone
        {
            public Transform transform;
            public LookAtBone() { }
            public LookAtBone(Transform transform) { this.transform = transform; }
        }

        public Transform target;
        public LookAtBone head = new LookAtBone();
        public LookAtBone[] spine = new LookAtBone[0];
        public LookAtBone[] eyes = new LookAtBone[0];
        public float headWeight = 0.5f, eyesWeight = 1f;

        public void SetLookAtWeight(float weight) => IKPositionWeight = Mathf.Clamp01(weight);
    }
}
