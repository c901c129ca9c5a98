using System;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// A distribution centre's stock chart of one SKU (flavour and channel) over the last year, from
/// its inventory records: on hand, inventory position (on hand plus on order less the replenishment
/// backorder, the figure its reorders are decided on), reorder point, safety stock and the markets'
/// running backorders.
/// </summary>
[Serializable]
public class DCInventoryKPISet
{
    private TimeControl time;
    public DistributionCenter dc;
    public ShopType type;
    public Flavor flavor;
    public List<int> boh = new List<int>();
    public List<int> ipos = new List<int>();
    public List<int> rop = new List<int>();
    public List<int> safetyStock = new List<int>();
    public List<int> backOrders = new List<int>();
    public UnityEvent updateGraph;

    public void Initialize(TimeControl time_)
    {
        time = time_;
    }

    public void ChangeSKU()
    {
        boh.Clear();
        ipos.Clear();
        rop.Clear();
        safetyStock.Clear();
        backOrders.Clear();
    }

    public void UpdateStats()
    {
        ChangeSKU();
        if (dc == null)
            return;
        List<InventoryRecord> records = dc.GetCorrectRecords(flavor, type);
        int reorderPoint = dc.GetCorrectRop(flavor, type);

        DateTime today = time.GetDate();
        DateTime first = InventoryChart.FirstDay(time);
        InventoryRecord previous = records.Find(x => x.date.dateTime == first.AddDays(-1));
        for (DateTime day = first; day <= today; day = day.AddDays(1))
        {
            InventoryRecord record = records.Find(x => x.date.dateTime == day);
            InventoryChart.AddStep(boh, previous != null ? previous.boh : 0, record != null ? record.boh : 0);
            InventoryChart.AddStep(ipos, Position(previous), Position(record));
            InventoryChart.AddStep(rop, reorderPoint, reorderPoint);
            InventoryChart.AddStep(safetyStock, previous != null ? previous.safetyStock : 0, record != null ? record.safetyStock : 0);
            InventoryChart.AddStep(backOrders, previous != null ? previous.runningBackorderQuantity : 0, record != null ? record.runningBackorderQuantity : 0);
            previous = record;
        }
        updateGraph.Invoke();
    }

    private static int Position(InventoryRecord record)
    {
        return record != null ? record.boh + record.outstandingOrders - record.runningReplenishBackorder : 0;
    }
}
