/*
 * Marks one task of a group as failing its checklist and all the others as passing. The failing
 * task is chosen at random the first time the head task is primed.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroupHead : TaskComponent
{
    [System.NonSerialized]
    protected bool initGroupTask;
    public List<GameTask> groupTasks = new List<GameTask>();

    public override bool Init(GameTask task)
    {
        if (!base.Init(task))
            return false;

        // Deferring the draw to priming lets tasks added to the group before then take part in it.
        task.OnPrime += InitializeGroupTask;

        AddTaskToGroup(task);
        return true;
    }

    public void AddTaskToGroup(GameTask task)
    {
        if (!groupTasks.Contains(task))
            groupTasks.Add(task);
    }

    private void InitializeGroupTask(GameTask task)
    {
        InitializeGroupTask();
    }

    public bool InitGroupTask => initGroupTask;

    public bool InitializeGroupTask()
    {
        // Runs once per instance; later calls return false and keep the first choice.
        if (initGroupTask)
            return false;

        // The upper bound is exclusive, so every registered task, including the head itself, is
        // equally likely.
        int rand = Random.Range(0, groupTasks.Count);

        foreach (GameTask t in groupTasks)
        {
            if (t == groupTasks[rand])
            {
                Checklist c = t.GetTaskComponent<Checklist>();
                if (c != null)
                    c.passes = false;
            }
            else
            {
                Checklist c = t.GetTaskComponent<Checklist>();
                if (c != null)
                    c.passes = true;
            }
        }

        initGroupTask = true;
        return true;
    }
}
