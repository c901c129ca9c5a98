/*
 * Completes objective 1 when a collider enters this scale's trigger, passes IsTaggedAs("penny")
 * and carries a Penny whose hasMassChanged is true; each such entry completes it again.
 */
using UnityEngine;
using BrabeMex;
using BrabeMex.Experiments;
using BrabeMex.Misc;
using BrabeMex.Mass;

[RequireComponent(typeof(Scale))]
public class CheckPennyMass : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        // penny received
        if (other.gameObject.IsTaggedAs("penny") && other.GetComponent<Penny>() && other.GetComponent<Penny>().hasMassChanged)
        {
            VXRLModuleCompletion.CompleteObjective(1);
        }
    }
}
