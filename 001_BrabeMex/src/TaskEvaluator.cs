/*
 * Abstract MonoBehaviour that listens to a GameTask's availability, prime, completion and abandon
 * events and passes them on as inspector UnityEvents. Some events are split by whether the task is
 * a test and whether its Checklist passes. It subscribes in Awake, and the subbed flag stops
 * OnDisable and OnEnable from removing or adding the handlers twice. GetTaskEvaluatorType maps the
 * Type enum to a concrete subclass, with SimpleTE for Default and any unlisted value.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public abstract class TaskEvaluator : MonoBehaviour
{

    public enum Type
    {
        Default,
        Inspect,
        Position,
        Explanation
    } 

    [SerializeField]
    public GameTask task;

    [SerializeField]
    public GameTask spanishTask;

    public virtual Type TaskEvaluatorType => Type.Default;

    public UnityEvent OnAvailable;
    public UnityEvent OnAvailableNonTest;
    public UnityEvent OnPrimed;
    public UnityEvent OnPrimedNonTest;
    public UnityEvent OnPrimedFailOnly;
    public UnityEvent OnPrimedPassOnly;
    public UnityEvent OnTaskComplete;
    public UnityEvent OnTaskCompleteFailOnly;
    public UnityEvent OnTaskCompletePassOnly;

    [SerializeField] 
    private bool taskPasses;
    private bool subbed;

    public GameTask Task
    {
        get => this.task;
        set => this.task = value;
    }

    public static System.Type GetTaskEvaluatorType(Type type)
    {
        switch (type)
        {
            case Type.Position:
                return typeof(PositionTE);
            case Type.Inspect:
                return typeof(InspectTE);
            case Type.Explanation:
            return typeof(ExplanationTE);
            default:
                return typeof(SimpleTE);
        }
    }

    internal virtual void Awake()
    {
        // Awake needs task to be assigned in the inspector before it runs.
        task.OnAvailable += TaskAvailable;
        task.OnComplete += TaskComplete;
        task.OnPrime += TaskPrimed;
        task.OnAbandon += this.AbandonTask;
        this.subbed = true;
    }

    internal virtual void OnDisable()
    {
        if (this.subbed)
        {
            task.OnAvailable -= TaskAvailable;
            task.OnComplete -= TaskComplete;
            task.OnPrime -= TaskPrimed;
            task.OnAbandon -= this.AbandonTask;
            this.subbed = false;
        }
    }

    internal virtual void OnEnable()
    {
        // Unity calls OnEnable after Awake. Awake has already set subbed, so the first OnEnable
        // adds no second set of handlers.
        if (!this.subbed)
        {
            task.OnAvailable += TaskAvailable;
            task.OnComplete += TaskComplete;
            task.OnPrime += TaskPrimed;
            task.OnAbandon += this.AbandonTask;
            this.subbed = true;
        }
    }

    internal virtual void TaskAvailable(GameTask task)
    {
        Debug.Log("Task Available");
        // Turns this behaviour on when its task becomes available, then fires the non-test event
        // before the general one.
        this.enabled = true;
        if (!task.isTest)
        {
            OnAvailableNonTest?.Invoke();
        }
        OnAvailable?.Invoke();
    }

    public virtual void EvaluateTask()
    {

    }

    internal virtual void TaskComplete(GameTask task)
    {
        Debug.Log("Task Complete", this);
        Checklist checklist;
        if (task.GetTaskComponent(out checklist))
        {
            this.taskPasses = checklist.passes;

            //handle conditional event for fail/pass
            if (checklist.passes)
                OnTaskCompletePassOnly?.Invoke();
            else
                OnTaskCompleteFailOnly?.Invoke();
        }

        // OnTaskComplete fires after the pass or fail event, and it also fires when the task has
        // no Checklist.
        OnTaskComplete?.Invoke();
    }

    internal virtual void AbandonTask(GameTask task)
    {
    }

    internal virtual void CompleteTask()
    {
        // Marks completion only for a task that is available and not yet completed. Otherwise the
        // call does nothing.
        if (!task.Completed && task.Available)
        {
            task.Completed = true;
        }
    }

    internal virtual void TaskPrimed(GameTask task)
    {
        if (!task.isTest)
        {
            OnPrimedNonTest?.Invoke();
        }
        
        Checklist checklist;
        if (task.GetTaskComponent(out checklist))
        {
            Debug.Log(task.data.Title + " Checklist Primed: " + checklist.Passes.ToString());
            this.taskPasses = checklist.Passes;

            //handle conditional event for fail/pass
            if (checklist.Passes)
                OnPrimedPassOnly?.Invoke();
            else
                OnPrimedFailOnly?.Invoke();
        }

        Debug.Log(task.data.Title + " Primed");
        // OnPrimed fires last, after the non-test event and the pass or fail event.
        OnPrimed?.Invoke();
    }
}
