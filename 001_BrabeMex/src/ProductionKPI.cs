/// <summary>
/// Groups the plant's production indicators: production cost, cost of goods, unit cost, line
/// utilization and unrealized production. Each refreshes on its own period boundary unless forced.
/// </summary>
public class ProductionKPI : AbstractKPI
{
    public TimeControl time;
    public ManufacturingPlant plant;
    public ProductionCostsKPI productionCosts;
    public ProductionCostsKPI COGS;
    public ProductionCostsKPI unitCosts;
    public ProductionUtilizationKPI utilization;
    public UnrealizedProductionKPI unrealizedProduction;

    public override void UpdateStats(bool forceUpdate)
    {
        if (time.ShouldUpdate(time.GetDate(), productionCosts.timePeriod) || forceUpdate)
            productionCosts.UpdateCosts(plant, time);

        if (time.ShouldUpdate(time.GetDate(), COGS.timePeriod) || forceUpdate)
            COGS.UpdateCosts(plant, time);

        if (time.ShouldUpdate(time.GetDate(), unitCosts.timePeriod) || forceUpdate)
            unitCosts.UpdateCosts(plant, time);

        if (time.ShouldUpdate(time.GetDate(), utilization.timePeriod) || forceUpdate)
            utilization.UpdateUtilization(plant, time);

        if (time.ShouldUpdate(time.GetDate(), unrealizedProduction.timePeriod) || forceUpdate)
            unrealizedProduction.UpdateBackorders(plant, time);
    }
}
