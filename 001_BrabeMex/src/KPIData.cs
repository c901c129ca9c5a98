using UnityEngine.Events;

/// <summary>
/// A KPI figure set that is aggregated over its own time period; updateEvent is raised after each
/// recalculation so the charts showing it redraw.
/// </summary>
[System.Serializable]
public class KPIData
{
    public TimePeriod timePeriod;
    public UnityEvent updateEvent;
}
