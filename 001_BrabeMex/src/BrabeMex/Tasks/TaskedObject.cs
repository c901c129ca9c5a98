/*
 * A task item that a TaskManager tracks. On enable it subscribes to the manager set in taskManager
 * and then resets. Its setters store a true, false or null state and notify the manager through
 * callbacks and scene listeners through UnityEvents. Check reports the stored state in the same
 * two ways.
 */
using System;
using UnityEngine;
using NaughtyAttributes;
using Photon.Pun;
using UnityEngine.Events;

namespace BrabeMex.Tasks
{
    public class TaskedObject : MonoBehaviour
    {
        private PhotonView photonView;

        public Action<TaskedObject> onTaskMarkedComplete, onTaskMarkedIncomplete, onTaskMarkedNull;
        public UnityEvent onResetTask, onCheckTrue, onCheckFalse, onCheckNull, onSetTrue, onSetFalse, onSetNull;
        public Action<bool?> onCheckTask;
        [ShowNonSerializedField]
        private bool? isComplete = false;
        public TaskManager taskManager;

        public bool? IsComplete() { return isComplete; }

        private void Awake()
        {
            photonView = GetComponent<PhotonView>();
        }

        private void OnEnable()
        {
            // taskManager must be assigned before the object is enabled.
            taskManager.Subscribe(this);
            Reset();
        }
        private void OnDisable()
        {
            taskManager.Unsubscribe(this);
        }

        public void SetComplete()
        {
            SetRPC(true);
        }
        public void SetIncomplete()
        {
            SetRPC(false);
        }
        public void SetNull()
        {
        }
        public void Set()
        {
            SetRPC(true);
        }
        private void SetRPC(bool? value)
        {
            if(value != null && value == true)
            {
                isComplete = true;
                // In each branch the manager callbacks fire before the UnityEvents.
                onTaskMarkedComplete?.Invoke(this);
                onSetTrue?.Invoke();
            }
            else if(value != null && value == false)
            {
                isComplete = false;
                onTaskMarkedIncomplete?.Invoke(this);
                onSetFalse?.Invoke();
            }
            else
            {
                isComplete = null;
                onTaskMarkedNull?.Invoke(this);
                onSetNull?.Invoke();
            }
        }
        public void Reset()
        {
            onResetTask?.Invoke();
        }
        public void Check()
        {
            // The raw state goes to code listeners first, then exactly one of the three
            // UnityEvents fires.
            onCheckTask?.Invoke(isComplete);

            if(isComplete == true)
                onCheckTrue?.Invoke();
            else if(isComplete == false)
                onCheckFalse?.Invoke();
            else onCheckNull?.Invoke();
        }
    }
}
