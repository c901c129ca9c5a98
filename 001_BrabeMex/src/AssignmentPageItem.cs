/*
 * Shows one assignment as a selectable list row. SetAssignment writes the title and toggles the
 * completion check, and RefreshAssignmentUI reapplies the stored assignment and can reselect it
 * through the menu's assignment handler, which receives this row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex;
using BrabeMex.Misc;

public class AssignmentPageItem : MonoBehaviour {
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private GameObject check;
    [SerializeField] private Button button;
    public NexusAssignmentManager.NexusAssignment Assignment;

    public Button GetButton => button;

    public void RefreshAssignmentUI(bool reselect)
    {
        SetAssignment(this.Assignment);

        if (reselect)
        {
            SelectAssignment();
        }
    }

    public void SetAssignment(NexusAssignmentManager.NexusAssignment assignment) {
        this.Assignment = assignment;
        text.text = assignment.title;
        // The check shows when AllComplete is set or when every lesson-plan item is complete, for
        // example 3 complete indices out of 3 items; a null lessonPlan leaves only AllComplete.
        check.SetActive(assignment.AllComplete || (assignment.lessonPlan != null && assignment.CompleteIndices.Count == assignment.lessonPlan.items.Length));
    }

    public void SelectAssignment() {
        // Does nothing until the menu is initialized and an assignment handler exists.
        if (VXRLMenu.Initialized && VXRLMenu.Assignments.AssignmentHandler)
            VXRLMenu.Assignments.AssignmentHandler.SelectAssignment(this);
    }

    /// <summary>
    /// Only makes the button interactable again; the text and check are left as they are.
    /// </summary>
    public void Deselect() {
        button.interactable = true;
    }
}
