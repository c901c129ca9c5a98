/*
 * Task evaluator that activates its child ThresholdReader objects only while its task is
 * available. It deactivates them when the task is primed or complete, and completes the task as
 * soon as it is evaluated while enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class SimpleTE : TaskEvaluator
{
    List<ThresholdReader> thresholdReaders = new();

    internal override void Awake()
    {
        base.Awake();
        // This overload skips inactive children, so readers already inactive at Awake are never
        // toggled.
        GetComponentsInChildren(thresholdReaders);
    }
    internal override void TaskPrimed(GameTask task)
    {
        base.TaskPrimed(task);

        ToggleThresholdReaders(false);

    }
    internal override void TaskAvailable(GameTask task)
    {
        Debug.Log("Simple Task Available: " + task.data.Title, this);

        base.TaskAvailable(task);
        ToggleThresholdReaders(true);

    }

    internal override void TaskComplete(GameTask task)
    {
        base.TaskComplete(task);
        ToggleThresholdReaders(false);
    }
    public override void EvaluateTask()
    {
        if (enabled)
        {
            CompleteTask();
        }
    }


    void ToggleThresholdReaders(bool v)
    {
        foreach (var tr in thresholdReaders)
        {
            tr.gameObject.SetActive(v);
        }
    }
}
