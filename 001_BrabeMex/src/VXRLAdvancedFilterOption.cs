/*
 * Passes a toggle value to the module filter, using the integer of advancedFilterType as the
 * index.
 */
using UnityEngine;
using BrabeMex.Startup;

public class VXRLAdvancedFilterOption : MonoBehaviour
{
    public VXRLModuleFilter.AdvancedFilterType advancedFilterType;
    
    public void SelectFilter(bool value)
    { 
        VXRLMenu.Modules.ModuleFilter.SetAdvanced((int)advancedFilterType, value);
    }
}
