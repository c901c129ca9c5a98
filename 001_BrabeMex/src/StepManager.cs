/*
 * Shows step objects by string ID. Start hides every listed step and shows the first,
 * TriggerStepOnce activates a step at most once, and ResetSteps hides all steps again and forgets
 * which were triggered.
 */
using UnityEngine;
using System.Collections.Generic;

public class StepManager : MonoBehaviour
{
    [System.Serializable]
    public class StepEntry
    {
        public string stepID;
        public GameObject stepObject;
    }

    [Header("Steps to Manage (Will be disabled on start)")]
    public List<StepEntry> steps = new List<StepEntry>(); 
    private HashSet<string> triggeredSteps = new HashSet<string>();

    void Start()
    {
        foreach (var step in steps)
        {
            if (step.stepObject != null)
            {
                step.stepObject.SetActive(false);
            }
        }
        steps[0].stepObject.SetActive(true);
    }

    public void TriggerStepOnce(string stepID)
    {
        if (triggeredSteps.Contains(stepID)) return; 

        // Uses the first entry whose ID matches. The ID is recorded only when a step object was
        // actually activated, so an unknown ID can be retried.
        StepEntry stepEntry = steps.Find(s => s.stepID == stepID);
        if (stepEntry != null && stepEntry.stepObject != null)
        {
            stepEntry.stepObject.SetActive(true);
            triggeredSteps.Add(stepID);
        }
    }

    public void ResetSteps()
    {
        // Unlike Start, this also leaves the first step hidden.
        triggeredSteps.Clear();

        foreach (var step in steps)
        {
            if (step.stepObject != null)
            {
                step.stepObject.SetActive(false);
            }
        }
    }
}
