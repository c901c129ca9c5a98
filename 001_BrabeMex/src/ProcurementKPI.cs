/*
 * Gathers three procurement indicators under one AbstractKPI. Awake hands TimeControl and the
 * plant to each, and UpdateStats refreshes each one when TimeControl says its own period is due.
 * The shared OrdersPlaced filter picks which orders fall in a window. Each indicator computes for
 * its own timePeriod, stores its results in public fields and raises its UnityEvent for listeners
 * to read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The plant's procurement indicators: what raw material orders cost, what the material in transit
/// costs to carry, and the suppliers' lead times. Each refreshes on its own period boundary unless
/// forced.
/// </summary>
public class ProcurementKPI : AbstractKPI
{
    public TimeControl time;
    public ManufacturingPlant plant;
    public RMProcurementCosts rmProcurementCosts;
    public RMPipelineCosts rmPipelineCosts;
    public ProcurementLeadTimes procurementLeadTimes;

    private void Awake()
    {
        // Runs in Awake so every set has its references before the first UpdateStats.
        rmProcurementCosts.Initialize(time, plant);
        rmPipelineCosts.Initialize(time, plant);
        procurementLeadTimes.Initialize(time, plant);
    }

    public override void UpdateStats(bool forceUpdate)
    {
        // Each set checks its own period, so on a given day some may refresh while others keep
        // their last values. forceUpdate refreshes all three.
        if (time.ShouldUpdate(time.GetDate(), rmProcurementCosts.timePeriod) || forceUpdate)
            rmProcurementCosts.UpdateStats();
        if (time.ShouldUpdate(time.GetDate(), rmPipelineCosts.timePeriod) || forceUpdate)
            rmPipelineCosts.UpdateStats();
        if (time.ShouldUpdate(time.GetDate(), procurementLeadTimes.timePeriod) || forceUpdate)
            procurementLeadTimes.UpdateStats();
    }

    /// <summary>
    /// Raw material orders placed on the days of the window.
    /// </summary>
    public static List<RawMaterialOrder> OrdersPlaced(RawMaterialData material, DateTime startingDay, int days)
    {
        DateTime endingDay = startingDay.AddDays(days);
        // Half-open by order date: with start S and 7 days, orders dated S to S+6 count.
        return material.orders.FindAll(x => x.orderDate.dateTime >= startingDay && x.orderDate.dateTime < endingDay);
    }
}

/// <summary>
/// What the raw material orders placed in the time period cost, per material.
/// </summary>
[Serializable]
public class RMProcurementCosts
{
    private TimeControl time;
    private ManufacturingPlant plant;
    public TimePeriod timePeriod;
    public int totalCost;
    public int halfAndHalfCost;
    public int heavyCreamCost;
    public int chocoSugarCost;
    public int vanillaSugarCost;
    public int additivesCost;
    public int retailPackagingCost;
    public int scoopPackagingCost;
    public UnityEvent ProcurementCostsUpdate;

    public void Initialize(TimeControl time_, ManufacturingPlant plant_)
    {
        time = time_;
        plant = plant_;
    }

    public void UpdateStats()
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);
        halfAndHalfCost = GetCost(plant.halfAndHalf, startingDay, days);
        heavyCreamCost = GetCost(plant.heavyCream, startingDay, days);
        chocoSugarCost = GetCost(plant.chocoSugar, startingDay, days);
        vanillaSugarCost = GetCost(plant.vanillaSugar, startingDay, days);
        additivesCost = GetCost(plant.additives, startingDay, days);
        retailPackagingCost = GetCost(plant.retailPackaging, startingDay, days);
        scoopPackagingCost = GetCost(plant.scoopPackaging, startingDay, days);
        // Costs are ints, so the total is an exact sum of the order costs.
        totalCost = halfAndHalfCost + heavyCreamCost + chocoSugarCost + vanillaSugarCost + additivesCost + retailPackagingCost + scoopPackagingCost;
        ProcurementCostsUpdate.Invoke();
    }

    public int GetTotalCost(TimePeriod newPeriod)
    {
        // The same period returns the cached total from the last UpdateStats; any other period is
        // recomputed over the same seven materials.
        if (newPeriod == timePeriod)
            return totalCost;

        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(newPeriod, ref startingDay);
        int total = 0;
        // This list must match the materials UpdateStats adds up, or the two paths give different
        // totals for one period.
        foreach (RawMaterialData data in new[] { plant.halfAndHalf, plant.heavyCream, plant.chocoSugar, plant.vanillaSugar, plant.additives, plant.retailPackaging, plant.scoopPackaging })
            total += GetCost(data, startingDay, days);
        return total;
    }

    private static int GetCost(RawMaterialData material, DateTime startingDay, int days)
    {
        int cost = 0;
        foreach (RawMaterialOrder order in ProcurementKPI.OrdersPlaced(material, startingDay, days))
            cost += order.procurementCost;
        return cost;
    }
}

/// <summary>
/// The carrying cost of the overseas and trucked materials while in transit: each day an order is
/// on its way (from leaving the supplier, its order date plus procurement lead time, to its
/// arrival), its quantity valued at the material's price and carried at annualCarryingRate a year.
/// </summary>
[Serializable]
public class RMPipelineCosts
{
    private TimeControl time;
    private ManufacturingPlant plant;
    public TimePeriod timePeriod;
    public float annualCarryingRate = 0.25f;
    public float totalCost;
    public float chocoSugarCost;
    public float vanillaSugarCost;
    public float additivesCost;
    public float retailPackagingCost;
    public float scoopPackagingCost;
    public UnityEvent PipelineCostsUpdate;

    public void Initialize(TimeControl time_, ManufacturingPlant plant_)
    {
        time = time_;
        plant = plant_;
    }

    public void UpdateStats()
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);
        chocoSugarCost = GetCost(plant.chocoSugar, startingDay, days);
        vanillaSugarCost = GetCost(plant.vanillaSugar, startingDay, days);
        additivesCost = GetCost(plant.additives, startingDay, days);
        retailPackagingCost = GetCost(plant.retailPackaging, startingDay, days);
        scoopPackagingCost = GetCost(plant.scoopPackaging, startingDay, days);
        totalCost = chocoSugarCost + vanillaSugarCost + additivesCost + retailPackagingCost + scoopPackagingCost;
        PipelineCostsUpdate.Invoke();
    }

    public int GetTotalCost(TimePeriod newPeriod)
    {
        if (newPeriod == timePeriod)
            return Mathf.CeilToInt(totalCost);

        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(newPeriod, ref startingDay);
        float total = 0;
        // Only the five materials UpdateStats covers; half and half and heavy cream carry no
        // pipeline cost here.
        foreach (RawMaterialData data in new[] { plant.chocoSugar, plant.vanillaSugar, plant.additives, plant.retailPackaging, plant.scoopPackaging })
            total += GetCost(data, startingDay, days);
        return Mathf.CeilToInt(total);
    }

    /// <summary>
    /// Counts unit-days: for each day of the window, every order in transit that day adds its
    /// quantity.
    /// </summary>
    private float GetCost(RawMaterialData material, DateTime startingDay, int days)
    {
        double unitDays = 0;
        for (int i = 0; i < days; i++)
        {
            DateTime day = startingDay.AddDays(i);
            // All of the material's orders are checked, not just those placed in the window, so an
            // order placed earlier still adds cost for its transit days inside the window.
            foreach (RawMaterialOrder order in material.orders)
            {
                DateTime departure = order.orderDate.dateTime.AddDays(order.procurementLeadTime);
                // The departure day counts but the arrival day does not. An order placed on D with
                // procurementLeadTime 5 and arriving on D+12 is in transit from D+5 to D+11, which
                // is 7 days.
                if (departure <= day && day < order.arrivalDate.dateTime)
                    unitDays += order.quantity;
            }
        }
        // Those 7 days at quantity 100 and rmPrice 2 give 700 × 2 × 0.25 / 365 ≈ 0.96.
        return (float)(unitDays * material.rmPrice * annualCarryingRate / 365);
    }
}

/// <summary>
/// Average days the suppliers took to make the orders placed in the time period: RM1 the sugars,
/// RM2 additives, RM3 packaging; 0 where there were none.
/// </summary>
[Serializable]
public class ProcurementLeadTimes
{
    private TimeControl time;
    private ManufacturingPlant plant;
    public TimePeriod timePeriod;
    public float rm1LeadTime;
    public float rm2LeadTime;
    public float rm3LeadTime;
    public UnityEvent leadTimesUpdate;

    public void Initialize(TimeControl time_, ManufacturingPlant plant_)
    {
        time = time_;
        plant = plant_;
    }

    public void UpdateStats()
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);
        rm1LeadTime = Average(startingDay, days, plant.chocoSugar, plant.vanillaSugar);
        rm2LeadTime = Average(startingDay, days, plant.additives);
        rm3LeadTime = Average(startingDay, days, plant.retailPackaging, plant.scoopPackaging);
        leadTimesUpdate.Invoke();
    }

    private static float Average(DateTime startingDay, int days, params RawMaterialData[] materials)
    {
        float sum = 0;
        int count = 0;
        foreach (RawMaterialData m in materials)
        {
            foreach (RawMaterialOrder order in ProcurementKPI.OrdersPlaced(m, startingDay, days))
            {
                // Orders are pooled across materials, so a busier material weighs more. Leads of 4
                // and 6 for one sugar and 8 for the other average (4 + 6 + 8) / 3 = 6.
                sum += order.procurementLeadTime;
                count++;
            }
        }
        // No orders in the window gives 0 rather than dividing by zero.
        return count > 0 ? sum / count : 0;
    }
}
