/*
 * Drives three radial gauges from the space throughput KPI. While enabled, each gauge listens to
 * its own KPI event and redraws from the matching throughput value. Three dropdown handlers each
 * set one gauge's time period and then ask the KPI to recompute.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class SpaceThroughputKPIDataHandler : AbstractKPIDataHandler<SpaceThroughputKPI>
{

    [SerializeField] private RadialCircle radialCircleRM;

    [SerializeField] private RadialCircle radialCircleFG;

    [SerializeField] private RadialCircle radialCircleDC;
    void Start()
    {
        
    }

    /// <summary>
    /// Each subscription here is undone in OnDisable, so a disabled panel receives no updates.
    /// </summary>
    void OnEnable()
    {
        kpi.updateDCThroughput.AddListener(UpdateDC);
        kpi.updatePlantFGThroughput.AddListener(UpdateFG);
        kpi.updatePlantRMThroughput.AddListener(UpdateRM);
    }

    void OnDisable()
    {
        kpi.updateDCThroughput.RemoveListener(UpdateDC);
        kpi.updatePlantFGThroughput.RemoveListener(UpdateFG);
        kpi.updatePlantRMThroughput.RemoveListener(UpdateRM);
    }







    //The following three methods update the radial circle of each throughput value.
    private void UpdateDC()
    {
        // The value is scaled down by 100 before display, so a throughput of 75 reaches the gauge
        // as 0.75.
        radialCircleDC.SetValue(kpi.dcThroughput / 100f);
    }

    private void UpdateFG()
    {
        radialCircleFG.SetValue(kpi.plantFGThroughput / 100f);
    }

    private void UpdateRM()
    {
        radialCircleRM.SetValue(kpi.plantRMThroughput / 100f);
    }

    /// <summary>
    /// Not used; the radial circles are updated through the KPI's events instead.
    /// </summary>
    protected override void UpdateUI()
    {

    }
  



    #region toggle options
    public void TimePeriodChangeRM(int val)
    {
        // The dropdown index is cast directly with no offset, so index 0 is TimePeriod value 0.
        TimePeriod t = (TimePeriod)val;
        kpi.rmThroughputPeriod = t;
        kpi.UpdateStats();
    }

    public void TimePeriodChangeFG(int val)
    {
        TimePeriod t = (TimePeriod)val;
        kpi.fgThroughputPeriod = t;
        kpi.UpdateStats();
    }

    public void TimePeriodChangeDC(int val)
    {
        TimePeriod t = (TimePeriod)val;
        kpi.dcThroughputPeriod = t;
        kpi.UpdateStats();
    }

    #endregion
}
