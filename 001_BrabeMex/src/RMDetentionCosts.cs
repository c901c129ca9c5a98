/*
 * Sums the plant's raw material detention cost records per material over a reporting window. It
 * keeps each material's cost, the total and each material's share. Initialize must supply the
 * TimeControl and the plant before use. UpdateStats works on the configured timePeriod and raises
 * DetentionCostsUpdate. GetTotalCosts returns that stored total rounded up, or for another period
 * computes a fresh one without changing the stored fields.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class RMDetentionCosts
{
    private TimeControl time;
    private ManufacturingPlant plant;
    public TimePeriod timePeriod;
    /// <summary>
    /// When set, GetDetentionCost returns cost per unit of quantity instead of the summed cost.
    /// </summary>
    public bool perUnit;
    public float totalCost;

    public float chocoSugarCost;
    public float vanillaSugarCost;
    public float additivesCost;
    public float retailPackagingCost;
    public float scoopPackagingCost;
    public float chocoSugarProportion;
    public float vanillaSugarProportion;
    public float additivesProportion;
    public float retailPackagingProportion;
    public float scoopPackagingProportion;
    public UnityEvent DetentionCostsUpdate;

    public void Initialize(TimeControl time_, ManufacturingPlant plant_) {
        time = time_;
        plant = plant_;
    }
    public void UpdateStats() {
        System.DateTime yesterday = time.GetYesterday();
        // The date is passed by ref so GetDaysForAggregation can set the first day that the loop
        // counts forward from.
        int days = time.GetDaysForAggregation(timePeriod, ref yesterday);
        chocoSugarCost = GetDetentionCost(yesterday, days, RawMaterial.ChocoSugar);
        vanillaSugarCost =  GetDetentionCost(yesterday, days, RawMaterial.VanillaSugar);
        additivesCost = GetDetentionCost(yesterday, days, RawMaterial.Additives);
        retailPackagingCost = GetDetentionCost(yesterday, days, RawMaterial.RetailPackaging);
        scoopPackagingCost = GetDetentionCost(yesterday, days, RawMaterial.ScoopPackaging);
        totalCost = chocoSugarCost + vanillaSugarCost + additivesCost + retailPackagingCost + scoopPackagingCost;
        // Shares are left unchanged when the total is 0, so no division by zero occurs.
        if (totalCost > 0) {
            chocoSugarProportion = chocoSugarCost / totalCost;
            vanillaSugarProportion = vanillaSugarCost / totalCost;
            additivesProportion = additivesCost / totalCost;
            scoopPackagingProportion  = scoopPackagingCost / totalCost;
            retailPackagingProportion = retailPackagingCost / totalCost;
        }
        DetentionCostsUpdate.Invoke();
    }

    public int GetTotalCosts(TimePeriod newPeriod) {
        if (newPeriod != timePeriod) {
            System.DateTime yesterday = time.GetYesterday();
            int days = time.GetDaysForAggregation(newPeriod, ref yesterday);
            float chocoSugarCost = GetDetentionCost(yesterday, days, RawMaterial.ChocoSugar);
            float vanillaSugarCost =  GetDetentionCost(yesterday, days, RawMaterial.VanillaSugar);
            float additivesCost = GetDetentionCost(yesterday, days, RawMaterial.Additives);
            float retailPackagingCost = GetDetentionCost(yesterday, days, RawMaterial.RetailPackaging);
            float scoopPackagingCost = GetDetentionCost(yesterday, days, RawMaterial.ScoopPackaging);
            // The five materials are summed first and rounded up once, so 2.25 and 3.5 give
            // ceil(5.75) = 6.
            return Mathf.CeilToInt(chocoSugarCost + vanillaSugarCost + additivesCost + retailPackagingCost + scoopPackagingCost);
        }
        return Mathf.CeilToInt(totalCost);
    }

    public float GetDetentionCost(System.DateTime startingDay, int days, RawMaterial rawMaterial)
    {   
        int totalCost = 0;
        int totalUnits = 0;
        for (int j = days - 1; j >= 0; j--)
        {
            System.DateTime dayToFind = startingDay.AddDays(j);
            // A record counts only when its end date equals dayToFind exactly and its material
            // matches, so each record falls on a single day.
            List<RMDetentionCost> temp = plant.detentionCosts.FindAll(x => x.endDate.dateTime.CompareTo(dayToFind) == 0 && x.rawMaterial == rawMaterial);
            for (int i = 0; i < temp.Count; i++)
            {
                totalCost += temp[i].cost;
                if (perUnit) {
                    totalUnits += temp[i].quantity;
                }
            }
        }
        if (perUnit) {
            if (totalUnits > 0) {
                // Float division keeps the fractional per-unit cost, for example 9 over 4 gives 2.25.
                return (float)totalCost / totalUnits;
            }
            else {
                // With no units in the window the per-unit cost is 0 rather than a division by
                // zero.
                return 0;
            }
        }
        else {
            return totalCost;
        }
    }
}
