using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The plant's raw material holding cost over the time period: each day's stock on hand, valued at
/// the material's price (rmPrice, per record unit), carried at annualCarryingRate a year (a 365th a
/// day). For example 10000 lb at 0.5 held 30 days at 25% costs 10000 × 0.5 × 0.25 × 30 / 365 = 102.7.
/// </summary>
[Serializable]
public class RMInventoryCosts
{
    private ManufacturingPlant plant;
    private TimeControl time;
    public TimePeriod timePeriod;
    public float annualCarryingRate = 0.25f;
    public float totalCost;
    public float halfAndHalfCost;
    public float heavyCreamCost;
    public float chocoSugarCost;
    public float vanillaSugarCost;
    public float additivesCost;
    public float retailPackagingCost;
    public float scoopPackagingCost;
    public UnityEvent rmInventoryCostsUpdate;

    public void Initialize(ManufacturingPlant plant_, TimeControl time_)
    {
        plant = plant_;
        time = time_;
    }

    public float GetTotal()
    {
        return halfAndHalfCost + heavyCreamCost + chocoSugarCost + vanillaSugarCost + additivesCost + retailPackagingCost + scoopPackagingCost;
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
        totalCost = GetTotal();
        rmInventoryCostsUpdate.Invoke();
    }

    /// <summary>
    /// The cached total when the period is this set's own; otherwise it is worked out for the
    /// period without changing the shown figures. Rounded up.
    /// </summary>
    public int GetTotalCosts(TimePeriod newPeriod)
    {
        if (newPeriod == timePeriod)
            return Mathf.CeilToInt(totalCost);

        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(newPeriod, ref startingDay);
        float total = 0;
        foreach (RawMaterialData data in new[] { plant.halfAndHalf, plant.heavyCream, plant.chocoSugar, plant.vanillaSugar, plant.additives, plant.retailPackaging, plant.scoopPackaging })
            total += GetCost(data, startingDay, days);
        return Mathf.CeilToInt(total);
    }

    private float GetCost(RawMaterialData data, DateTime startingDay, int days)
    {
        double units = 0;
        for (int i = 0; i < days; i++)
        {
            DateTime day = startingDay.AddDays(i);
            RawMaterialRecord record = data.records.Find(x => x.date.dateTime == day);
            if (record != null)
                units += record.boh;
        }
        return (float)(units * data.rmPrice * annualCarryingRate / 365);
    }
}
