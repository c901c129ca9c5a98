/*
 * Switches an avatar between four body setups by swapping the Animator controller and rewriting
 * VRIK bone references and solver weights. The two full types restore originalValues; the other
 * two clear the references and zero the weights. The sit body target gets originalValues for the
 * two standing types and null for the sitting ones. The sitting rotation constraint is enabled
 * only for sitting types, and lastSwap skips a request for the type already applied.
 */
using RootMotion.FinalIK;
using UnityEngine;
using SELSABEXSitTriggerBodyPlaceTarget = VXRLSitTriggerBodyPlaceTarget;

public class IKSwapper : MonoBehaviour
{
    [SerializeField] VRIK vrikComponent;
    [SerializeField] Animator animator;
    [SerializeField] MatchPlayerRotation sittingParentConstraint;

    [SerializeField] RuntimeAnimatorController fullBodyController;
    [SerializeField] RuntimeAnimatorController halfBodyController;

    /// <summary>
    /// Snapshot that the full setups restore.
    /// </summary>
    [SerializeField] VRIKValues originalValues;

    /// <summary>
    /// Starts at FullStanding, the first enum member, so a first SwapTo(FullStanding) returns
    /// without applying anything.
    /// </summary>
    SwapType lastSwap;
    public enum SwapType
    {
        FullStanding,
        HalfStanding,
        FullSitting,
        HalfSitting
    }

    /// <summary>
    /// SetIKValues reads only the bone references and the arm and leg bend weights from this class.
    /// The whole object is also passed on to BodyPlaceTarget.SetIKValues.
    /// </summary>
    [System.Serializable]
    public class VRIKValues
    {
        public float leftArmPositionWeight;
        public float leftArmRotationWeight;
        public float leftArmShoulderRotationWeight;
        public float leftArmShoulderTwistWeight;
        public float leftArmBendGoalWeight;

        public float rightArmPositionWeight;
        public float rightArmRotationWeight;
        public float rightArmShoulderRotationWeight;
        public float rightArmShoulderTwistWeight;
        public float rightArmBendGoalWeight;

        public float leftLegBendGoalWeight;
        public float leftLegBendToTargetWeight;

        public float rightLegBendGoalWeight;
        public float rightLegBendToTargetWeight; 
        
        public Transform leftShoulder;
        public Transform leftUpperArm;
        public Transform leftForearm;
        public Transform leftHand;

        public Transform rightShoulder;
        public Transform rightUpperArm;
        public Transform rightForearm;
        public Transform rightHand;

        public Transform leftThigh;
        public Transform leftCalf;
        public Transform leftFoot;
        public Transform leftToes;

        public Transform rightThigh;
        public Transform rightCalf;
        public Transform rightFoot;
        public Transform rightToes;

        public float leftLegPositionWeight;
        public float leftLegRotationWeight;
        public float rightLegPositionWeight;
        public float rightLegRotationWeight;

        public float pelvisMaintain;
        public float pelvisPositionWeight;

        public float neckStiffness;
        public float minHeadHeight;

        public Transform leftLegTarget;
        public Transform leftKneeTarget;
        public Transform rightLegTarget;
        public Transform rightKneeTarget;
        public Transform pevlisTarget;
    }



    public void SwapTo(SwapType target, SELSABEXSitTriggerBodyPlaceTarget BodyPlaceTarget) {
        if (lastSwap == target) return;

        // True for FullStanding and FullSitting.
        bool full = target == SwapType.FullStanding || target == SwapType.FullSitting;
        // True for both standing types. Example: HalfSitting gives full false and half false, so
        // it gets the half-body controller, cleared references, null for the body target and an
        // enabled constraint.
        bool half = target == SwapType.FullStanding || target == SwapType.HalfStanding;

        animator.runtimeAnimatorController = full ? fullBodyController : halfBodyController;

        // A null argument clears the VRIK references and weights instead of restoring them.
        SetIKValues(full ? originalValues : null);
        // BodyPlaceTarget is used on every call that passes the lastSwap check.
        BodyPlaceTarget.SetIKValues(vrikComponent, half ? originalValues : null);
        sittingParentConstraint.enabled = !half;

        // Recorded only after every change has been applied.
        lastSwap = target;
    }
    
    /// <summary>
    /// With null, every reference listed is set to null and every weight to 0; otherwise each is
    /// copied from values. One null check per line lets a single call cover both arms and both
    /// legs.
    /// </summary>
    void SetIKValues(VRIKValues values) {
        vrikComponent.references.leftShoulder = values != null ? values.leftShoulder : null;
        vrikComponent.references.leftUpperArm = values != null ? values.leftUpperArm : null;
        vrikComponent.references.leftForearm = values != null ? values.leftForearm : null;
        vrikComponent.references.leftHand = values != null ? values.leftHand : null;

        vrikComponent.references.rightShoulder = values != null ? values.rightShoulder : null;
        vrikComponent.references.rightUpperArm = values != null ? values.rightUpperArm : null;
        vrikComponent.references.rightForearm = values != null ? values.rightForearm : null;
        vrikComponent.references.rightHand = values != null ? values.rightHand : null;

        vrikComponent.references.leftThigh = values != null ? values.leftThigh : null;
        vrikComponent.references.leftCalf = values != null ? values.leftCalf : null;
        vrikComponent.references.leftFoot = values != null ? values.leftFoot : null;
        vrikComponent.references.leftToes = values != null ? values.leftToes : null;

        vrikComponent.references.rightThigh = values != null ? values.rightThigh : null;
        vrikComponent.references.rightCalf = values != null ? values.rightCalf : null;
        vrikComponent.references.rightFoot = values != null ? values.rightFoot : null;
        vrikComponent.references.rightToes = values != null ? values.rightToes : null;

        vrikComponent.solver.leftArm.positionWeight = values != null ? values.leftArmPositionWeight : 0;
        vrikComponent.solver.leftArm.rotationWeight = values != null ? values.leftArmRotationWeight : 0;
        vrikComponent.solver.leftArm.shoulderRotationWeight = values != null ? values.leftArmShoulderRotationWeight : 0;
        vrikComponent.solver.leftArm.shoulderTwistWeight = values != null ? values.leftArmShoulderTwistWeight : 0;
        vrikComponent.solver.leftArm.bendGoalWeight = values != null ? values.leftArmBendGoalWeight : 0;

        vrikComponent.solver.rightArm.positionWeight = values != null ? values.rightArmPositionWeight : 0;
        vrikComponent.solver.rightArm.rotationWeight = values != null ? values.rightArmRotationWeight : 0;
        vrikComponent.solver.rightArm.shoulderRotationWeight = values != null ? values.rightArmShoulderRotationWeight : 0;
        vrikComponent.solver.rightArm.shoulderTwistWeight = values != null ? values.rightArmShoulderTwistWeight : 0;
        vrikComponent.solver.rightArm.bendGoalWeight = values != null ? values.rightArmBendGoalWeight : 0;

        vrikComponent.solver.leftLeg.bendGoalWeight = values != null ? values.leftLegBendGoalWeight : 0;
        vrikComponent.solver.leftLeg.bendToTargetWeight = values != null ? values.leftLegBendToTargetWeight : 0;

        vrikComponent.solver.rightLeg.bendGoalWeight = values != null ? values.rightLegBendGoalWeight : 0;
        vrikComponent.solver.rightLeg.bendToTargetWeight = values != null ? values.rightLegBendToTargetWeight : 0;
    }
}
