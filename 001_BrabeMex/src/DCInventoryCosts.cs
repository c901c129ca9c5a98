using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The distribution centres' finished goods holding cost over the time period, for the aggregated
/// centres: each day's stock on hand of each SKU, valued at its selling price (60 a scoop bucket,
/// 50 a retail case), carried at annualCarryingRate a year (a 365th a day).
/// </summary>
[Serializable]
public class DCInventoryCosts
{
    private TimeControl time;
    public TimePeriod timePeriod;
    public List<DistributionCenter> aggregatedDCs = new List<DistributionCenter>();
    public float annualCarryingRate = 0.25f;
    public float totalCost;
    public float chocoScoopCost;
    public float vanillaScoopCost;
    public float chocoRetailCost;
    public float vanillaRetailCost;
    public UnityEvent inventoryCostsUpdate;

    public void Initialize(TimeControl time_)
    {
        time = time_;
    }

    public float GetTotal()
    {
        return chocoScoopCost + vanillaScoopCost + chocoRetailCost + vanillaRetailCost;
    }

    public void UpdateStats()
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);
        chocoScoopCost = 0;
        vanillaScoopCost = 0;
        chocoRetailCost = 0;
        vanillaRetailCost = 0;
        foreach (DistributionCenter dc in aggregatedDCs)
        {
            chocoScoopCost += GetCost(dc.chocoScoopInventory, 60, startingDay, days);
            vanillaScoopCost += GetCost(dc.vanillaScoopInventory, 60, startingDay, days);
            chocoRetailCost += GetCost(dc.chocoRetailInventory, 50, startingDay, days);
            vanillaRetailCost += GetCost(dc.vanillaRetailInventory, 50, startingDay, days);
        }
        totalCost = GetTotal();
        inventoryCostsUpdate.Invoke();
    }

    /// <summary>
    /// The cached total when the period is this set's own and dcs are the aggregated centres;
    /// otherwise it is worked out for them without changing the shown figures. Rounded up.
    /// </summary>
    public int GetTotalCost(TimePeriod newPeriod, List<DistributionCenter> dcs)
    {
        if (newPeriod == timePeriod && dcs.Count == aggregatedDCs.Count && dcs.TrueForAll(aggregatedDCs.Contains))
            return Mathf.CeilToInt(totalCost);

        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(newPeriod, ref startingDay);
        float total = 0;
        foreach (DistributionCenter dc in dcs)
        {
            total += GetCost(dc.chocoScoopInventory, 60, startingDay, days) + GetCost(dc.vanillaScoopInventory, 60, startingDay, days) +
                GetCost(dc.chocoRetailInventory, 50, startingDay, days) + GetCost(dc.vanillaRetailInventory, 50, startingDay, days);
        }
        return Mathf.CeilToInt(total);
    }

    private float GetCost(List<InventoryRecord> records, float price, DateTime startingDay, int days)
    {
        double units = 0;
        for (int i = 0; i < days; i++)
        {
            DateTime day = startingDay.AddDays(i);
            InventoryRecord record = records.Find(x => x.date.dateTime == day);
            if (record != null)
                units += record.boh;
        }
        return (float)(units * price * annualCarryingRate / 365);
    }
}
