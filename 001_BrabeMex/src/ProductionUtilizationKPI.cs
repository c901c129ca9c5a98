/*
 * Computes capacity utilization for the scoop and retail lines, per shift and overall, from the
 * plant's chocolate and vanilla production records over the configured window. UpdateUtilization
 * resolves the window once and asks UpdateShiftUtilization for each of three shifts. It then
 * weights the shifts into a total and raises updateEvent. A line whose display flag is off is
 * skipped, so its fields keep their earlier values.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[System.Serializable]
public class ProductionUtilizationKPI : KPIData
{
    // which bars to display
    public bool displayScoop;
    public bool displayRetail;
    public bool displayShifts;

    // Overall capacity utilization 
    public float totalScoopUtilization;
    public float totalRetailUtilization;

    public float shift1ScoopUtilization;
    public float shift2ScoopUtilization;
    public float shift3ScoopUtilization;

    public float shift1RetailUtilization;
    public float shift2RetailUtilization;
    public float shift3RetailUtilization;

    /// <summary>
    /// Updates both utilization times after a production event
    /// </summary>
    public void UpdateUtilization(ManufacturingPlant plant, TimeControl time)
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);

        if (displayScoop)
        {
            // Shifts 1 and 2 are given 6 hours and shift 3 is given 4; maxScp here, and maxRtl
            // below, is multiplied by those hours to form the capacity.
            shift1ScoopUtilization = UpdateShiftUtilization(plant.chocoScoopProdRecords, plant.vanillaScoopProdRecords, startingDay, days, plant.maxScp, 1, 6);
            shift2ScoopUtilization = UpdateShiftUtilization(plant.chocoScoopProdRecords, plant.vanillaScoopProdRecords, startingDay, days, plant.maxScp, 2, 6);
            shift3ScoopUtilization = UpdateShiftUtilization(plant.chocoScoopProdRecords, plant.vanillaScoopProdRecords, startingDay, days, plant.maxScp, 3, 4);
            // Hour-weighted mean of the shifts: 0.5, 0.5 and 0.25 give (3 + 3 + 1) / 16 = 0.4375.
            totalScoopUtilization = ((shift1ScoopUtilization * 6) + (shift2ScoopUtilization * 6) + (shift3ScoopUtilization * 4))/16;
        }

        if (displayRetail)
        {
            shift1RetailUtilization = UpdateShiftUtilization(plant.chocoRetailProdRecords, plant.vanillaRetailProdRecords, startingDay, days, plant.maxRtl, 1, 6);
            shift2RetailUtilization = UpdateShiftUtilization(plant.chocoRetailProdRecords, plant.vanillaRetailProdRecords, startingDay, days, plant.maxRtl, 2, 6);
            shift3RetailUtilization = UpdateShiftUtilization(plant.chocoRetailProdRecords, plant.vanillaRetailProdRecords, startingDay, days, plant.maxRtl, 3, 4);
            totalRetailUtilization = ((shift1RetailUtilization * 6) + (shift2RetailUtilization * 6) + (shift3RetailUtilization * 4))/16;
        }

        updateEvent.Invoke();
    }

    private float UpdateShiftUtilization(List<ProductionRecord> chocoRecords, List<ProductionRecord> vanillaRecords, DateTime startingDay, int days, int maxScp, int shift, int shiftHours)
    {
        int unitsProduced = 0;
        int records = 0;
        for(int i = days - 1; i >= 0; i--)
        {
            DateTime dayToFind = startingDay.AddDays(i);
            // Find returns only the first record for this day and shift, so at most one chocolate
            // and one vanilla record count per day.
            ProductionRecord tmpChoco = chocoRecords.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0 && x.shiftNum == shift);
            ProductionRecord tmpVanilla = vanillaRecords.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0 && x.shiftNum == shift);

            if(tmpChoco != null)
            {
                unitsProduced += tmpChoco.quantity;
                records++;
            }
            if(tmpVanilla != null)
            {
                unitsProduced += tmpVanilla.quantity;
                records++;
            }
        }

        if (records > 0)
        {
            // Averages units per found record, then divides by capacity times shift hours. For
            // example, 30 and 18 units with maxScp 10 and 6 hours give 24 / 60 = 0.4. Nothing caps
            // the result at 1.
            return (((float)unitsProduced/(float)records) / (maxScp * shiftHours));
        }
        else
        {
            // No records in the window gives zero utilization rather than a division by zero.
            return 0;
        }
    }
}
