/*
 * Forwards a task id to the static ModuleTaskEvent.OnTaskCompleted, skipping the call when it is
 * null.
 */
using UnityEngine;
using UnityEngine.Events;

namespace CYSAVO_HVAC
{
    public class ModuleTaskInvoke : MonoBehaviour
    {
        public void InvokeCompleteTask(string taskId)
        {
            ModuleTaskEvent.OnTaskCompleted?.Invoke(taskId);
        }
    }
}
