/*
 * Tracks a list of TaskedObjects for one activity. Each TaskedObject subscribes itself, which
 * hooks its Reset and Check into this manager's broadcasts and its completion callbacks into this
 * manager. Marks go through MarkTask. CheckComplete or CheckTasks count the unfinished objects,
 * then either finish the list or report how many remain. Completion changes are ignored while the
 * manager is inactive, and completing the list deactivates it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.Events;

namespace BrabeMex.Tasks
{
    public class TaskManager : MonoBehaviour
    {
        /// <summary>
        /// Only MarkTaskListComplete sets this, and nothing in this class sets it back to false.
        /// </summary>
        public bool isComplete {get; private set;} = false;
        public bool isActive = true;

        [SerializeField]
        private string taskListName;
        public System.Action onResetTasks, onCheck;
        public UnityEvent<string> onTasksRemainingChange;

        [ReadOnly, SerializeField]
        private List<TaskedObject> taskedObjects = new List<TaskedObject>();
        [ReadOnly, SerializeField]
        private int tasksRemaining, totalTasks;

        [SerializeField]
        private HighlightManager completeTaskHighlight, incompleteTaskHighlight;

        public UnityEvent onTaskListCompleteWhenChecked, onTaskListIncompleteWhenChecked, onAnyTaskMarkedComplete, onAnyTaskMarkedIncomplete;

        private int _lastTasksRemaining;

        /// <summary>
        /// Returns the value just assigned.
        /// </summary>
        public bool SetIsActive(bool val) => isActive = val;

        public void BeginActivity() {
            ResetTasks();
            ResumeActivity();
            LabReport.Instance.AddWithTimeStamp(taskListName + " began");
        }

        public void StopActivity() {
            isActive = false;
            LabReport.Instance.AddWithTimeStamp(taskListName + " quit");
        }

        public void ResumeActivity() {
            isActive = true;
        }

        public void PauseActivity() {
            isActive = false;
        }

        public void ResetTasks()
        {
            onResetTasks?.Invoke();
        }

        private void OnTaskMarkedComplete(TaskedObject taskedObject)
        {
            // While the manager is inactive, marks still change the object but raise no events or
            // log lines here.
            if(!isActive)
                return;

            onAnyTaskMarkedComplete?.Invoke();
            ReportTasksRemaining();
        }
        private void OnTaskMarkedIncomplete(TaskedObject taskedObject)
        {
            if(!isActive)
                return;

            onAnyTaskMarkedIncomplete?.Invoke();
            ReportTasksRemaining();
        }

        private void ReportTasksRemaining()
        {
            // Only CheckComplete and CheckTasks recount tasksRemaining, so a line is logged only
            // when a check has changed the count since the last log. For example, totalTasks 5
            // with 2 remaining logs 3/5.
            if(_lastTasksRemaining != tasksRemaining)
            {
                LabReport.Instance.AddWithTimeStamp($"{taskListName}: {totalTasks - tasksRemaining}/{totalTasks} tasks completed");
                _lastTasksRemaining = tasksRemaining;
            }
        }
        public void Subscribe(TaskedObject taskedObject)
        {
            // A repeat subscription is ignored, so totalTasks counts each object once.
            if(taskedObjects.Contains(taskedObject))
                return;
            totalTasks += 1;
            onResetTasks += taskedObject.Reset;
            onCheck += taskedObject.Check;
            taskedObject.onTaskMarkedComplete += OnTaskMarkedComplete;
            taskedObject.onTaskMarkedIncomplete += OnTaskMarkedIncomplete;
            taskedObjects.Add(taskedObject);
        }
        public void Unsubscribe(TaskedObject taskedObject)
        {
            if(!taskedObjects.Contains(taskedObject))
                return;
            totalTasks -= 1;
            onResetTasks -= taskedObject.Reset;
            onCheck -= taskedObject.Check;
            taskedObject.onTaskMarkedComplete -= OnTaskMarkedComplete;
            taskedObject.onTaskMarkedIncomplete -= OnTaskMarkedIncomplete;
            taskedObjects.Remove(taskedObject);
        }
        public void MarkTask(TaskedObject tasked, bool? complete)
        {
            if(!taskedObjects.Contains(tasked))
                return;

            // IsComplete has three states. Each branch returns early when the object already holds
            // the requested state, so setters and their events fire only on a change.
            var prv = tasked.IsComplete();

            if(complete != null)
            {
                if(complete == true){
                    if(prv == true)
                        return;
                    tasked.SetComplete();
                }
                else{
                    if(prv == false)
                        return;
                    tasked.SetIncomplete();
                }
            }
            else{
                if(prv == null)
                    return;
                tasked.SetNull();
            }
        }
        public void MarkTaskComplete(Collider collider)
        {
            // The TaskedObject is looked up on the collider's attached rigidbody, so a child
            // collider counts for its body.
            if(!collider.attachedRigidbody.TryGetComponent<TaskedObject>(out var taskObj)) return;
            MarkTask(taskObj, true);
        }
        public void MarkTaskIncomplete(Collider collider)
        {
            if(!collider.attachedRigidbody.TryGetComponent<TaskedObject>(out var taskObj)) return;
            MarkTask(taskObj, false);
        }
        public void MarkTaskComplete(GameObject obj)
        {
            if(!obj.TryGetComponent<TaskedObject>(out var taskObj)) return;
            MarkTask(taskObj, true);
        }
        public void MarkTaskIncomplete(GameObject obj)
        {
            if(!obj.TryGetComponent<TaskedObject>(out var taskObj)) return;
            MarkTask(taskObj, false);
        }

        /// <summary>
        /// Unlike CheckTasks, this does not call each object's Check or start highlighting.
        /// </summary>
        public void CheckComplete()
        {
            // Only tasks whose state is false count as remaining, not null ones. For example, the
            // states true, true, null, false leave 1.
            tasksRemaining = (taskedObjects.Where(c => c.IsComplete() == false)).ToList().Count;

            if(tasksRemaining == 0)
            {
                MarkTaskListComplete();
                return;
            }
            else if(tasksRemaining < 0)
                Debug.LogError("Negative Tasks Remaining!");
            onTaskListIncompleteWhenChecked?.Invoke();
            onTasksRemainingChange?.Invoke(tasksRemaining.ToString());
        }
        public void CheckTasks()
        {
            tasksRemaining = (taskedObjects.Where(c => c.IsComplete() == false)).ToList().Count;

            if(tasksRemaining == 0)
            {
                MarkTaskListComplete();
                return;
            }
            else if(tasksRemaining < 0)
                Debug.LogError("Negative Tasks Remaining!");

            // Each subscribed object's Check runs only when tasks remain; on completion the list
            // finishes without it.
            onCheck?.Invoke();
            onTaskListIncompleteWhenChecked?.Invoke();
            onTasksRemainingChange?.Invoke(tasksRemaining.ToString());
            // Highlighting needs both highlight managers and is skipped if either is missing.
            if(completeTaskHighlight == null) return;
            if(incompleteTaskHighlight == null) return;
            // Stopping the earlier routine and clearing both sets first keeps only one highlight
            // round alive, so a new check restarts the 6-second window.
            StopAllCoroutines();
            completeTaskHighlight.Clear();
            incompleteTaskHighlight.Clear();
            StartCoroutine(HighlightRoutine());
        }

        public void MarkTaskListComplete()
        {
            isComplete = true;
            // Once the manager is inactive, later task marks are ignored until BeginActivity or
            // ResumeActivity runs.
            isActive = false;
            onTaskListCompleteWhenChecked?.Invoke();
        }

        System.Collections.IEnumerator HighlightRoutine()
        {
            foreach(TaskedObject task in taskedObjects)
            {
                // Null-state tasks go into neither highlight.
                if(task.IsComplete() == true){
                    completeTaskHighlight?.Add(task.gameObject);
                }
                else if(task.IsComplete() == false){
                    incompleteTaskHighlight?.Add(task.gameObject);
                }
            }
            yield return new WaitForSeconds(6);
            completeTaskHighlight.Clear();
            incompleteTaskHighlight.Clear();
        }
    }
}
