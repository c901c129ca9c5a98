/*
 * Computes three percentage KPIs for the scoreboard. The first is average daily outbound pallets
 * for each DC in aggregatedDCs. The second is average daily pallets in the plant's shipment
 * records. The third is average daily raw-material pallet equivalents used in production. Each is
 * set against a capacity term derived from a pallet count. UpdateStats checks each metric's own
 * TimePeriod against the shared TimeControl and recomputes only the metrics that are due, unless
 * forced. Each calculation walks a window of days from GetDaysForAggregation, stores the result in
 * a public float, then fires the matching UnityEvent so listeners can read the new value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SpaceThroughputKPI : AbstractKPI
{

    public TimeControl time;
    public float dcThroughput;
    /// <summary>only DCs that are open during the aggregation period</summary>
    public List<DistributionCenter> aggregatedDCs;
    public TimePeriod dcThroughputPeriod;
    public ManufacturingPlant plant;
    public float plantFGThroughput;
    public TimePeriod fgThroughputPeriod;
    public float plantRMThroughput;
    public TimePeriod rmThroughputPeriod;

    /// <summary>
    /// Each event is invoked after its metric is recomputed. The early return for windows that
    /// start before the fixed cutoff date skips the invoke.
    /// </summary>
    public UnityEvent updateDCThroughput;
    public UnityEvent updatePlantFGThroughput;
    public UnityEvent updatePlantRMThroughput;

    void Start()
    {
    }

    /// <summary>
    /// Updates all stats and calculations displayed by the scoreboard according to the main time step
    /// </summary> 
    /// <param name="forceUpdate">If true, forces all statistics to update regardless of time since last update
    public override void UpdateStats(bool forceUpdate)
    {
        // Because | evaluates both operands, ShouldUpdate is called on every pass, even when
        // forceUpdate is already true.
        if (time.ShouldUpdate(time.GetDate(), dcThroughputPeriod) | forceUpdate)
        {
            UpdateDCThroughput();
        }
        if (time.ShouldUpdate(time.GetDate(), fgThroughputPeriod) | forceUpdate)
        {
            UpdateFGPlantUtilization();
        }
        if (time.ShouldUpdate(time.GetDate(), rmThroughputPeriod) | forceUpdate)
        {
            UpdateRMThroughput();
        }
    }

    /// <summary>
    /// Updates amount of pallets shipped compared to the space limit
    /// </summary> 
    public void UpdateDCThroughput()
    {
        // startingDay starts at yesterday and is passed by ref, so GetDaysForAggregation can move
        // it to the window's first day. The loop then visits startingDay + days - 1 down to
        // startingDay.
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(dcThroughputPeriod, ref startingDay);
        // Windows that begin before the fixed cutoff date are skipped entirely. dcThroughput keeps
        // its old value and no event fires.
        if (DateTime.Compare(startingDay, new DateTime(2023, 1, 1)) < 0)
        {
            return;
        }
        float totalThroughput = 0;
        int divisor = 0; // the number of DCs taken into consideration for the calculation.
        for (int i = 0; i < aggregatedDCs.Count; i++)
        {
            int totalPallets = 0;
            int routes = 0;
            // routes goes up once for every day visited, whether or not shipments exist, so it
            // ends equal to days. Scoop and retail shipments are matched on exact orderDate
            // equality.
            for (int day = days - 1; day >= 0; day--)
            {
                DateTime dayToFind = startingDay.AddDays(day);
                List<OutboundShipmentRecord> scoopShipments = aggregatedDCs[i].outboundScoopShipments.FindAll(x => x.orderDate.dateTime.CompareTo(dayToFind) == 0);
                List<OutboundShipmentRecord> retailShipments = aggregatedDCs[i].outboundRetailShipments.FindAll(x => x.orderDate.dateTime.CompareTo(dayToFind) == 0);
                int dailyPallets = 0;
                for (int recordIndex = 0; recordIndex < scoopShipments.Count; recordIndex++)
                {
                    dailyPallets += scoopShipments[recordIndex].pallets;
                }
                for (int recordIndex = 0; recordIndex < retailShipments.Count; recordIndex++)
                {
                    dailyPallets += retailShipments[recordIndex].pallets;
                }
                totalPallets += dailyPallets;
                routes++;
            }
            // Example: a DC whose totalPallets field is 400 gives a capacity term of 400 * 50 /
            // 1000 = 20. Shipping 300 pallets over 30 days then gives 100 * (300 / 30 / 20) = 50
            // percent for that DC.
            if (routes > 0)
            {
                totalThroughput += 100f * ((float)totalPallets / routes / (aggregatedDCs[i].totalPallets * 50 / 1000));
                divisor++;
            }
        }
        // The result is the plain mean over DCs that had at least one day in the window. If no DC
        // qualifies, the previous value is kept but the event still fires.
        if (divisor > 0)
        {
            dcThroughput = totalThroughput / divisor;
        }
        updateDCThroughput.Invoke();
    }

    /// <summary>
    /// Updates amount of space utilized for inventory compared to the space limit
    /// </summary> 
    public void UpdateFGPlantUtilization()
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(fgThroughputPeriod, ref startingDay);
        if (DateTime.Compare(startingDay, new DateTime(2023, 1, 1)) < 0)
        {
            return;
        }
        int totalUsed = 0;
        int daysAggregated = 0;
        // Unlike the DC loop, days with no record are skipped and not counted, so the average
        // covers only days that have shipment data. The four SKU pallet counts are summed per day.
        for (int day = days - 1; day >= 0; day--)
        {
            DateTime dayToFind = startingDay.AddDays(day);
            // Find returns null when no plant record exists for the day, and such days are skipped.
            PlantShipmentRecord record = plant.shipments.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0);
            if (record == null)
            {
                continue;
            }
            int spaceUsed = 0; // in pallets
            spaceUsed += record.chocoScoopSKU.pallets;
            spaceUsed += record.vanillaScoopSKU.pallets;
            spaceUsed += record.chocoRetailSKU.pallets;
            spaceUsed += record.vanillaRetailSKU.pallets;
            totalUsed += spaceUsed;
            daysAggregated++;
        }
        if (daysAggregated > 0)
        {
            plantFGThroughput = 100f * ((float)totalUsed / daysAggregated / (plant.totalFGPallets * 50 / 1000));
        }

        updatePlantFGThroughput.Invoke();
    }

    /// <summary>
    /// Updates amount of space utilized for raw materi compared to the space limit
    /// </summary> 
    public void UpdateRMThroughput()
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(rmThroughputPeriod, ref startingDay);
        if (DateTime.Compare(startingDay, new DateTime(2023, 1, 1)) < 0)
        {
            return;
        }
        int totalPallets = 0;
        int daysAggregated = 0;
        for (int day = days - 1; day >= 0; day--)
        {
            // Chocolate and vanilla flavour use are counted apart. Additive use is shared by all
            // four product lines, and packaging is split into scoop and retail, which gives one
            // counter for each of the five divisors below.
            int totalChocoFlavUse = 0;
            int totalVanFlavUse = 0;
            int adTotalUse = 0;
            int scoopPKTotalUse = 0;
            int retailPKTotalUse = 0;
            DateTime dayToFind = startingDay.AddDays(day);
            GetDailyThroughput(plant.chocoScoopProdRecords, dayToFind, plant.chocoSugar, plant.scoopPackaging, ref totalChocoFlavUse, ref adTotalUse, ref scoopPKTotalUse);
            GetDailyThroughput(plant.vanillaScoopProdRecords, dayToFind, plant.vanillaSugar, plant.scoopPackaging, ref totalVanFlavUse, ref adTotalUse, ref scoopPKTotalUse);
            GetDailyThroughput(plant.chocoRetailProdRecords, dayToFind, plant.chocoSugar, plant.retailPackaging, ref totalChocoFlavUse, ref adTotalUse, ref retailPKTotalUse);
            GetDailyThroughput(plant.vanillaRetailProdRecords, dayToFind, plant.vanillaSugar, plant.retailPackaging, ref totalVanFlavUse, ref adTotalUse, ref retailPKTotalUse);
            // converting uses to pallet equivalents
            totalPallets += Mathf.CeilToInt(totalChocoFlavUse / 1500f)
                + Mathf.CeilToInt(totalVanFlavUse / 1500f)
                + Mathf.CeilToInt(adTotalUse / 2000f)
                + Mathf.CeilToInt(scoopPKTotalUse / 380f)
                + Mathf.CeilToInt(retailPKTotalUse / 10000f);
            // Each material is rounded up separately per day, so 1600 units at the 1500 divisor
            // count as 2 pallets. Every day in the window is counted here, even a day with no
            // production.
            daysAggregated++;
        }
        if (daysAggregated > 0)
        {
            plantRMThroughput = 100f * ((float)totalPallets / daysAggregated / (plant.totalRMPallets * 50 / 1000));
        }

        updatePlantRMThroughput.Invoke();
    }
    /// <summary>
    /// Calculates the amount of ingredients used in a day's worth of production records
    /// </summary> 
    public void GetDailyThroughput(List<ProductionRecord> prodRecords, DateTime dayToFind, RawMaterialData flavData, RawMaterialData packagingData, ref int flavUse, ref int adUse, ref int pkUse)
    {
        // Turns each matching record's cost into units by dividing by rmPrice and rounding up per
        // record, so a cost of 250 at price 100 adds 3. The counters are only added to and never
        // reset here, so the caller zeroes them each day. The additive price always comes from
        // plant.additives, whatever materials are passed in.
        List<ProductionRecord> records = prodRecords.FindAll(x => x.date.dateTime.CompareTo(dayToFind) == 0);
        for (int recordIndex = 0; recordIndex < records.Count; recordIndex++)
        {
            flavUse += Mathf.CeilToInt(records[recordIndex].flavCost / flavData.rmPrice);
            adUse += Mathf.CeilToInt(records[recordIndex].adCost / plant.additives.rmPrice);
            pkUse += Mathf.CeilToInt(records[recordIndex].pkCost / packagingData.rmPrice);
        }
    }
}
