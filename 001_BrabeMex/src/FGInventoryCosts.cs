/*
 * Turns the plant's daily finished goods records into a holding cost. UpdateStats prices each of
 * four SKU record lists through GetCost over the window TimeControl gives, stores the parts and
 * their sum, and raises inventoryCostsUpdate. GetTotalCosts answers for another period without
 * overwriting the stored fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The plant's finished goods holding cost over the time period: each day's stock on hand of each
/// SKU, valued at its selling price (60 a scoop bucket, 50 a retail case, as the revenue KPIs
/// price them), carried at annualCarryingRate a year (a 365th a day).
/// </summary>
[Serializable]
public class FGInventoryCosts
{
    private ManufacturingPlant plant;
    private TimeControl time;
    public TimePeriod timePeriod;
    public float annualCarryingRate = 0.25f;
    public float totalCost;
    public float chocoScoopCost;
    public float vanillaScoopCost;
    public float chocoRetailCost;
    public float vanillaRetailCost;
    public UnityEvent inventoryCostsUpdate;

    public void Initialize(ManufacturingPlant plant_, TimeControl time_)
    {
        plant = plant_;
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
        chocoScoopCost = GetCost(plant.chocoScoopRecords, 60, startingDay, days);
        vanillaScoopCost = GetCost(plant.vanillaScoopRecords, 60, startingDay, days);
        chocoRetailCost = GetCost(plant.chocoRetailRecords, 50, startingDay, days);
        vanillaRetailCost = GetCost(plant.vanillaRetailRecords, 50, startingDay, days);
        totalCost = GetTotal();
        inventoryCostsUpdate.Invoke();
    }

    /// <summary>
    /// For the stored period it returns the cached total rounded up, so the result reflects the
    /// last UpdateStats rather than the current records.
    /// </summary>
    public int GetTotalCosts(TimePeriod newPeriod)
    {
        if (newPeriod == timePeriod)
            return Mathf.CeilToInt(totalCost);

        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(newPeriod, ref startingDay);
        return Mathf.CeilToInt(GetCost(plant.chocoScoopRecords, 60, startingDay, days) + GetCost(plant.vanillaScoopRecords, 60, startingDay, days) +
            GetCost(plant.chocoRetailRecords, 50, startingDay, days) + GetCost(plant.vanillaRetailRecords, 50, startingDay, days));
    }

    private float GetCost(List<PlantRecord> records, float price, DateTime startingDay, int days)
    {
        double units = 0;
        for (int i = 0; i < days; i++)
        {
            DateTime day = startingDay.AddDays(i);
            // A day with no record matching that exact DateTime adds nothing.
            PlantRecord record = records.Find(x => x.date.dateTime == day);
            if (record != null)
                units += record.boh;
        }
        // For example, 100 buckets on hand on each of 7 days at price 60 give 700 × 60 × 0.25 /
        // 365 ≈ 28.77, which GetTotalCosts rounds up to 29.
        return (float)(units * price * annualCarryingRate / 365);
    }
}
