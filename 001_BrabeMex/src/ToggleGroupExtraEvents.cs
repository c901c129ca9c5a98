/*
 * Re-announces the group's current choice by cycling the active toggle's value.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ToggleGroup))]
public class ToggleGroupExtraEvents : MonoBehaviour
{
    private ToggleGroup toggleGroup;

    /// <summary>
    /// Lazily fetches and caches the required ToggleGroup on first use.
    /// </summary>
    private ToggleGroup ToggleGroup
    {
        get
        {
            if (toggleGroup == null)
            {
                toggleGroup = GetComponent<ToggleGroup>();
            }

            return toggleGroup;
        }
    }

    public void SelectCurrentlySelectedToggle()
    {
        // Returns null when no toggle in the group is on, and then nothing happens.
        Toggle activeToggle = ToggleGroup.GetFirstActiveToggle();
        
        if (activeToggle != null)
        {
            // Setting isOn false and then true makes the toggle's value-change handling run again
            // for the toggle that is already selected.
            activeToggle.isOn = false;
            activeToggle.isOn = true;
        }
    }
}
