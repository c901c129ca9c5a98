/*
 * Records which of five metals have been identified, each through its own public method, and
 * completes objective 1 once all five are marked, in any order. The flags are never cleared, so
 * each call after that point completes objective 1 again.
 */
using UnityEngine;
using BrabeMex;

public class UnknownMetalCompletion : MonoBehaviour
{

    private bool completedMolybdenum = false;
    private bool completedCopper = false;
    private bool completedAluminum = false;
    private bool completedLead = false;
    private bool completedZinc = false;


    public void CompleteMolybdenum()
    {
        completedMolybdenum = true;
        CheckCompletion();
    }

    public void CompleteCopper()
    {
        completedCopper = true;
        CheckCompletion();
    }
    public void CompleteAluminium()
    {
        completedAluminum = true;
        CheckCompletion();
    }
    public void CompleteLead()
    {
        completedLead = true;
        CheckCompletion();
    }
    public void CompleteZinc()
    {
        completedZinc = true;
        CheckCompletion();
    }

    private void CheckCompletion()
    {
        if (completedMolybdenum && completedCopper && completedAluminum && completedLead && completedZinc)
        {
            VXRLModuleCompletion.CompleteObjective(1); // MODULE COMPLETE
        }
    }
}
