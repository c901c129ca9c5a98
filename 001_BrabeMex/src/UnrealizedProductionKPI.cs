/*
 * Totals backordered quantities from the plant's production records over the configured window,
 * broken down by SKU, by shift, and by scoop versus retail. UpdateBackorders calls
 * UpdateSKUBackorders once per SKU. Each call writes three per-shift counts and their sum back
 * into this object's fields through ref parameters. UpdateShiftBackorders does the day-by-day
 * lookup. The scoop and retail shift figures are then built from the flavor fields, so those calls
 * must come first, and updateEvent is raised last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UnrealizedProductionKPI : KPIData
{
    public bool displayShifts;
    public bool displaySKUs;
    public bool displayByFlavor;

    /// <summary>
    /// The scoop and retail figures combine both flavors and are derived from the flavor fields
    /// rather than read from records.
    /// </summary>
    public int totalScoopBackorders;
    public int shift1ScoopBackorders;
    public int shift2ScoopBackorders;
    public int shift3ScoopBackorders;

    public int totalRetailBackorders;
    public int shift1RetailBackorders;
    public int shift2RetailBackorders;
    public int shift3RetailBackorders;

    public int totalChocoScoopBackorders;
    public int shift1ChocoScoopBackorders;
    public int shift2ChocoScoopBackorders;
    public int shift3ChocoScoopBackorders;

    public int totalChocoRetailBackorders;
    public int shift1ChocoRetailBackorders;
    public int shift2ChocoRetailBackorders;
    public int shift3ChocoRetailBackorders;

    public int totalVanillaScoopBackorders;
    public int shift1VanillaScoopBackorders;
    public int shift2VanillaScoopBackorders;
    public int shift3VanillaScoopBackorders;

    public int totalVanillaRetailBackorders;
    public int shift1VanillaRetailBackorders;
    public int shift2VanillaRetailBackorders;
    public int shift3VanillaRetailBackorders;

    public void UpdateBackorders(ManufacturingPlant plant, TimeControl time)
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);

        UpdateSKUBackorders(plant.chocoScoopProdRecords, startingDay, days, ref totalChocoScoopBackorders, ref shift1ChocoScoopBackorders, ref shift2ChocoScoopBackorders, ref shift3ChocoScoopBackorders);
        UpdateSKUBackorders(plant.vanillaScoopProdRecords, startingDay, days, ref totalVanillaScoopBackorders, ref shift1VanillaScoopBackorders, ref shift2VanillaScoopBackorders, ref shift3VanillaScoopBackorders);

        UpdateSKUBackorders(plant.chocoRetailProdRecords, startingDay, days, ref totalChocoRetailBackorders, ref shift1ChocoRetailBackorders, ref shift2ChocoRetailBackorders, ref shift3ChocoRetailBackorders);
        UpdateSKUBackorders(plant.vanillaRetailProdRecords, startingDay, days, ref totalVanillaRetailBackorders, ref shift1VanillaRetailBackorders, ref shift2VanillaRetailBackorders, ref shift3VanillaRetailBackorders);

        // Depends on the four calls above having refreshed the flavor fields; for example, 5
        // chocolate and 3 vanilla scoop backorders in shift 1 give 8.
        shift1ScoopBackorders = shift1ChocoScoopBackorders + shift1VanillaScoopBackorders;
        shift2ScoopBackorders = shift2ChocoScoopBackorders + shift2VanillaScoopBackorders;
        shift3ScoopBackorders = shift3ChocoScoopBackorders + shift3VanillaScoopBackorders;
        // Equals totalChocoScoopBackorders + totalVanillaScoopBackorders, since both are sums of
        // the same shift values.
        totalScoopBackorders = shift1ScoopBackorders + shift2ScoopBackorders + shift3ScoopBackorders;

        shift1RetailBackorders = shift1ChocoRetailBackorders + shift1VanillaRetailBackorders;
        shift2RetailBackorders = shift2ChocoRetailBackorders + shift2VanillaRetailBackorders;
        shift3RetailBackorders = shift3ChocoRetailBackorders + shift3VanillaRetailBackorders;
        totalRetailBackorders = shift1RetailBackorders + shift2RetailBackorders + shift3RetailBackorders;

        updateEvent.Invoke();
    }

    /// <summary>
    /// The ref parameters let one routine write into whichever set of four fields the caller
    /// passes, and all four are overwritten on every call.
    /// </summary>
    public void UpdateSKUBackorders(List<ProductionRecord> records, DateTime startingDay, int days, ref int totalBackorders, ref int shift1Backorders, ref int shift2Backorders, ref int shift3Backorders)
    {
        shift1Backorders = UpdateShiftBackorders(records, startingDay, days, 1);
        shift2Backorders = UpdateShiftBackorders(records, startingDay, days, 2);
        shift3Backorders = UpdateShiftBackorders(records, startingDay, days, 3);
        totalBackorders = shift1Backorders + shift2Backorders + shift3Backorders;
    }

    public int UpdateShiftBackorders(List<ProductionRecord> records, DateTime startingDay, int days, int shift)
    {
        int backorders = 0;
        for (int i = days - 1; i >= 0; i--)
        {
            DateTime dayToFind = startingDay.AddDays(i);
            // Find takes only the first record matching both the exact date and the shift, so any
            // further record for that day and shift is ignored; a day with no record adds nothing.
            ProductionRecord tmp = records.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0 && x.shiftNum == shift);
            if (tmp != null)
                backorders += tmp.backorderQuantity;
        }
        // Sums across every day in the window, so 2, 0 and 4 over three days give 6.
        return backorders;
    }
}
