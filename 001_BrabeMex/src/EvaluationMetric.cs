/*
 * Metric attached to a GameTask that hooks the task's events once base.Init succeeds. In group
 * mode, each time the head task is primed it resets the counters and subscribes to the completion
 * of every grouped task. Otherwise it listens to the task's own completion. The start time is
 * recorded when the head task becomes available, and TotalTime is measured from it.
 */
using UnityEngine;

public class EvaluationMetric : Metric<bool>
{
    public bool GroupEvaluation;
    public string GroupTaskName;
    private bool groupTaskPassed = true;
    private int groupTotal = 0;
    private int groupCount = 0;
    private float groupTime = 0f;

    private float TotalTime => Time.time - TaskStartTime;
    private float TaskStartTime;

    public override bool Init(GameTask task)
    {
        if (!base.Init(task))
        {
            return false;
        }

        if (GroupEvaluation)
        {
            task.OnPrime += HandleGroupHead;
        }
        else
        {
            task.OnComplete += SendEvaluation;
        }
        task.OnAvailable += SetStartTime;
        return true;
    }

    private void SetStartTime(GameTask task)
    {
        TaskStartTime = Time.time;
    }

    private void SendEvaluation(GameTask task)
    {
        var checklist = task.GetTaskComponent<Checklist>();
    }

    private void HandleGroupHead(GameTask task)
    {
        var groupTasks = task.GetTaskComponent<GroupHead>().groupTasks;
        groupTotal = 0;
        groupCount = 0;
        groupTime = 0f;
        groupTaskPassed = true;
        foreach (var t in groupTasks)
        {
            // Removing before adding keeps exactly one subscription per grouped task when the head
            // is primed more than once.
            t.OnComplete -= CountGroupNodes;
            t.OnComplete += CountGroupNodes;
            groupTotal++;
        }
    
    }

    private void CountGroupNodes(GameTask task)
    {
        Debug.Log("CountGroupNodes Called Here");
        var checklist = task.GetTaskComponent<Checklist>();
        // A task without a Checklist counts as passed.
        if (checklist != null && !checklist.userPassed)
        {
            Debug.Log("Tire Task Failed Here: " + task.data.Title);
            groupTaskPassed = false;
        }
        groupCount++;
        // Each completion adds its elapsed time since the head became available, so tasks
        // finishing at 3 s and 5 s add 8 to groupTime.
        groupTime += TotalTime;
    }
}
