/*
 * Points a VRIK solver's legs and pelvis at this seat's targets, or at the targets and weights in
 * a supplied IKSwapper.VRIKValues. With null values it uses the seat's own targets, full leg
 * weights and fixed spine fallbacks, and Update then lowers the pelvis weight as the head looks
 * down.
 */
using UnityEngine;
using Photon.Pun;

public class VXRLSitTriggerBodyPlaceTarget : MonoBehaviourPun
{
    public Transform leftFootTarget;
    public Transform rightFootTarget;
    public Transform leftKneeTarget;
    public Transform rightKneeTarget;
    public Transform pelvisTarget;
    bool dynamicallySettingPelvis = false;

    RootMotion.FinalIK.VRIK cachedVrikComponent;
    public void SetIKValues(RootMotion.FinalIK.VRIK vrikComponent, IKSwapper.VRIKValues values)
    {
        vrikComponent.solver.leftLeg.positionWeight = values?.leftLegPositionWeight ?? 1f;
        vrikComponent.solver.leftLeg.rotationWeight = values?.leftLegRotationWeight ?? 1f;
        vrikComponent.solver.rightLeg.positionWeight = values?.rightLegPositionWeight ?? 1f;
        vrikComponent.solver.rightLeg.rotationWeight = values?.rightLegRotationWeight ?? 1f;
        vrikComponent.solver.spine.maintainPelvisPosition = values?.pelvisMaintain ?? 0f;
        vrikComponent.solver.spine.neckStiffness = values?.neckStiffness ?? 0f;
        cachedVrikComponent = vrikComponent;
        // Only the null case hands pelvis weight to Update; supplied values set their own weight,
        // or keep the current one when theirs is null.
        dynamicallySettingPelvis = values == null;
        vrikComponent.solver.spine.pelvisPositionWeight = values?.pelvisPositionWeight ?? vrikComponent.solver.spine.pelvisPositionWeight; 

        vrikComponent.solver.leftLeg.target = values == null ? leftFootTarget : values.leftLegTarget; 
        vrikComponent.solver.leftLeg.bendGoal = values == null ? leftKneeTarget : values.leftKneeTarget;
        vrikComponent.solver.rightLeg.target = values == null ? rightFootTarget : values.rightLegTarget;
        vrikComponent.solver.rightLeg.bendGoal = values == null ? rightKneeTarget : values.rightKneeTarget;
        vrikComponent.solver.spine.pelvisTarget = values == null ? pelvisTarget : values.pevlisTarget;
        vrikComponent.solver.spine.minHeadHeight = values?.minHeadHeight ?? 0.4f;
    }

    void Update()
    {
        if (!dynamicallySettingPelvis)
            return;
        if (!cachedVrikComponent)
            return;
        if (!cachedVrikComponent.references.head)
            return;

        // pitch is the clamped dot of head forward with straight down. A level gaze gives 0 and
        // weight 1, looking straight down gives 1 and weight 0.5, and a dot of 0.5 gives 0.75.
        float pitch = Mathf.Clamp01(Vector3.Dot(cachedVrikComponent.references.head.forward, Vector3.down));
        float newPelvisWeight = Mathf.Lerp(1f, .5f, pitch);
        cachedVrikComponent.solver.spine.pelvisPositionWeight = newPelvisWeight;
    }
}
