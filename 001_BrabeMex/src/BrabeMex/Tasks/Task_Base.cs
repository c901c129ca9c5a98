/*
 * Defines a step-based Task built from a TaskDefinition, plus serializable container types. A Task
 * counts its unfinished steps when it is constructed and adjusts the count as steps are marked. It
 * raises its complete callback when the count reaches zero and its incomplete callback when a step
 * is undone.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace BrabeMex.Tasks
{
    [Serializable]
    public class TaskGroup
    {
        public List<GameObject> taskedObjects = new List<GameObject>();
    }
    [Serializable]
    public class TaskG<T>
    {
        public int hello;
    }
    [Serializable]
    public class Task
    {
        public Action<Task> onTaskMarkedComplete, onTaskMarkedIncomplete;

        [SerializeField, AllowNesting, ReadOnly]
        private bool isComplete = false;
        private int tasksLeft;

        public string taskDescription;

        public TaskDefinition definition;

        public List<TaskStep> taskSteps;

        public void SetComplete()
        {
            isComplete = true;
            onTaskMarkedComplete?.Invoke(this);
        }
        public void SetIncomplete()
        {
            isComplete = false;
            onTaskMarkedIncomplete?.Invoke(this);
        }

        public bool IsComplete() { return isComplete; }

        public void MarkStepComplete(int index)
        {
            if(definition.taskSteps[index].isComplete)
                return;

            definition.taskSteps[index].isComplete = true;
            // For example, 3 steps with 1 already done start at 2. Marking the other two brings
            // the count to 0 and calls SetComplete.
            tasksLeft--;
            if(tasksLeft <= 0 && !IsComplete())
                SetComplete();
        }
        public void MarkStepIncomplete(int index)
        {
            if(!definition.taskSteps[index].isComplete)
                return;

            definition.taskSteps[index].isComplete = false;
            tasksLeft++;
            if(IsComplete())
                SetIncomplete();
        }

        public bool StepIsComplete(int index)
        {
            return taskSteps[index].isComplete;
        }

        public Task(TaskDefinition definition)
        {
            this.definition = definition;
            // The list and its steps are shared with the definition asset, not copied, so step
            // marks show on the asset and on every Task built from it.
            this.taskSteps = definition.taskSteps;

            tasksLeft = 0;
            foreach(TaskStep step in taskSteps)
                if(!step.isComplete)
                    tasksLeft++;
        }


    }
    [Serializable]
    public class GameObject_Task_Dictionary : SerializableDictionary<GameObject, Task>
    { }
    [Serializable]
    public class string_TaskGroup_Dictionary : SerializableDictionary<string, TaskGroup>
    { }
    [Serializable]
    public class TaskGroup_GameObject_Dictionary : SerializableDictionary<TaskDefinition, TaskGroup>
    { }
}
