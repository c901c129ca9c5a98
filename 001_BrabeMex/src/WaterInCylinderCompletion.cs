/*
 * Completes objective 2 whenever a collider enters this trigger, passes
 * IsTaggedAs("graduated_cylinder") and carries a FluidContainer whose CheckForKey("water1ml")
 * returns true.
 */
using UnityEngine;
using BrabeMex;
using BrabeMex.Fluids;
using BrabeMex.Misc;

public class WaterInCylinderCompletion : MonoBehaviour
{

    private void OnTriggerEnter(Collider other)
    {
        // received fluid contianer
        if (other.gameObject.IsTaggedAs("graduated_cylinder") && other.GetComponent<FluidContainer>() && other.GetComponent<FluidContainer>().CheckForKey("water1ml", out string key))
        {
            VXRLModuleCompletion.CompleteObjective(2);
        }
    }

}
