/*
 * Adds its own task to the group kept by the referenced head task's GroupHead during Init; without
 * a head task or a GroupHead, nothing is registered.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

[System.Serializable]
public class GroupNode : TaskComponent
{
    [SerializeField] private GameTask headTask;
    public GroupHead Head => (headTask == null) ? null : headTask.GetTaskComponent<GroupHead>();

    public GameTask HeadTask { get => headTask; private set => headTask = value; }

    public override bool Init(GameTask task)
    {
        if (!base.Init(task))
            return false;

        Head?.AddTaskToGroup(task);
        return true;
    }
}
