using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SalesKPI : AbstractKPI
{
    public TimeControl time;
    public ManufacturingPlant plant;
    public SLGameController controller;

    public TransportationCostsKPI transportationCosts;
    public DetentionKPI detentionCosts;
    public ProcurementKPI procurementCosts;
    public HandlingCostsKPI handlingCosts;
    public ProductionKPI productionCosts;
    public InventoryKPI inventoryCosts;
    public RevenueKPI revenueKpi;
    public RevenueKPI backorderRevenueKpi;
    public RevenueKPI lostRevenueKpi;
    public RevenueKPI totalRevenueKpi;


    public int totalRevenue;
    public int totalExpense;
    public int profit;
    public TimePeriod profitTimePeriod;

    public UnityEvent updateProfit;

    /// <summary>
    /// The revenue KPIs read dates through the TimeControl reference, so they must get it before
    /// any update runs.
    /// </summary>
    private void Awake()
    {
        revenueKpi.Initialize(time);
        backorderRevenueKpi.Initialize(time);
        lostRevenueKpi.Initialize(time);
        totalRevenueKpi.Initialize(time);
    }

    private void Update()
    {

    }

    public override void UpdateStats(bool forceUpdate)
    {
        // Each KPI refreshes on its own period boundary unless an update is forced.
        if (time.ShouldUpdate(time.GetDate(), revenueKpi.timePeriod) || forceUpdate)
            revenueKpi.UpdateStats();

        if (time.ShouldUpdate(time.GetDate(), backorderRevenueKpi.timePeriod) || forceUpdate)
            backorderRevenueKpi.UpdateStats();

        if (time.ShouldUpdate(time.GetDate(), lostRevenueKpi.timePeriod) || forceUpdate)
            lostRevenueKpi.UpdateStats();

        if (time.ShouldUpdate(time.GetDate(), totalRevenueKpi.timePeriod) || forceUpdate)
            totalRevenueKpi.UpdateStats();

        if (time.ShouldUpdate(time.GetDate(), profitTimePeriod) || forceUpdate)
            UpdateProfit();
    }

    /// <summary>
    /// Profit is revenue minus every cost group over profitTimePeriod, with each source asked for
    /// the same period so the parts line up.
    /// </summary>
    public void UpdateProfit()
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(profitTimePeriod, ref startingDay);

        // Start with the easiest to calculate costs for revenue
        totalRevenue = totalRevenueKpi.GetTotalRevenue(profitTimePeriod, controller.markets);

        // Transportation Costs
        totalExpense = transportationCosts.supplierToPlantCosts.GetTotalCost(profitTimePeriod);

        // Detention Costs
        totalExpense += detentionCosts.rmDetentionCosts.GetTotalCosts(profitTimePeriod);

        // Procurement Costs
        totalExpense += procurementCosts.rmProcurementCosts.GetTotalCost(profitTimePeriod);
        totalExpense += procurementCosts.rmPipelineCosts.GetTotalCost(profitTimePeriod);

        // Inventory Costs with all but the finished goods at Market Inventory
        totalExpense += inventoryCosts.rmInventoryCosts.GetTotalCosts(profitTimePeriod);

        // The cached handling figure is used only when it was built for the same period; otherwise
        // it is recomputed for this one.
        if (profitTimePeriod != handlingCosts.plantRMTimePeriod)
            totalExpense += handlingCosts.UpdateRMHandlingCost(profitTimePeriod);
        else
            totalExpense += handlingCosts.plantRMCost;

        // Production Costs
        totalExpense += productionCosts.productionCosts.GetTotalCosts(profitTimePeriod, plant, time);

        // Inventory Costs
        totalExpense += inventoryCosts.fgInventoryCosts.GetTotalCosts(profitTimePeriod);

        if (profitTimePeriod != handlingCosts.plantFGTimePeriod)
            totalExpense += handlingCosts.UpdateFGHandlingCost(profitTimePeriod);
        else
            totalExpense += handlingCosts.plantFGCost;

        // Done with Plant Expenses, Transportation First
        totalExpense += transportationCosts.plantToDCCosts.GetTotalCost(profitTimePeriod);

        // Detention Costs
        totalExpense += detentionCosts.dcDetentionCosts.GetTotalCosts(profitTimePeriod);

        // Inventory at DCs and Market
        totalExpense += inventoryCosts.dcInventoryCosts.GetTotalCost(profitTimePeriod, controller.DCs);

        // Handling Costs last
        totalExpense += handlingCosts.dcHandlingCosts.GetTotalCost(profitTimePeriod);

        // Done with Distribution Center Costs, Transportation First
        totalExpense += transportationCosts.dcToMarketCosts.GetTotalCost(profitTimePeriod);

        // DC Lease Costs separated for some sick efficiency
        totalExpense += GetDCLease(startingDay, days);

        // Depreciation 260 - SCP - RTL - FG
        totalExpense += GetDepreciation(startingDay, days);

        // Get all expansion costs for the given time period
        totalExpense += GetTotalExpansionCost(startingDay, days);

        // Get the rush order costs
        totalExpense += GetRushOrderCost(days);

        // All parts are ints, so fractional costs were already rounded or truncated inside each
        // source.
        profit = totalRevenue - totalExpense;
        updateProfit.Invoke();
    }

    /// <summary>
    /// Mirrors UpdateProfit for any period but leaves the stored profit fields unchanged.
    /// </summary>
    public int GetTotalProfit(TimePeriod timePeriod)
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);

        // Start with the easiest to calculate costs for revenue
        int revenue = totalRevenueKpi.GetTotalRevenue(timePeriod, controller.markets);

        // Transportation Costs
        int expense = transportationCosts.supplierToPlantCosts.GetTotalCost(timePeriod);

        // Detention Costs
        expense += detentionCosts.rmDetentionCosts.GetTotalCosts(timePeriod);

        // Procurement Costs
        expense += procurementCosts.rmProcurementCosts.GetTotalCost(timePeriod);
        expense += procurementCosts.rmPipelineCosts.GetTotalCost(timePeriod);

        // Inventory Costs with all but the finished goods at Market Inventory
        expense += inventoryCosts.rmInventoryCosts.GetTotalCosts(timePeriod);

        if (timePeriod != handlingCosts.plantRMTimePeriod)
            expense += handlingCosts.UpdateRMHandlingCost(timePeriod);
        else
            expense += handlingCosts.plantRMCost;

        // Production Costs
        expense += productionCosts.productionCosts.GetTotalCosts(timePeriod, plant, time);

        // Inventory Costs
        expense += inventoryCosts.fgInventoryCosts.GetTotalCosts(timePeriod);

        if (timePeriod != handlingCosts.plantFGTimePeriod)
            expense += handlingCosts.UpdateFGHandlingCost(timePeriod);
        else
            expense += handlingCosts.plantFGCost;

        // Done with Plant Expenses, Transportation First
        expense += transportationCosts.plantToDCCosts.GetTotalCost(timePeriod);

        // Detention Costs
        expense += detentionCosts.dcDetentionCosts.GetTotalCosts(timePeriod);

        // Inventory at DCs and Market
        expense += inventoryCosts.dcInventoryCosts.GetTotalCost(timePeriod, controller.DCs);

        // Handling Costs last
        expense += handlingCosts.dcHandlingCosts.GetTotalCost(timePeriod);

        // Done with Distribution Center Costs, Transportation First
        expense += transportationCosts.dcToMarketCosts.GetTotalCost(timePeriod);

        // DC Lease Costs separated for some sick efficiency
        expense += GetDCLease(startingDay, days);

        // Depreciation 260 - SCP - RTL - FG
        expense += GetDepreciation(startingDay, days);

        // Get all expansion costs for the given time period
        expense += GetTotalExpansionCost(startingDay, days);

        // Get the rush order costs
        expense += GetRushOrderCost(days);

        return revenue - expense;
    }

    /// <summary>
    /// Same cost groups as profit except inventory, pipeline, depreciation, expansion and
    /// rush-order costs.
    /// </summary>
    public int GetAccountsPayable(TimePeriod timePeriod)
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);

        // Transportation Costs
        int expense = transportationCosts.supplierToPlantCosts.GetTotalCost(timePeriod);

        // Detention Costs
        expense += detentionCosts.rmDetentionCosts.GetTotalCosts(timePeriod);

        // Procurement Costs
        expense += procurementCosts.rmProcurementCosts.GetTotalCost(timePeriod);

        if (timePeriod != handlingCosts.plantRMTimePeriod)
            expense += handlingCosts.UpdateRMHandlingCost(timePeriod);
        else
            expense += handlingCosts.plantRMCost;

        // Production Costs
        expense += productionCosts.productionCosts.GetTotalCosts(timePeriod, plant, time);

        if (timePeriod != handlingCosts.plantFGTimePeriod)
            expense += handlingCosts.UpdateFGHandlingCost(timePeriod);
        else
            expense += handlingCosts.plantFGCost;

        // Done with Plant Expenses, Transportation First
        expense += transportationCosts.plantToDCCosts.GetTotalCost(timePeriod);

        // Detention Costs
        expense += detentionCosts.dcDetentionCosts.GetTotalCosts(timePeriod);

        // Handling Costs last
        expense += handlingCosts.dcHandlingCosts.GetTotalCost(timePeriod);

        // Done with Distribution Center Costs, Transportation First
        expense += transportationCosts.dcToMarketCosts.GetTotalCost(timePeriod);

        // DC Lease Costs separated for some sick efficiency
        expense += GetDCLease(startingDay, days);
        
        return expense;
    }

    /// <summary>
    /// The body matches GetAccountsPayable term for term, so the two return the same value for a
    /// given period.
    /// </summary>
    public int GetCOGS(TimePeriod timePeriod)
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);

        // Transportation Costs
        int expense = transportationCosts.supplierToPlantCosts.GetTotalCost(timePeriod);

        // Detention Costs
        expense += detentionCosts.rmDetentionCosts.GetTotalCosts(timePeriod);

        // Procurement Costs
        expense += procurementCosts.rmProcurementCosts.GetTotalCost(timePeriod);

        if (timePeriod != handlingCosts.plantRMTimePeriod)
            expense += handlingCosts.UpdateRMHandlingCost(timePeriod);
        else
            expense += handlingCosts.plantRMCost;

        // Production Costs
        expense += productionCosts.productionCosts.GetTotalCosts(timePeriod, plant, time);

        if (timePeriod != handlingCosts.plantFGTimePeriod)
            expense += handlingCosts.UpdateFGHandlingCost(timePeriod);
        else
            expense += handlingCosts.plantFGCost;

        // Done with Plant Expenses, Transportation First
        expense += transportationCosts.plantToDCCosts.GetTotalCost(timePeriod);

        // Detention Costs
        expense += detentionCosts.dcDetentionCosts.GetTotalCosts(timePeriod);

        // Handling Costs last
        expense += handlingCosts.dcHandlingCosts.GetTotalCost(timePeriod);

        // Done with Distribution Center Costs, Transportation First
        expense += transportationCosts.dcToMarketCosts.GetTotalCost(timePeriod);

        // DC Lease Costs separated for some sick efficiency
        expense += GetDCLease(startingDay, days);

        return expense;
    }

    /// <summary>
    /// Lease is a yearly figure of 125000 prorated by day; a DC opened inside the window is charged
    /// only from its first open date.
    /// </summary>
    public int GetDCLease(DateTime startingDay, int days)
    {
        int totalCost = 0;
        for(int i = 0; i < controller.DCs.Count; i++)
        {
            if (controller.DCs[i].open)
            {
                int numDays = days;
                if (controller.DCs[i].openDCDates.Count > 0)
                {
                    // Only the first open date is checked, so reopenings are not prorated
                    // separately.
                    if (DateTime.Compare(startingDay, controller.DCs[i].openDCDates[0].dateTime) <= 0)
                    {
                        numDays = (int)(startingDay.AddDays(days) - controller.DCs[i].openDCDates[0].dateTime).TotalDays;
                    }
                }
                // Integer division truncates, for example 30 days gives 3750000 / 365 = 10273.
                totalCost += (125000 * numDays) / 365;
            }
        }
        return totalCost;
    }

    /// <summary>
    /// A base yearly 260000 plus one yearly base per plant area and the area's expansions, all
    /// prorated by day.
    /// </summary>
    public int GetDepreciation(DateTime startingDay, int days)
    {
        return (260000 * days) / 365 +
            GetExpansionDepreciation(startingDay, days, 95000, plant.expandFGDates) +
            GetExpansionDepreciation(startingDay, days, 125000, plant.expandRMDates) +
            GetExpansionDepreciation(startingDay, days, 90000, plant.expandRetailProdDates) +
            GetExpansionDepreciation(startingDay, days, 60000, plant.expandScoopProdDates);
    }

    /// <summary>
    /// Gets depreciation cost for expansions
    /// </summary>
    /// <param name="startingDay"></param>
    /// <param name="days"></param>
    /// <param name="initialCost"></param>
    /// <param name="expandEvents"></param>
    /// <returns></returns>
    public int GetExpansionDepreciation(DateTime startingDay, int days, int initialCost, List<ExpandEvent> expandEvents)
    {
        // Each area's base charge applies for the whole window regardless of expansions.
        int totalCost = (initialCost * days) / 365;
        for(int i = 0; i < expandEvents.Count; i++)
        {
            int expansionDays = days;
            // An expansion dated inside the window is charged only from its date to the window's
            // end.
            if (DateTime.Compare(startingDay, expandEvents[i].date) <= 0)
            {
                expansionDays = (int)(startingDay.AddDays(days) - expandEvents[i].date).TotalDays;
                
            }

            // Divided by 365 and then by 10, so each expansion is spread over ten years; for
            // example 365000 over 30 days gives 30000 / 10 = 3000.
            totalCost += (expandEvents[i].cost * (expansionDays)) / 365 / 10;
        }
        return totalCost;
    }

    /// <summary>
    /// Gets the cost of all expansions for the given time period
    /// </summary>
    /// <param name="startingDay"></param>
    /// <param name="days"></param>
    /// <returns></returns>
    public int GetTotalExpansionCost(DateTime startingDay, int days)
    {
        // The end day is exclusive, so events on that day fall in the next window.
        DateTime endingDay = startingDay.AddDays(days);

        int totalCost = GetExpansionCost(startingDay, endingDay, plant.expandFGDates);
        totalCost += GetExpansionCost(startingDay, endingDay, plant.expandRMDates);
        totalCost += GetExpansionCost(startingDay, endingDay, plant.expandRetailProdDates);
        totalCost += GetExpansionCost(startingDay, endingDay, plant.expandScoopProdDates);

        // Closed DCs contribute no expansion cost even if they have expansion events in the
        // window.
        for(int i = 0; i < controller.DCs.Count; i++)
        {
            if (controller.DCs[i].open)
            {
                totalCost += GetExpansionCost(startingDay, endingDay, controller.DCs[i].expandDCDates);
            }
        }

        return totalCost;
    }

    /// <summary>
    /// Returns the total cost of a given expansion date
    /// </summary>
    /// <param name="startingDay"></param>
    /// <param name="lastDay"></param>
    /// <param name="expandEvents"></param>
    /// <returns></returns>
    public int GetExpansionCost(DateTime startingDay, DateTime lastDay, List<ExpandEvent> expandEvents)
    {
        int totalCost = 0;
        for(int i = 0; i < expandEvents.Count; i++)
        {
            if(DateTime.Compare(startingDay, expandEvents[i].date) <= 0 && DateTime.Compare(lastDay, expandEvents[i].date) > 0)
            {
                totalCost += expandEvents[i].cost;
            }
        }
        return totalCost;
    }

    /// <summary>
    /// Every selected lane with rush orders enabled adds a yearly 1000000, prorated by the window's
    /// days.
    /// </summary>
    public int GetRushOrderCost(int days)
    {
        int totalCost = 0;
        if (controller.RM1LM1.selected && controller.RM1LM1.rushOrdersEnabled)
        {
            totalCost += 1000000;
        }
        if (controller.RM1LM2.selected && controller.RM1LM2.rushOrdersEnabled)
        {
            totalCost += 1000000;
        }
        if (controller.RM2LM1.selected && controller.RM2LM1.rushOrdersEnabled)
        {
            totalCost += 1000000;
        }
        if (controller.RM2LM3.selected && controller.RM2LM3.rushOrdersEnabled)
        {
            totalCost += 1000000;
        }
        if (controller.RM3LM3.selected && controller.RM3LM3.rushOrdersEnabled)
        {
            totalCost += 1000000;
        }

        // For example, two lanes over 30 days give 60000000 / 365 = 164383 after truncation.
        return (totalCost * days) / 365;
    }
}
