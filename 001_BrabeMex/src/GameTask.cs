/*
 * Holds one task as an asset: its components, its data and the callbacks raised as it moves
 * through its life. Init runs each component's Init once. After that the task is made available,
 * completed, abandoned or primed, and each change raises the matching callback. Availability and
 * completion are linked: Completed can only be set while the task is available. Prime, Abandon and
 * Reset clear both fields directly, bypassing the setters.
 */
using System.Collections.Generic;
using UnityEngine;
using static Control;

[CreateAssetMenu(fileName = "New Task", menuName = "ScriptableObjects/Task", order = 100)]
public class GameTask : ScriptableObject
{
    /// <summary>
    /// Flag set of the component types this task has; the indexer checks it before searching
    /// m_keys.
    /// </summary>
    [SerializeField] private TaskComponent.Type m_key;

    [SerializeReference]
    public List<TaskComponent> components = new List<TaskComponent>();

    /// <summary>
    /// Kept parallel to components: the type at index i in this list names the component at index
    /// i.
    /// </summary>
    [SerializeField]
    private List<TaskComponent.Type> m_keys = new List<TaskComponent.Type>();

    [System.NonSerialized]
    public bool isTest;

    public string sheetsID = "";
    public int index = -1;

    public Assignment Assignment;

    public delegate void OnAvailableEvent(GameTask task);

    public System.Action<GameTask> OnComplete;
    public System.Action<GameTask> OnAbandon;
    public System.Action<GameTask> OnInitialize;
    public System.Action<GameTask> OnPrime;
    public System.Action<GameTask> OnReject;
    public System.Action<GameTask> OnStopAudio;
    public System.Action<GameTask> PauseTime;
    public System.Action<GameTask> PlayTime;
    public System.Action<GameTask> PauseIncorrectTime;
    public System.Action<GameTask> ResumeIncorrectTime;
    public System.Action<GameTask> OnCallPrevious;

    public TaskComponent.Type Key { get => m_key; set => m_key = value; }
    public List<TaskComponent.Type> Keys { get => m_keys; set => m_keys = value; }
    public List<TaskComponent> Values { get => components; set => components = value; }

    /// <summary>
    /// Returns null when the flag is absent or the type isn't in m_keys. Otherwise it uses the
    /// type's position in m_keys to pick from components, so both lists must stay aligned.
    /// </summary>
    public TaskComponent this[TaskComponent.Type key]
    {
        get
        {
            if (!m_key.HasFlag(key))
                return null;
            else
            {
                int index = m_keys.IndexOf(key);
                if (index < 0)
                    return null;
                else
                    return components[index];
            }
        }
    }

    [System.NonSerialized]
    private bool initialized;
    private bool completed;
    private bool available;

    public bool Initialized { get { return initialized; } }
    public bool Completed
    {
        get { return completed; }
        // Ignored once completed or while unavailable; otherwise stores the value and raises
        // OnComplete, even when the value is false.
        set
        {
            if (completed || !available)
                return;

            completed = value;
            OnComplete?.Invoke(this);
        }
    }
    public bool Available
    {
        get { return available; }
        // One-way: once true, further sets do nothing until Prime, Abandon or Reset clears the
        // field.
        private set
        {
            if (available)
                return;

            available = value;
            OnAvailable?.Invoke(this);
        }
    }

    public OnAvailableEvent OnAvailable;
    public TaskData data;


    /// <summary>
    /// Returns the first component of type T in list order, or null if there is none.
    /// </summary>
    public T GetTaskComponent<T>() where T : TaskComponent
    {
        foreach (TaskComponent c in components)
        {
            if (c is T)
                return c as T;
        }

        return null;
    }

    public bool GetTaskComponent<T>(out T taskComponent) where T : TaskComponent
    {
        foreach (TaskComponent c in components)
        {
            if (c is T)
            {
                taskComponent = c as T;
                return true;
            }
        }

        taskComponent = null;
        return false;
    }

    public bool GetField<T>(Field.Attribute attribute, out T field) where T : Field
    {
        if (data != null)
        {
            return data.GetField<T>(attribute, out field);
        }
        else
        {
            field = null;
            return false;
        }
    }

    public T GetField<T>(Field.Attribute attribute) where T : Field
    {
        if (data != null)
        {
            return data.GetField<T>(attribute);
        }
        else
        {
            return null;
        }
    }

    public VXRLTranslation GetTitleTranslation()
    {
        return data?.GetTitleTranslation();
    }

    public VXRLTranslation GetFieldTranslation(Field.Attribute attribute)
    {
        return data?.GetTranslation(attribute);
    }

    public VXRLTranslation GetAnswerTranslation(Answer answer)
    {
        return data?.GetAnswerTranslation(answer);
    }

    /// <summary>
    /// Returns false and does nothing on a second call; components initialise in list order before
    /// OnInitialize is raised.
    /// </summary>
    public virtual bool Init()
    {
        if (initialized)
            return false;

        initialized = true;

        for (int i = 0; i < components.Count; ++i)
            components[i].Init(this);

        OnInitialize?.Invoke(this);
        return true;
    }

    /// <summary>
    /// A full reset also drops the OnComplete, OnAvailable, OnPrime and OnStopAudio subscribers;
    /// the other callbacks keep theirs.
    /// </summary>
    public void Reset(bool fullReset)
    {
        completed = false;
        available = false;
        isTest = false;

        if (fullReset)
        {
            OnComplete = null;
            OnAvailable = null;

            OnPrime = null;

            OnStopAudio = null;
        }
    }

    public void StopAudio()
    {
        OnStopAudio?.Invoke(this);
    }

    public void RejectTask()
    {
        OnReject?.Invoke(this);
    }

    public virtual void Prime()
    {
        available = false;
        completed = false;
        OnPrime?.Invoke(this);
    }

    public virtual void Abandon()
    {
        if (available)
        {
            completed = false;
            available = false;
            OnAbandon?.Invoke(this);
        }
    }

    public void MakeAvailable(Assignment assignment = null)
    {
        if (Available)
            return;

        // Reads data.Title, so data must be set before a task is made available.
        Debug.Log("Task Available: " + data.Title);
        if (assignment != null)
        {
            this.Assignment = assignment;
        }
        Available = true;
    }

    public virtual bool IsDerived()
    {
        return false;
    }

    public virtual void CompleteTask()
    {
        Completed = true;
    }

    public virtual void CallPreviousTask()
    {
        // Abandon raises OnAbandon only if the task was available; OnCallPrevious is raised either
        // way.
        Abandon();
        OnCallPrevious?.Invoke(this);
    }

    /// <summary>
    /// Unlike the Completed setter, this skips the availability check, so a task that isn't
    /// available can still complete.
    /// </summary>
    public virtual void MarkComplete()
    {
        if (!completed)
        {
            completed = true;
            OnComplete?.Invoke(this);
        }
    }
}
