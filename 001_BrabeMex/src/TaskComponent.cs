/*
 * Base for parts attached to a GameTask. Each component binds to one task only once, and can find
 * the other components of that task through the task's components list.
 */
using System;
using UnityEngine;

[Serializable]
public class TaskComponent
{
    [Serializable]
    [Flags]
    public enum Type 
    {
        None = 0,
        Metrics = 1,
        Checklist = 2,
        GroupNode = 4,
        GroupHead = 8,
        QuestionSettings = 16,
        All = -1
    }

    public bool enabled = true;

    [SerializeField]
    private GameTask task;
    

    [NonSerialized]
    protected bool initialized;

    public GameTask Task
    {
        get => this.task;
        set
        {
            // The setter only has an effect while no task is set, so this property cannot move a
            // bound component to another task.
            if (this.task == null)
            {
                this.task = value;
            }
        }
    }

    public T GetTaskComponent<T>()  where T: TaskComponent
    {
        if (this.task == null)
        {
            return null;
        }
        // Returns the first component that is a T, in list order, so a subclass of T that comes
        // earlier in the list is returned first.
        for (int i = 0; i < this.task.components.Count; i++)
        {
            if (this.task.components[i] is T)
            {
                return this.task.components[i] as T;
            }
        }
        return null;
    }

    public virtual bool Init(GameTask task)
    {
        // Binds at most once. A disabled component, or one already initialized, returns false and
        // keeps its current task.
        if (initialized || !enabled)
        {
            return false;
        }
        this.task = task;
        initialized = true;
        return true;
    }
}
