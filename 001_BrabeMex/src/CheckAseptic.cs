/*
 * Tracks which of the listed tools are inside this trigger volume and reports the step once every
 * listed tool is present. Only colliders tagged Grabbable or Tools_Scissors whose own GameObject
 * has an AsepticTool listed in tools are added, and exits remove them.
 */
using System.Collections.Generic;
using UnityEngine;

public class CheckAseptic : MonoBehaviour
{
    [SerializeField] private LessonSystem lessonSystem;
    [SerializeField] private int stepTriggerID;
    [SerializeField] public List<AsepticTool> tools;
    [SerializeField] public List<AsepticTool> toolsPlaced;

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Grabbable" || other.tag == "Tools_Scissors")
        {
            AsepticTool otherAsepticTool = other.GetComponent<AsepticTool>();

            if (otherAsepticTool != null && toolsPlaced.Contains(otherAsepticTool) == false && tools.Contains(otherAsepticTool) == true)
            {
                toolsPlaced.Add(otherAsepticTool);
            }

            // The counts are compared after every tagged enter or exit, so the step is reported
            // again each time this happens while they are equal; an empty tools list matches at
            // once.
            CheckAsepticCount();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Grabbable" || other.tag == "Tools_Scissors")
        {
            AsepticTool otherAsepticTool = other.GetComponent<AsepticTool>();

            if (otherAsepticTool != null && toolsPlaced.Contains(otherAsepticTool) == true)
            {
                toolsPlaced.Remove(otherAsepticTool);
            }

            CheckAsepticCount();
        }
    }


    private void CheckAsepticCount()
    {
        if (tools.Count == toolsPlaced.Count)
        {
            lessonSystem.IncrementLessonStep(stepTriggerID);
        }
    }
}
