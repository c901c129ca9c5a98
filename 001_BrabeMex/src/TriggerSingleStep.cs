/*
 * Sends a task ID to the step manager on the first call only; clearing the public called flag
 * allows another call.
 */
using UnityEngine;

public class TriggerSingleStep : MonoBehaviour
{
    [SerializeField] private ModuleStepManager stepManager;

    public bool called;

    public void CallSingleStep(string taskName)
    {
        if(!called)
        { 
            stepManager.CompleteTask(taskName);
            called = true;
        }
    }
}
