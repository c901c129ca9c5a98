/*
 * Groups the plant and distribution center inventory indicators, their cost calculators and
 * customer service behind one UpdateStats call. Awake initializes each helper with the plant and
 * TimeControl it needs before any update.
 */
using NaughtyAttributes;
using UnityEngine;

public class InventoryKPI : AbstractKPI
{
    public TimeControl time;
    public ManufacturingPlant plant;
    public RawMaterialInventoryKPISet rmKpiSet;
    public PlantFGInventoryKPISet plantFGSet;
    public DCInventoryKPISet dcKpiSet;
    public RMInventoryCosts rmInventoryCosts;
    public FGInventoryCosts fgInventoryCosts;
    public DCInventoryCosts dcInventoryCosts;
    public CustomerService customerService;
    
    void Awake() {
        rmKpiSet.Initialize(plant, time);
        plantFGSet.Initialize(plant, time);
        dcKpiSet.Initialize(time);
        rmInventoryCosts.Initialize(plant, time);
        fgInventoryCosts.Initialize(plant, time);
        dcInventoryCosts.Initialize(time);
        customerService.Initialize(time);
    }
    public override void UpdateStats(bool forceUpdate)
    {
        // The three KPI sets update on every call; the cost and customer service figures update
        // only when their own period is due or forceUpdate is set.
        rmKpiSet.UpdateStats();
        plantFGSet.UpdateStats();
        dcKpiSet.UpdateStats();
        if (time.ShouldUpdate(time.GetDate(), rmInventoryCosts.timePeriod) || forceUpdate)
        {
            rmInventoryCosts.UpdateStats();
        }
        if (time.ShouldUpdate(time.GetDate(), fgInventoryCosts.timePeriod) || forceUpdate)
        {   
            fgInventoryCosts.UpdateStats();
        }
        if (time.ShouldUpdate(time.GetDate(), dcInventoryCosts.timePeriod) || forceUpdate)
        {   
            dcInventoryCosts.UpdateStats();
        }
        if (time.ShouldUpdate(time.GetDate(), customerService.timePeriod) || forceUpdate)
        {   
            customerService.UpdateStats();
        }
    }
}
