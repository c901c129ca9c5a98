/*
 * A Position evaluator that keeps its trigger volume's object active only while the task is
 * available. The object is turned off when the task is primed or complete and on when it becomes
 * available, each time after the base handling.
 */
using SolreTix.TriggerVolumes;

public class PositionTE : ExplanationTE
{
    public OnTriggerEvent onTriggerEvent;

    public override TaskEvaluator.Type TaskEvaluatorType { get => TaskEvaluator.Type.Position; }

    internal override void TaskPrimed(GameTask task)
    {
        base.TaskPrimed(task);
        onTriggerEvent?.gameObject.SetActive(false);
    }

    internal override void TaskAvailable(GameTask task)
    {
        base.TaskAvailable(task);
        onTriggerEvent?.gameObject.SetActive(true);
    }

    internal override void TaskComplete(GameTask task)
    {
        base.TaskComplete(task);
        onTriggerEvent?.gameObject.SetActive(false);
    }
}
