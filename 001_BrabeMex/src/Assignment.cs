using NaughtyAttributes;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An assignment is made up of many MODULES(tasks), pay us in MONEY(score) to get your SCORE(share?) up
/// </summary>
[CreateAssetMenu(fileName = "New Assignment", menuName = "ScriptableObjects/Assignment", order = 100)]
public class Assignment : ScriptableObject
{
    public string Name;

    /// <summary>
    /// This is the function that will be called most likely by the assignment manager,
    /// On complete subscribers will see an assigment as completed
    /// </summary>
    public Action<Assignment> OnComplete;
    public Action<Assignment> OnStart;

    /// <summary>
    /// This function is to update the main display
    /// </summary>
    public Action<GameTask> OnNextTask;

    /// <summary>
    /// Informs the observers that a task was rejected
    /// </summary>
    public Action<GameTask> OnTaskRejected;

    /// <summary>
    /// This function is called after finishing a task and before completing one,
    /// Here, all the UI and modules init() functions, as well as their availablity
    /// is updated
    /// </summary>
    public Action PrimeTasks;

    public Func<bool> InitTasks;

    /// <summary>
    /// List of tasks, "snap on" modules that this assigment requires,
    /// before you can complete an assigment, all the tasks in here must be in order
    /// </summary>
    public List<GameTask> tasks = new List<GameTask>();


    public bool NonLinear;
    [TextArea] public string Description;

    /// <summary>
    /// NonSerialized so runtime progress is not kept in the asset.
    /// </summary>
    [NonSerialized] private int taskIndex = 0;
    [NonSerialized] private bool initialized = false;
    [NonSerialized] public bool started = false;

    public string sheetsID;

    public void Prime()
    {
        Debug.Log("Assigment Primed: " + Name);
        InitTasks?.Invoke();
        PrimeTasks?.Invoke();
    }
    public void Start()
    {
        Debug.Log("Assigment Started: " + Name);

        OnStart?.Invoke(this);
        // Non-linear assignments open every task at once; TaskCompleted advances past the tasks
        // already completed out of order.
        if (NonLinear)
        {
            foreach (GameTask task in tasks)
            {
                task.MakeAvailable(this);
            }
        }
        else 
        {
            CurrentTask.MakeAvailable(this);    
        }

        started = true;
    }

    public GameTask CurrentTask => tasks[taskIndex];
    public bool Completed => taskIndex >= tasks.Count;
    public int CurrentTaskIndex => taskIndex;

    /// <summary>
    /// Resets all subscriptions, and "uncompletes" all the tasks, does not need to be called for normal use
    /// </summary>
    public void Reset(bool fullReset)
    {
        OnComplete = null;
        OnStart = null;
        OnNextTask = null;
        OnTaskRejected = null;
        PrimeTasks = null;
        InitTasks = null;
        // InitTasks and PrimeTasks are cleared again below; the second clear has no further
        // effect.
        taskIndex = 0;

        started = false;
        initialized = false;

        InitTasks = null;
        PrimeTasks = null;

        for (int i = 0; i < tasks.Count; i++)
        {
            GameTask task = tasks[i];
            if (fullReset) task.Reset(true);
            else task.Reset(false);
        }
    }


    /// <summary>
    /// Called by the assignment manager, ecents dont get subscribed twice.
    /// </summary>
    /// <returns></returns>
    public bool Init(bool runAsTest = false)
    {
        if (initialized) return false;

        for (int i = 0; i < tasks.Count; i++)
        {
            GameTask task = tasks[i];
            tasks[i].OnComplete += this.TaskCompleted;
            tasks[i].OnCallPrevious += this.PreviousTask;
            InitTasks += task.Init;
            PrimeTasks += task.Prime;
            // Passes the delegate's current value, so subscribers attached to OnTaskRejected later
            // are not reached from here.
            task.OnReject += OnTaskRejected;
            task.isTest = runAsTest;
        }

        initialized = true;
        return true;
    }

    public virtual void CompleteAssignment()
    {
        Debug.Log("Complete Assignment by method");

        OnComplete?.Invoke(this);
    }

    public virtual void TaskCompleted(GameTask task)
    {
        Debug.Log("Task complete, " + (taskIndex + 1) + "/" + tasks.Count);
        // Only the current task advances the index; a later task completed first is passed over
        // once the current one completes.
        if (task != tasks[taskIndex]) return;

        taskIndex++;
        while (NonLinear && !Completed && CurrentTask.Completed) taskIndex++;

        if (Completed)
        {
            Debug.Log("Assignment Complete by task");
            OnComplete?.Invoke(this);
            return;
        }

        var task_ = CurrentTask;

        if (!NonLinear)
        {
            task_.MakeAvailable(this);
        }

        OnNextTask?.Invoke(task_);

    }

    public virtual void PreviousTask(GameTask task)
    {
        // Moving back is only allowed from the current task, and never from the first task.
        if (task != tasks[taskIndex] || taskIndex == 0) return;

        taskIndex--;

        var task_ = CurrentTask;

        // The earlier task is abandoned before it is made available again, so it restarts cleanly.
        task_.Abandon();

        task_.MakeAvailable(this);

        OnNextTask?.Invoke(task_);
    }
}
