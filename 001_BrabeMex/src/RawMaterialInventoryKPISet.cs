using System;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// The raw material stock chart of one material over the last year (at most 365 days, up to
/// today): on hand, inventory position (on hand plus on order), reorder point and safety stock.
/// Dairy is shown in hundredweight (records are in gallons of 8.6 lb), other materials in pallets
/// (records are in pounds, plwg to a pallet). Each day gives two points, the day before's value and
/// the day's, so the lines step.
/// </summary>
[Serializable]
public class RawMaterialInventoryKPISet
{
    private ManufacturingPlant plant;
    private TimeControl time;
    public RawMaterial rawMaterial;
    /// <summary>Safety stock is the average level just before a delivery over this period.</summary>
    public TimePeriod rmSafetyStockPeriod = TimePeriod.Month;
    public List<int> rmBoh = new List<int>();
    public List<int> rmIpos = new List<int>();
    public List<int> rmRop = new List<int>();
    public List<int> rmSafetyStock = new List<int>();
    public UnityEvent updateRMGraph;

    public void Initialize(ManufacturingPlant plant_, TimeControl time_)
    {
        plant = plant_;
        time = time_;
    }

    public void ChangeRawMaterial()
    {
        UpdateStats();
    }

    public void UpdateStats()
    {
        RawMaterialData data = plant.GetRMData(rawMaterial);
        bool dairy = rawMaterial == RawMaterial.HalfAndHalf || rawMaterial == RawMaterial.HeavyCream;
        rmBoh.Clear();
        rmIpos.Clear();
        rmRop.Clear();
        rmSafetyStock.Clear();

        DateTime today = time.GetDate();
        DateTime first = InventoryChart.FirstDay(time);
        int ssDays = InventoryChart.PeriodDays(rmSafetyStockPeriod);
        RawMaterialRecord previous = data.records.Find(x => x.date.dateTime == first.AddDays(-1));
        for (DateTime day = first; day <= today; day = day.AddDays(1))
        {
            RawMaterialRecord record = data.records.Find(x => x.date.dateTime == day);
            InventoryChart.AddStep(rmBoh, Convert(previous?.boh, data, dairy), Convert(record?.boh, data, dairy));
            InventoryChart.AddStep(rmIpos, Convert(previous?.boh + previous?.outstandingOrders, data, dairy), Convert(record?.boh + record?.outstandingOrders, data, dairy));
            InventoryChart.AddStep(rmRop, data.rop, data.rop);
            int ss = Convert(AverageBeforeDelivery(data.records, day, ssDays), data, dairy);
            InventoryChart.AddStep(rmSafetyStock, ss, ss);
            previous = record;
        }
        updateRMGraph.Invoke();
    }

    private static int Convert(int? amount, RawMaterialData data, bool dairy)
    {
        if (amount == null)
            return 0;
        if (dairy)
            return (int)Math.Round(amount.Value * 8.6 / 100);
        return data.plwg > 0 ? amount.Value / data.plwg : amount.Value;
    }

    private static int AverageBeforeDelivery(List<RawMaterialRecord> records, DateTime day, int days)
    {
        DateTime from = day.AddDays(-(days - 1));
        List<RawMaterialRecord> inWindow = records.FindAll(x => x.date.dateTime >= from && x.date.dateTime <= day && x.safetyStock > 0);
        if (inWindow.Count == 0)
            return 0;
        long sum = 0;
        foreach (RawMaterialRecord r in inWindow)
            sum += r.safetyStock;
        return (int)(sum / inWindow.Count);
    }
}
