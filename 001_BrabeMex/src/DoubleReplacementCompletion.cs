/*
 * Tracks five reaction results, each marked by its own public method, and completes objective 4
 * once all five are marked, in any order. The flags are never cleared, so repeated calls before
 * completion change nothing. After completion, each further call completes objective 4 again.
 */
using UnityEngine;
using BrabeMex;

public class DoubleReplacementCompletion : MonoBehaviour
{
    private bool hasCompletedCopper_ii_Carbonate;
    private bool hasCompletedAluminum_Carbonate;
    private bool hasCompletedSilver_Phosphate;
    private bool hasCompletedCopper_ii_Phosphate;
    private bool hasCompletedAluminum_Phosphate;


    public void CompleteCopper_ii_Carbonate()
    {
        hasCompletedCopper_ii_Carbonate = true;
        CheckCompletion();
    }

    public void CompleteAluminum_Carbonate()
    {
        hasCompletedAluminum_Carbonate = true;
        CheckCompletion();
    }

    public void CompleteSilver_Phosphate()
    {
        hasCompletedSilver_Phosphate = true;
        CheckCompletion();
    }

    public void CompleteCopper_ii_Phosphate()
    {
        hasCompletedCopper_ii_Phosphate = true;
        CheckCompletion();
    }

    public void CompleteAluminum_Phosphate()
    {
        hasCompletedAluminum_Phosphate = true;
        CheckCompletion();
    }

    /// <summary>
    /// Public, so it can also be called directly; it does nothing until all five flags are true.
    /// </summary>
    public void CheckCompletion()
    {
        if (hasCompletedCopper_ii_Carbonate && hasCompletedAluminum_Carbonate &&
            hasCompletedSilver_Phosphate && hasCompletedCopper_ii_Phosphate &&
            hasCompletedAluminum_Phosphate)
        {
            VXRLModuleCompletion.CompleteObjective(4); // MODULE COMPLETE
        }
    }
}
