/*
 * Task evaluator for inspect tasks: it logs the task title when a task becomes available, passes
 * every other callback to ExplanationTE, and reports Type.Inspect as its evaluator type.
 */
using UnityEngine;

public class InspectTE : ExplanationTE
{
    public PointSelectable pointSelectable;


    internal override void TaskPrimed(GameTask task)
    {
        base.TaskPrimed(task);
    }

    internal override void TaskAvailable(GameTask task)
    {
        Debug.Log("PointSeletable Availabe From: " + task.data.Title);
        base.TaskAvailable(task);
    }

    internal override void TaskComplete(GameTask task)
    {
        base.TaskComplete(task);
    }

    public override Type TaskEvaluatorType => Type.Inspect;
}
