// Stands in for FinalIK's ArmIK (RootMotion.FinalIK): the arm solver's weights.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class ArmIK : IK
    {
        public IKSolverArm solver = new IKSolverArm();

        public override IKSolver GetIKSolver() => solver;
    }

    public class IKSolverArm : IKSolver
    {
        public float IKRotationWeight = 1f;
    }
}
