/*
 * Holds inspector-set pairs, each tying a ParentConstraint to a ReParentTransform; the component
 * has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Serialization;
using BrabeMex.SELSABEXCreatorSpaces;
using static BrabeMex.VXRLPlayerSpawnPoint;

namespace PlayerInteracting.Hands
{
    public class CreatorSpaceConnector : MonoBehaviour
    {
        public ParentConstraintLinker[] ParentConstraintLinkers;
        
        [System.Serializable]
        public struct ParentConstraintLinker
        {
            public ParentConstraint constraint;
            public ReParentTransform reparent;
        }
    }
}
