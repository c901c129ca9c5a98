using BarGraph.VittorCloud;
using UnityEngine;

/// <summary>
/// Prepares data for bar graph display
/// </summary>
public class ConvertDataToPlot_ProductionCosts : ConvertDataToPlot
{
    /// <summary>
    /// Serialized for inspector wiring; no logic uses these fields here.
    /// </summary>
    [SerializeField] ProductionKPI productionKPI;
    [SerializeField] BarGraphGenerator barGraph;
}
