using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Averages on-hand inventory in pallets against capacity for open DCs and the plant's
/// finished-goods and raw-material stores.
/// </summary>
public class SpaceUtilizationKPI : AbstractKPI
{
    public TimeControl time;
    /// <summary>all DCs present in scene</summary>
    public List<DistributionCenter> allDCs = new List<DistributionCenter>();
    /// <summary>only DCs that are open during the aggregation period</summary>
    public List<DistributionCenter> aggregatedDCs = new List<DistributionCenter>();
    public float dcSpaceUtilization;
    public TimePeriod dcSpacePeriod;
    public ManufacturingPlant plant;
    public float plantFGUtilization;
    public TimePeriod plantFGPeriod;
    public float plantRMUtilization;
    public TimePeriod plantRMPeriod;

    public UnityEvent updateDCSpace;
    public UnityEvent updatePlantFG;
    public UnityEvent updatePlantRM;

    private void Awake()
    {
        // Scene lookups run only when the field was not assigned in the inspector.
        if (time == null) time = (TimeControl)FindFirstObjectByType(typeof(TimeControl));
        if (plant == null) plant = (ManufacturingPlant)FindFirstObjectByType(typeof(ManufacturingPlant));
        // allDCs is rebuilt from the scene on every Awake, replacing any list set in the
        // inspector.
        allDCs = (FindObjectsByType(typeof(DistributionCenter), FindObjectsSortMode.None) as DistributionCenter[]).ToList();
    }

    /// <summary>
    /// Updates all stats and calculations displayed by the scoreboard according to the main time step
    /// </summary> 
    /// <param name="forceUpdate">If true, forces all statistics to update regardless of time since last update
    public override void UpdateStats(bool forceUpdate)
    {
        if (time.ShouldUpdate(time.GetDate(), dcSpacePeriod) | forceUpdate) 
        { 
            UpdateDCSpaceUtilization(); 
        }
        if (time.ShouldUpdate(time.GetDate(), plantFGPeriod) | forceUpdate)
        {
            UpdateFGPlantUtilization();
        }
        if (time.ShouldUpdate(time.GetDate(), plantRMPeriod) | forceUpdate)
        {
            UpdateRMPlantUtilization();
        }
    }

    /// <summary>
    /// Updates amount of space utilized for inventory compared to the space limit
    /// </summary> 
    public void UpdateDCSpaceUtilization()
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(dcSpacePeriod, ref startingDay);
        float totalUtilization = 0;
        int divisor = 0; // the number of DCs taken into consideration for the calculation.
        for (int i = 0; i < aggregatedDCs.Count; i++)
        {
            int spaceUsed = 0; // in pallets
            int recordsFound = 0;
            for (int day = days - 1; day >= 0; day--)
            {
                DateTime dayToFind = startingDay.AddDays(day);
                InventoryRecord scoopChocoRecord = aggregatedDCs[i].chocoScoopInventory.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0);
                // Walking newest to oldest, the first day missing any record stops the scan, so
                // earlier days are never counted even if their records exist.
                if (scoopChocoRecord == null) { break; }
                InventoryRecord scoopVanillaRecord = aggregatedDCs[i].vanillaScoopInventory.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0);
                InventoryRecord retailChocoRecord = aggregatedDCs[i].chocoRetailInventory.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0);
                InventoryRecord retailVanillaRecord = aggregatedDCs[i].vanillaRetailInventory.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0);
                // break, assuming that there're no records available for a particular day, and thus to the beginning
                if (scoopVanillaRecord == null || retailChocoRecord == null || retailVanillaRecord == null) { break; }

                // boh is divided by 100 per scoop pallet and 125 per retail pallet; if boh is an
                // integer type the division truncates before the ceiling.
                spaceUsed += Mathf.CeilToInt(scoopChocoRecord.boh / 100);
                spaceUsed += Mathf.CeilToInt(scoopVanillaRecord.boh / 100);
                spaceUsed += Mathf.CeilToInt(retailChocoRecord.boh / 125);
                spaceUsed += Mathf.CeilToInt(retailVanillaRecord.boh / 125);
                recordsFound++;
            }
            if (recordsFound > 0)
            {
                // Unlike the throughput figure, capacity here is totalPallets itself with no
                // 50/1000 scaling.
                totalUtilization += 100f * ((float)spaceUsed / recordsFound / aggregatedDCs[i].totalPallets);
                divisor++;
            }
        }
        if (divisor > 0)
        {
            dcSpaceUtilization = totalUtilization / divisor;
        }
        updateDCSpace.Invoke();
    }

    /// <summary>
    /// Updates amount of space utilized for inventory compared to the space limit
    /// </summary> 
    public void UpdateFGPlantUtilization()
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(plantFGPeriod, ref startingDay);

        int spaceUsed = 0; // in pallets
        int recordsFound = 0;
        for (int day = days - 1; day >= 0; day--)
        {
            DateTime dayToFind = startingDay.AddDays(day);
            PlantRecord scoopChocoRecord = plant.chocoScoopRecords.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0);
            if (scoopChocoRecord == null) { break; }
            PlantRecord scoopVanillaRecord = plant.vanillaScoopRecords.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0);
            PlantRecord retailChocoRecord = plant.chocoRetailRecords.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0);
            PlantRecord retailVanillaRecord = plant.vanillaRetailRecords.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0);
            // break, assuming that there're no records available for a particular day, and thus to the beginning
            if (scoopVanillaRecord == null || retailChocoRecord == null || retailVanillaRecord == null) { break; }

            spaceUsed += Mathf.CeilToInt(scoopChocoRecord.boh / 100);
            spaceUsed += Mathf.CeilToInt(scoopVanillaRecord.boh / 100);
            spaceUsed += Mathf.CeilToInt(retailChocoRecord.boh / 125);
            spaceUsed += Mathf.CeilToInt(retailVanillaRecord.boh / 125);
            recordsFound++;
        }
        if (recordsFound > 0)
        {
            // Example: 600 pallets over 3 days with totalFGPallets 400 gives 100 * 600 / 3 / 400 =
            // 50.
            plantFGUtilization = 100f * spaceUsed / recordsFound / plant.totalFGPallets;
        }
        updatePlantFG.Invoke();
    }

    /// <summary>
    /// Updates amount of space utilized for raw materi compared to the space limit
    /// </summary> 
    public void UpdateRMPlantUtilization()
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(plantRMPeriod, ref startingDay);

        int spaceUsed = 0; // in pallets

        int recordsFound = 0;
        for (int day = days - 1; day >= 0; day--)
        {
            DateTime dayToFind = startingDay.AddDays(day);
            RawMaterialRecord chocoRumRecord = plant.chocoSugar.records.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0);
            if (chocoRumRecord == null) { break; }
            RawMaterialRecord vanillaRumRecord = plant.vanillaSugar.records.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0);
            RawMaterialRecord adRumRecord = plant.additives.records.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0);
            RawMaterialRecord scoopPkRumRecord = plant.scoopPackaging.records.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0);
            RawMaterialRecord retailPkRumRecord = plant.retailPackaging.records.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0);
            // break, assuming that there're no records available for a particular day, and thus to the beginning
            if (vanillaRumRecord == null || adRumRecord == null || scoopPkRumRecord == null || retailPkRumRecord == null) { break; }
            // plwg is each material's per-pallet divisor; a zero value makes the result undefined.
            spaceUsed += Mathf.CeilToInt(chocoRumRecord.boh / plant.chocoSugar.plwg);
            spaceUsed += Mathf.CeilToInt(vanillaRumRecord.boh / plant.vanillaSugar.plwg);
            spaceUsed += Mathf.CeilToInt(adRumRecord.boh / plant.additives.plwg);
            spaceUsed += Mathf.CeilToInt(scoopPkRumRecord.boh / plant.scoopPackaging.plwg);
            spaceUsed += Mathf.CeilToInt(retailPkRumRecord.boh / plant.retailPackaging.plwg);
            recordsFound++;
        }
        if (recordsFound > 0)
        {
            plantRMUtilization = 100f * spaceUsed / recordsFound / plant.totalRMPallets;
        }
        updatePlantRM.Invoke();
    }
}
