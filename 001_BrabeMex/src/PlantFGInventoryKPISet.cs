/*
 * Rebuilds three chart series for one SKU from scratch on each UpdateStats. It clears the lists,
 * fetches the plant and production records for the chosen flavour and shop type, and walks day by
 * day from InventoryChart.FirstDay to today. Each day goes to InventoryChart.AddStep, and
 * updateGraph is raised at the end.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// The plant's finished goods chart of one SKU (flavour and channel) over the last year: on hand,
/// safety stock (the average of the amounts production added over safetyStockPeriod) and the
/// production backlog (running backorder of the day's last production record).
/// </summary>
[Serializable]
public class PlantFGInventoryKPISet
{
    private ManufacturingPlant plant;
    private TimeControl time;
    public ShopType type;
    public Flavor flavor;
    public TimePeriod safetyStockPeriod = TimePeriod.Month;
    public List<int> boh = new List<int>();
    public List<int> safetyStock = new List<int>();
    public List<int> backOrders = new List<int>();
    public UnityEvent updateGraph;

    public void Initialize(ManufacturingPlant plant_, TimeControl time_)
    {
        plant = plant_;
        time = time_;
    }

    /// <summary>
    /// Because of this clearing, changing type or flavor and then calling UpdateStats leaves no old
    /// points behind.
    /// </summary>
    public void ChangeSKU()
    {
        boh.Clear();
        safetyStock.Clear();
        backOrders.Clear();
    }

    public void UpdateStats()
    {
        ChangeSKU();
        List<PlantRecord> records = plant.GetCorrectPlantRecords(flavor, type);
        List<ProductionRecord> production = plant.GetCorrectProdRecords(flavor, type);
        int ssDays = InventoryChart.PeriodDays(safetyStockPeriod);

        DateTime today = time.GetDate();
        DateTime first = InventoryChart.FirstDay(time);
        // Seeding from the day before the first means the first step starts at the real earlier
        // level, not 0.
        int prevBoh = BohOn(records, first.AddDays(-1));
        int prevBackorders = BackordersOn(production, first.AddDays(-1));
        for (DateTime day = first; day <= today; day = day.AddDays(1))
        {
            int dayBoh = BohOn(records, day);
            int dayBackorders = BackordersOn(production, day);
            InventoryChart.AddStep(boh, prevBoh, dayBoh);
            InventoryChart.AddStep(backOrders, prevBackorders, dayBackorders);
            int ss = AverageSafetyStock(records, day, ssDays);
            // Safety stock is passed as both the old and the new value of its step.
            InventoryChart.AddStep(safetyStock, ss, ss);
            prevBoh = dayBoh;
            prevBackorders = dayBackorders;
        }
        updateGraph.Invoke();
    }

    private static int BohOn(List<PlantRecord> records, DateTime day)
    {
        PlantRecord record = records.Find(x => x.date.dateTime == day);
        return record != null ? record.boh : 0;
    }

    private static int BackordersOn(List<ProductionRecord> production, DateTime day)
    {
        // FindLast picks the record that comes last in the list for that date.
        ProductionRecord last = production.FindLast(x => x.date.dateTime == day);
        return last != null ? last.runningBackorderQuantity : 0;
    }

    private static int AverageSafetyStock(List<PlantRecord> records, DateTime day, int days)
    {
        DateTime from = day.AddDays(-(days - 1));
        // Records with zero safety stock are left out. With a 3-day window holding 0, 40 and 51,
        // the average is 91 / 2 = 45 after integer division.
        List<PlantRecord> inWindow = records.FindAll(x => x.date.dateTime >= from && x.date.dateTime <= day && x.safetyStock > 0);
        if (inWindow.Count == 0)
            return 0;
        long sum = 0;
        // Summing into a long keeps many large values from overflowing an int.
        foreach (PlantRecord r in inWindow)
            sum += r.safetyStock;
        return (int)(sum / inWindow.Count);
    }
}
