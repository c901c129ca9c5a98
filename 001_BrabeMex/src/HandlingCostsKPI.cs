/*
 * Computes handling costs for the plant's finished goods and raw materials, and passes the
 * distribution center figures to DCHandlingCosts. Start hands that helper the TimeControl before
 * it is used. UpdateStats checks each of the three periods on its own and, when one is due,
 * recomputes that figure and raises its event. Finished goods cost comes from pallets shipped per
 * day. Raw material cost comes from daily material use, worked back from production record costs
 * and material prices.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

public class HandlingCostsKPI : AbstractKPI
{
    
    public TimeControl time;
    public ManufacturingPlant plant;
    public DCHandlingCosts dcHandlingCosts; 
    public int plantFGCost;
    public TimePeriod plantFGTimePeriod;  
    public int plantRMCost;   
    public TimePeriod plantRMTimePeriod; 
    public UnityEvent updatePlantFGCost;
    public UnityEvent updatePlantRMCost;

    private void Start() {
        dcHandlingCosts.Initialize(time);
    }
    // Update is called once per frame
    void Update()
    {
        
    }

    #region UI  
    public override void UpdateStats(bool forceUpdate)
    {
        // Each of the three blocks runs when ShouldUpdate reports its own period as due,
        // independently of the other two.
        if (time.ShouldUpdate(time.GetDate(), dcHandlingCosts.timePeriod)) {
            dcHandlingCosts.UpdateStats();
        }

        if (time.ShouldUpdate(time.GetDate(), plantFGTimePeriod)) {
            plantFGCost = UpdateFGHandlingCost(plantFGTimePeriod);
            updatePlantFGCost.Invoke();
        }
        if (time.ShouldUpdate(time.GetDate(), plantRMTimePeriod)) {
            plantRMCost = UpdateRMHandlingCost(plantRMTimePeriod);
            updatePlantRMCost.Invoke();
        }
    }

    public int UpdateFGHandlingCost(TimePeriod timePeriod) {
        System.DateTime startPoint = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startPoint);
        int units = 0;
        int totalDaysWithData = 0;
        for (int j = days - 1; j >= 0; j--)
        {
            System.DateTime dayToFind = startPoint.AddDays(j);
            // Find takes the first shipment record dated exactly dayToFind; a day with none adds 0
            // pallets but still counts as a day.
            PlantShipmentRecord temp = plant.shipments.Find(x => x.date.dateTime.CompareTo(dayToFind) == 0);
            int pallets = 0;
            if (temp != null) {
                pallets += temp.chocoScoopSKU.pallets; 
                pallets += temp.vanillaScoopSKU.pallets;
                pallets += temp.chocoRetailSKU.pallets;
                pallets += temp.vanillaRetailSKU.pallets;
            }
            units += pallets;
            totalDaysWithData++;
        }   
        if (totalDaysWithData > 0) {
            // Uses the same integer daily average and utilization as the distribution center
            // version, but against the plant's finished goods pallet capacity.
            float utilization = (float) (units / totalDaysWithData) / plant.totalFGPallets;
            // With 150 pallets over 3 days and a capacity of 100, u is 0.5, the factor is 0.275
            // and the result is ceil(41.25) = 42.
            return Mathf.CeilToInt((1.1f * Mathf.Pow(utilization, 2)- utilization + 0.5f) * units);
        }
        return 0;
    }

    public int UpdateRMHandlingCost(TimePeriod timePeriod) {
        System.DateTime startPoint = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startPoint);
        // A window that starts before a fixed cutoff date returns 0 without reading any records.
        if (System.DateTime.Compare(startPoint, new System.DateTime(2023, 1, 1)) < 0) {
            return 0;
        }
        int totalThroughput = 0;
        int totalDaysWithData = 0;
        for (int j = days - 1; j >= 0; j--)
        {
            // The counters restart each day, so the rounding below is applied per day and not to
            // the whole window.
            int chocoFlavThroughput = 0;
            int vanillaFlavThroughput = 0;
            int adThroughput = 0;
            int chocoSBThroughput = 0;
            int pkThroughput = 0;
            System.DateTime dayToFind = startPoint.AddDays(j);
            // The four calls share the ref counters. Scoop and retail records for one flavor add
            // to the same flavor total, and additives and packaging collect from all four calls.
            GetDailyThroughput(plant.chocoScoopProdRecords, dayToFind, plant.chocoSugar, plant.scoopPackaging,
                               ref chocoFlavThroughput, ref adThroughput, ref pkThroughput);
            GetDailyThroughput(plant.vanillaScoopProdRecords, dayToFind, plant.vanillaSugar, plant.scoopPackaging,
                               ref vanillaFlavThroughput, ref adThroughput, ref pkThroughput);
            GetDailyThroughput(plant.chocoRetailProdRecords, dayToFind, plant.chocoSugar, plant.retailPackaging,
                               ref chocoFlavThroughput, ref adThroughput, ref pkThroughput);
            GetDailyThroughput(plant.vanillaRetailProdRecords, dayToFind, plant.vanillaSugar, plant.retailPackaging,
                               ref vanillaFlavThroughput, ref adThroughput, ref pkThroughput);
            // Each daily total is divided by its own fixed divisor and rounded up separately, so
            // 1600 chocolate flavor units add ceil(1600/1500) = 2 to the day's sum.
            totalThroughput += Mathf.CeilToInt((float) chocoFlavThroughput / 1500) +
                                Mathf.CeilToInt((float) vanillaFlavThroughput / 1500) +
                                Mathf.CeilToInt((float) adThroughput / 2000) +
                                Mathf.CeilToInt((float) chocoSBThroughput / 380) +
                                Mathf.CeilToInt((float) pkThroughput / 10000);
            totalDaysWithData++;
        }   
        if (totalDaysWithData > 0) {
            float utilization = (float) (totalThroughput / totalDaysWithData) / plant.totalRMPallets;
            // The multiplier is 0.11u² - 0.1u + 0.05. At u = 0.5 it is 0.0275, so a throughput of
            // 40 costs ceil(1.1) = 2.
            float multiplier = (0.11f * Mathf.Pow(utilization, 2)) - (0.1f * utilization) + 0.05f;
            // Also stores the result in plantRMCost before returning it.
            return plantRMCost = Mathf.CeilToInt(multiplier * totalThroughput);
        }
        return 0;
    }

    public void GetDailyThroughput(List<ProductionRecord> prodRecords, System.DateTime dayToFind, RawMaterialData flavData, RawMaterialData packagingData, ref int flavUse, ref int adUse, ref int pkUse) {
        List<ProductionRecord> temp = prodRecords.FindAll(x => x.date.dateTime.CompareTo(dayToFind) == 0);
        for (int i = 0; i < temp.Count; i++)
        {
            // Turns each record's cost back into a quantity by dividing by the material price and
            // rounding up per record, so a cost of 250 at price 100 adds 3. Additives always use
            // the plant's additives price.
            flavUse += Mathf.CeilToInt((float) temp[i].flavCost / flavData.rmPrice);
            adUse += Mathf.CeilToInt((float) temp[i].adCost / plant.additives.rmPrice);
            pkUse += Mathf.CeilToInt((float) temp[i].pkCost / packagingData.rmPrice);
        }   
    }
    #endregion
}
