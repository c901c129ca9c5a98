using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The parent class of all KPI_UI_DataHandler classes.
/// All KPI Graphs game object and associated KPI_UI_DataHandler classes should have access to their corresponding KRIs
/// through the AbstractKPI class.
/// 
/// When the user interacts with any graph related game object - using a button, dropdown, etc., the corresponding UI should 
/// communicate that change to the KPI.
/// </summary>
public abstract class AbstractKPIDataHandler<T> : MonoBehaviour where T : AbstractKPI
{
    protected T kpi; // REQUIRED: Use type inheritance from AbstractKPI to set the specific KPI instance
    protected abstract void UpdateUI();

    /// <summary>
    /// Assign the KPI reference and all listeners if any are present.
    /// </summary>
    protected void Awake()
    {
        // Test if assigned for debugging:
        if (kpi == null)
        {
            // Falls back to the first matching KPI in the scene; with several of the same type
            // this may bind the wrong one.
            kpi = FindFirstObjectByType<T>();
            Debug.Log("KPI Reference is NULL! Using GetComponent to find it in the scene.");
        }

        // Every child toggle and dropdown forces a full recalculation, so a handler's own
        // listeners run alongside this one.
        foreach (Toggle t in gameObject.GetComponentsInChildren<Toggle>())
        {
            t.onValueChanged!.AddListener(delegate
            {
                kpi.UpdateStats(true);
            });
        }

        foreach (TMP_Dropdown t in gameObject.GetComponentsInChildren<TMP_Dropdown>())
        {
            t.onValueChanged!.AddListener(delegate
            {
                kpi.UpdateStats(true);
            });
        }
    }

}
