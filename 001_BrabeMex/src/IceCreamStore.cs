/*
 * Turns a store's demand into dated orders. An average daily demand is scaled by the controller's
 * market share, the flavor share, market population and a month index. A normally distributed
 * order size is then drawn around a weekly figure and turned into one or two StoreOrder entries.
 * Each order is added to both lists passed in, and the controller's scoop or retail counter
 * advances by one per order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class IceCreamStore : MonoBehaviour
{
    public ShopType type;
    public SLGameController controller;
    [HideInInspector]
    public int chocoDailyDemand;
    [HideInInspector]
    public int vanillaDailyDemand;
    public List<StoreOrder> chocoOrders;
    public List<StoreOrder> vanillaOrders;
    public List<OutboundShipmentRecord> inboundShipments;

    //Average DEMAND random behavior applied;
    float cv = 0.2f;
    float zscore = 0.674f;

    //Market the store belongs to;
    public Market market;

    //Flavor share of overall market;
    [HideInInspector]
    public float chocoShare = 0.55f;
    [HideInInspector]
    public float vanillaShare = 0.45f;

    //Overall base demand numbers;
    [HideInInspector]
    public int scoopBaseDemand = 55672;
    [HideInInspector]
    public int retailBaseDemand = 104383;

    int totalPop = 53;
    /// <summary>
    /// Demand multiplier per month, indexed by controller.time.month minus one, so the month must
    /// be 1 to 12.
    /// </summary>
    float[] monthlyIndex = new float[] { 0.7f, 0.8f, 0.75f, 0.95f, 1.1f, 1.2f, 1.35f, 1.2f, 1.1f, 0.9f, 0.95f, 1.0f };

    void Start()
    {

    }

    void Update()
    {
    }

    /// <summary>
    /// This function sets the daily demand required (total units)
    /// </summary>
    public void GenerateDemand(Flavor flavor, List<StoreOrder> orders, List<StoreOrder> allOrders, ref int averageDailyDemand, int baseDemand, float share)
    {
        // Rounded to an integer and returned through ref so the caller sees it; the formula is
        // linear, so doubling market.population doubles the average.
        averageDailyDemand = Convert.ToInt32(baseDemand * controller.marketShare * share * market.population * monthlyIndex[controller.time.month - 1] / totalPop);

        var average = averageDailyDemand * 7;

        if (type == ShopType.Retailer)
        {
            // Scoop shops draw a week's demand, and retailers a third of it with integer division:
            // 300 per day gives 2100 for a scoop shop and 700 for a retailer.
            average = averageDailyDemand * 7 / 3;
        }

        // Standard deviation is 20% of the mean, so a mean of 2100 gives 420 and a split threshold
        // of about 2383.
        var sd = average * cv;

        float d1 = RandomFromDistribution.RandomNormalDistribution(average, sd);
        int orderDemand = Convert.ToInt32(d1);

        if (type == ShopType.ScoopShop)
        {
            // High draws, at or above the mean plus 0.674 sd, are split
            // into two deliveries.
            if (d1 >= average + (sd * zscore))
            {
                System.Random rdom = new System.Random();
                // The first delivery is 20% to 50% of the draw and the second gets the rest, so
                // both sum to the draw up to rounding.
                int demand1 = Convert.ToInt32(((float)rdom.NextDouble() * 0.3f + 0.2f) * d1); 
                int demand2 = Convert.ToInt32(d1 - demand1);
                // Next excludes its upper bound, so lt1 is 2 or 3 and lt2 is 5; each delivery date
                // is today plus its lead time minus one.
                int lt1 = rdom.Next(2, 4);
                int lt2 = rdom.Next(5, 6);
                DateTime d2 = controller.time.GetDate().AddDays(lt1 - 1);
                DateTime d4 = controller.time.GetDate().AddDays(lt2 - 1);
                StoreOrder o1 = new StoreOrder(controller.scoopOrderNum, false, d2, lt1, demand1, this, flavor);
                StoreOrder o2 = new StoreOrder(controller.scoopOrderNum + 1, false, d4, lt2, demand2, this, flavor);
                controller.scoopOrderNum += 2;
                orders.Add(o1);
                orders.Add(o2);
                allOrders.Add(o1);
                allOrders.Add(o2);
            }
            else
            {
                System.Random rdom = new System.Random();
                // rValue is 2 to 5, so the single order lands one to four days after today.
                int rValue = rdom.Next(2, 6);
                DateTime d2 = controller.time.GetDate().AddDays(rValue - 1);
                StoreOrder s1 = new StoreOrder(controller.scoopOrderNum, false, d2, rValue, orderDemand, this, flavor);
                controller.scoopOrderNum++;
                orders.Add(s1);
                allOrders.Add(s1);
            }
        }

        if (type == ShopType.Retailer)
        {
            DateTime today = controller.time.GetDate();
            // Retail orders are dated today and take the current weekday.
            StoreOrder s1 = new StoreOrder(controller.retailOrderNum, false, today, controller.time.wkday, orderDemand, this, flavor);
            controller.retailOrderNum++;
            orders.Add(s1);
            allOrders.Add(s1);
        }
    }

    /// <summary>
    /// This function sets the daily demand required (total units)
    /// </summary>
    public int GetAverageDailyDemand(ref int averageDailyDemand, int baseDemand, float share)
    {
        averageDailyDemand = Convert.ToInt32(baseDemand * controller.marketShare * share * market.population * monthlyIndex[controller.time.month - 1] / totalPop);
        return averageDailyDemand;
    }

    /// <summary>
    /// Gets the scoop order of the given flavor for the current weekday, if there is one
    /// </summary>
    public StoreOrder GetScoopOrder(Flavor flavor)
    {
        List<StoreOrder> orders = vanillaOrders;

        if(flavor == Flavor.Chocolate)
        {
            orders = chocoOrders;
        }

        for(int i = 0; i < orders.Count; i++)
        {
            // Returns the first order in insertion order whose wkday equals today's weekday, or
            // null when none does.
            if(orders[i].wkday == controller.time.wkday)
            {
                return orders[i];
            }
        }
        return null;
    }
}
