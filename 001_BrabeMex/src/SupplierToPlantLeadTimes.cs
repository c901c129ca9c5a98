/*
 * Sorts raw material orders placed in the window into RM1, RM2 and RM3 groups, then averages each
 * transit leg's leadTime over a group through a selector. RM2 is split on whether an order has a
 * foreign segment, which decides whether its legs count as overseas or home. Results land in
 * public fields before leadTimesUpdate fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Average days of each leg of the raw material orders placed in the time period: RM1 (the sugars)
/// and RM2 (additives) from overseas suppliers go supplier to port, port to port and port to plant;
/// RM2 from the home supplier and RM3 (packaging) go supplier to plant. 0 where there were none.
/// </summary>
[Serializable]
public class SupplierToPlantLeadTimes
{
    private TimeControl time;
    private SLGameController controller;
    private ManufacturingPlant plant;
    public TimePeriod timePeriod;
    public float rm1SupplierToPort;
    public float rm1PortToPort;
    public float rm1PortToPlant;
    public float rm2SupplierToPort;
    public float rm2PortToPort;
    public float rm2PortToPlant;
    public float rm2SupplierToPlant;
    public float rm3SupplierToPlant;
    public UnityEvent leadTimesUpdate;

    public void Initialize(TimeControl time_, SLGameController controller_, ManufacturingPlant plant_)
    {
        time = time_;
        controller = controller_;
        plant = plant_;
    }

    public void UpdateStats()
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);
        DateTime endingDay = startingDay.AddDays(days);

        // Both sugars are pooled into one list, so RM1's averages weigh every sugar order equally.
        List<RawMaterialOrder> rm1 = Orders(startingDay, endingDay, plant.chocoSugar, plant.vanillaSugar);
        rm1SupplierToPort = Average(rm1, x => x.foreignSegment);
        rm1PortToPort = Average(rm1, x => x.internationalSegment);
        rm1PortToPlant = Average(rm1, x => x.domesticSegment);

        List<RawMaterialOrder> rm2 = Orders(startingDay, endingDay, plant.additives);
        // A foreign segment marks an overseas order; orders without one are treated as home
        // supplier orders.
        List<RawMaterialOrder> rm2Overseas = rm2.FindAll(x => x.foreignSegment != null);
        rm2SupplierToPort = Average(rm2Overseas, x => x.foreignSegment);
        rm2PortToPort = Average(rm2Overseas, x => x.internationalSegment);
        rm2PortToPlant = Average(rm2Overseas, x => x.domesticSegment);
        rm2SupplierToPlant = Average(rm2.FindAll(x => x.foreignSegment == null), x => x.domesticSegment);

        rm3SupplierToPlant = Average(Orders(startingDay, endingDay, plant.retailPackaging, plant.scoopPackaging), x => x.domesticSegment);
        leadTimesUpdate.Invoke();
    }

    private static List<RawMaterialOrder> Orders(DateTime startingDay, DateTime endingDay, params RawMaterialData[] materials)
    {
        List<RawMaterialOrder> orders = new List<RawMaterialOrder>();
        foreach (RawMaterialData m in materials)
            orders.AddRange(m.orders.FindAll(x => x.orderDate.dateTime >= startingDay && x.orderDate.dateTime < endingDay));
        return orders;
    }

    private static float Average(List<RawMaterialOrder> orders, Func<RawMaterialOrder, TransitSegment> leg)
    {
        float sum = 0;
        int count = 0;
        foreach (RawMaterialOrder o in orders)
        {
            TransitSegment segment = leg(o);
            // Orders missing the chosen leg are skipped rather than counted as 0. Domestic legs of
            // 2 and 4 plus one order with none average 3.
            if (segment != null)
            {
                sum += segment.leadTime;
                count++;
            }
        }
        return count > 0 ? sum / count : 0;
    }
}
