/*
 * An asset that lists a task's steps as descriptions with completion flags. The inspector shows
 * each flag read-only, and code changes it.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using System;

namespace BrabeMex.Tasks
{
    [Serializable]
    [CreateAssetMenu(fileName = "New Task", menuName = "Tasks/New Task Type")]
    public class TaskDefinition : ScriptableObject
    {
        public List<TaskStep> taskSteps = new List<TaskStep>();
    }

    [Serializable]
    public class TaskStep
    {
        public string description;
        [AllowNesting, ReadOnly]
        public bool isComplete = false;

        public bool IsComplete() { return isComplete; }
    }
}
