/*
 * Aggregates the plant's production records into per-SKU costs over a reporting window, summed in
 * the way the selected ProductionKPIType picks. UpdateCosts fills the cached cost and proportion
 * fields for the configured timePeriod and then raises updateEvent. GetTotalCosts returns the
 * cached total when asked for that same period. For any other period it recomputes the four SKU
 * sums without touching the cache. Both go through UpdateSKUCosts, which walks the window one day
 * at a time.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[System.Serializable]
public class ProductionCostsKPI : KPIData
{
    /// <summary>
    /// Selects how UpdateSKUCosts sums a record: production cost only, production plus raw-material
    /// cost, or an average of the per-sales-unit figure.
    /// </summary>
    public ProductionKPIType type;

    public bool displayProportions;
    public bool displayChocoScoop;
    public bool displayVanillaScoop;
    public bool displayChocoRetail;
    public bool displayVanillaRetail;

    public float totalCost;
    public float chocoScoopCost;
    public float vanillaScoopCost;
    public float chocoRetailCost;
    public float vanillaRetailCost;
    public float chocoScoopProportion;
    public float vanillaScoopProportion;
    public float chocoRetailProportion;
    public float vanillaRetailProportion;


    public float GetTotal()
    {
        return chocoScoopCost + vanillaScoopCost + chocoRetailCost + vanillaRetailCost;
    }

    public void UpdateCosts(ManufacturingPlant plant, TimeControl time)
    {
        DateTime startingDay = time.GetYesterday();
        // startingDay is passed by ref, so the call can move it to the window's first day; days is
        // the window length counted forward from that day.
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);

        chocoScoopCost = UpdateSKUCosts(plant.chocoScoopProdRecords, startingDay, days);
        vanillaScoopCost = UpdateSKUCosts(plant.vanillaScoopProdRecords, startingDay, days);
        chocoRetailCost = UpdateSKUCosts(plant.chocoRetailProdRecords, startingDay, days);
        vanillaRetailCost = UpdateSKUCosts(plant.vanillaRetailProdRecords, startingDay, days);
        totalCost = GetTotal();
        // With a zero total the proportions are not recomputed and keep their previous values,
        // which avoids dividing by zero.
        if (totalCost > 0)
        {
            chocoScoopProportion = chocoScoopCost / totalCost;
            vanillaScoopProportion = vanillaScoopCost / totalCost;
            chocoRetailProportion = chocoRetailCost / totalCost;
            vanillaRetailProportion = vanillaRetailCost / totalCost;
        }

        updateEvent.Invoke();
    }

    public int GetTotalCosts(TimePeriod newPeriod, ManufacturingPlant plant, TimeControl time)
    {
        if (newPeriod != timePeriod)
        {
            DateTime startingDay = time.GetYesterday();
            int days = time.GetDaysForAggregation(newPeriod, ref startingDay);

            float csc = UpdateSKUCosts(plant.chocoScoopProdRecords, startingDay, days);
            float vsc = UpdateSKUCosts(plant.vanillaScoopProdRecords, startingDay, days);
            float crt = UpdateSKUCosts(plant.chocoRetailProdRecords, startingDay, days);
            float vrt = UpdateSKUCosts(plant.vanillaRetailProdRecords, startingDay, days);

            // Rounds up, so 10.2 becomes 11; the cached path below rounds the same way.
            return Mathf.CeilToInt(crt + vrt + csc + vsc);
        }

        return Mathf.CeilToInt(totalCost);
    }

    private float UpdateSKUCosts(List<ProductionRecord> prodRecords, DateTime startingDay, int days)
    {
        float skuCost = 0;
        int units = 0;
        // Days are visited from the last day back to startingDay; the order does not change the
        // sum.
        for (int i = days - 1; i >= 0; i--)
        {
            DateTime dayToFind = startingDay.AddDays(i);
            // A record matches only when its DateTime compares exactly equal to dayToFind, so a
            // record carrying a different time of day on the same date is not picked up.
            List<ProductionRecord> tmp = prodRecords.FindAll(x => x.date.dateTime.CompareTo(dayToFind) == 0);
            for (int j = 0; j < tmp.Count; j++)
            {
                switch (type)
                {
                    case ProductionKPIType.Production:
                        skuCost += tmp[j].productionCost;
                        break;
                    case ProductionKPIType.COGS:
                        skuCost += tmp[j].productionCost + tmp[j].totalRMCost;
                        break;
                    case ProductionKPIType.Unit:
                        // Records with a zero per-unit figure are left out of both the sum and the
                        // count, so they do not pull the average down.
                        if (tmp[j].perSalesUnit != 0)
                        {
                            skuCost += tmp[j].perSalesUnit;
                            units++;
                        }
                        break;
                }
            }
        }

        // For Unit the result is an average: records of 4, 0 and 6 give (4 + 6) / 2 = 5. With no
        // counted records the branch is skipped and the zero sum is returned.
        if (type == ProductionKPIType.Unit && units > 0)
        {
            if (units > 0)
                return skuCost / units;
            else
                return 0;
        }
        return skuCost;
    }
}
