// Stands in for FinalIK's IK component and solver base (RootMotion.FinalIK): the weights and targets that are set,
// kept as they are; no bones are solved here.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public abstract class IKSolver
    {
        public Vector3 IKPosition;
        public float IKPositionWeight = 1f;
        public bool initiated { get; private set; }
        protected Transform root;

        public void Initiate(Transform root)
        {
            this.root = root;
            initiated = true;
        }

        public void FixTransforms() { }
    }

    public abstract class IK : MonoBehaviour
    {
        public abstract IKSolver GetIKSolver();

        protected virtual void Start()
        {
            if (!GetIKSolver().initiated) GetIKSolver().Initiate(transform);
        }
    }
}
