/*
 * Checklist page that applies to-do task events to a row of toggles and optional XR locks, then
 * fires UnityEvents chosen by whether the page is open.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EasyFlow_ChecklistPage :BaseTabletPage
{
    [SerializeField]
    public CheckLock[] checkLocks;

    [Header("Fires when a checklist event comes in.")]
    public UnityEvent ToDoRecieved;
    [Header("Fires when a checklist event comes in, but only if the page is currently open. Good for sound effects n' stuff.")]
    public UnityEvent ToDo_PageOpen;
    [Header("Fires when a checklist event comes in, but only if the page is closed. Good for Notifications!")]
    public UnityEvent ToDo_PageClosed;
    public override void HandlePageEvent(BaseTabletEvent incomingEvent) {


        EasyFlow_ToDoTask toDoEvent = incomingEvent as EasyFlow_ToDoTask;
        // Events of any other type are ignored.
        if (toDoEvent != null) {

            Debug.LogError($"{name} Recieved a to-do-list update! The Index is: {toDoEvent.taskIndex}");

           
                SetTask(toDoEvent.taskIndex, toDoEvent.checkState);
            
            
        }
    }

    public void SetTask(int index, bool state)
    {
        // Index is zero-based into checkLocks; out-of-range values only log. E.g. with 3 entries,
        // index 3 or -1 changes nothing.
        if (index < 0 || index >= checkLocks.Length)
        {
            Debug.LogError("That's not a valid Index!");
            return;
        }


        // The lock is optional; a checked task calls ToggleLock(false), an unchecked one
        // ToggleLock(true).
        if (checkLocks[index].Lock)
        {
            checkLocks[index].Lock.ToggleLock(!state);
        }

        checkLocks[index].Checkmark.isOn = state;

        ToDoRecieved.Invoke();
        if (!IsPageOpen)
        {
            ToDo_PageClosed.Invoke();
        }
        if(IsPageOpen)
        {
            ToDo_PageOpen.Invoke();
        }
    }
}

/// <summary>
/// Pairs one checklist toggle with an optional lock at the same task index.
/// </summary>
[System.Serializable]
public class CheckLock
{
    public Toggle Checkmark;
    public XR_Interactable_Lock Lock;
}
