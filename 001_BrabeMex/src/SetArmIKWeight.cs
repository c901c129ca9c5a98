/*
 * Sets the ArmIK solver's rotation and position weights on this object to one shared value.
 */
using RootMotion.FinalIK;
using UnityEngine;

public class SetArmIKWeight : MonoBehaviour
{
    ArmIK armik;
    private void Awake()
    {
        armik = GetComponent<ArmIK>();
    }

    public void Set(float weight)
    {
        armik.solver.IKRotationWeight = weight;
        armik.solver.IKPositionWeight = weight;
    }
}
