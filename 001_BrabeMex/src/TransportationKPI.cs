/*
 * Groups three lead-time sub-KPIs: DC to market, plant to DC, and supplier to plant. Awake gives
 * each one the shared TimeControl, and gives the supplier one the controller and plant as well.
 * UpdateStats refreshes each sub-KPI when its own timePeriod is due, or all three when forced.
 */
using UnityEngine;
using UnityEngine.Events;

public class TransportationKPI : AbstractKPI
{
    public TimeControl time;
    public ManufacturingPlant plant;
    public SLGameController controller;
    #region Sub-KPIs
    public DCToMarketLeadTimes dcToMarketLeadTimes;
    public PlantToDCLeadTimes plantToDCLeadTimes;
    public SupplierToPlantLeadTimes supplierToPlantLeadTimes;
    #endregion

    /// <summary>
    /// These Initialize calls must happen before the first UpdateStats, since the sub-KPIs depend
    /// on the references passed here.
    /// </summary>
    private void Awake()
    {
        dcToMarketLeadTimes.Initialize(time);
        plantToDCLeadTimes.Initialize(time);
        supplierToPlantLeadTimes.Initialize(time, controller, plant);
    }

    void Update()
    {
    }

    public override void UpdateStats(bool forceUpdate)
    {
        if (time.ShouldUpdate(time.GetDate(), dcToMarketLeadTimes.timePeriod) | forceUpdate)
        {
            dcToMarketLeadTimes.UpdateStats();
        }
        if (time.ShouldUpdate(time.GetDate(), plantToDCLeadTimes.timePeriod) | forceUpdate)
        {
            plantToDCLeadTimes.UpdateStats();
        }
        if (time.ShouldUpdate(time.GetDate(), supplierToPlantLeadTimes.timePeriod) | forceUpdate)
        {
            supplierToPlantLeadTimes.UpdateStats();
        }
    }
}
