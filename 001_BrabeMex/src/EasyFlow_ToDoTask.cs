using NaughtyAttributes;
using UnityEngine;

// This is the Checklist Task event that the environment documents send to the Tablet System

[System.Serializable]
[CreateAssetMenu(fileName = "TabletActionEvent", menuName = "Tablet Scriptable Objects/EasyFlowEvent - Checklist Task")]
public class EasyFlow_ToDoTask : BaseTabletEvent
{
    /// <summary>
    /// The index is sent as given. Range checking, if any, is up to whatever receives it.
    /// </summary>
    [Header("What index of the checklist are we targeting?")]
    public int taskIndex;

    [Header("The state of the task")]
    public bool checkState;


    // When an EasyFlow_ToDoTask event is recieved from an environment, if there's a EasyFlow_ChecklistPage component in the tablet,
    // then that component will also get it, which will then pass it on to the EasyFlow_ChecklistManager component.

    public override void DeserializeData(object[] data)
    {
        // The index order must match SerializeData, which is int and then bool.
        taskIndex = (int)data[0];
        checkState = (bool)data[1];
    }

    public override object[] SerializeData()
    {
        return new object[] {taskIndex, checkState};
    }
}
