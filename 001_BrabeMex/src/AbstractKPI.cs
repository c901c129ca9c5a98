using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The parent class holding all logic for every KPI.
/// To set up a new KPI, create a new subclass for the AbstractKPI class and implement 
/// the UpdateStats() [and the UpdateUI() method if it exists] function detailing how the KPI should update calculations and visuals [and statistics].
/// Note: If the UpdateUI method is provided in the subclass, there should be a corresponding DataHandler class that holds all chart GameObjects
/// and calls the UpdateUI method accordingly.
/// </summary>
public abstract class AbstractKPI : MonoBehaviour
{
    /// <summary>
    /// Handle concrete KPI logic and algorithms. Recalculate KPI as necessary.
    /// </summary>
    public void UpdateStats()
    {
        // Convenience overload that recalculates without forcing the simulation to re-run.
        UpdateStats(false);
    }

    /// <summary>
    /// Handle concrete KPI logic and algorithms. Recalculate KPI as necessary.
    /// </summary>
    /// <param name="forceUpdate">Set to true to re-run simulation and recalculate values.</param>
    public abstract void UpdateStats(bool forceUpdate);
}
