/*
 * Holds one market's store links, flavor and channel flags and distribution center, and reports
 * how well its orders were filled. GetStore and GetCorrectOrders map a shop type and flavor to one
 * of the two stores and its order list. GetFillRate walks that list over the last quarter and
 * divides cases delivered by cases ordered.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

public class Market : MonoBehaviour
{
    [HideInInspector]
    public SLLocation location;
    public DistributionCenter dc;
    public bool open;
    public bool servesChocolate, servesVanilla;
    public bool servesScoop, servesRetail;
    public float population;
    public IceCreamStore scoopShop, retailer;

    // Start is called before the first frame update
    void Start()
    {
        // location stays null until Start has run for this component.
        location = GetComponent<SLLocation>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public IceCreamStore GetStore(ShopType type)
    {
        // Only ScoopShop picks scoopShop; every other shop type falls through to retailer.
        if (type == ShopType.ScoopShop)
            return scoopShop;
        else
            return retailer;
    }

    public void ChangeDC(DistributionCenter dc_)
    {
        // Removes this market from the old center's list before switching, so dc must already be
        // set when this is called.
        dc.assignedMarkets.Remove(this);
        dc = dc_;
    }

    public List<StoreOrder> GetCorrectOrders(ShopType type, Flavor flavor)
    {
        // Any flavor other than Chocolate is served from the vanilla lists.
        if (flavor == Flavor.Chocolate)
        {
            if (type == ShopType.ScoopShop)
                return scoopShop.chocoOrders;
            else
                return retailer.chocoOrders;
        }
        else
        {
            if (type == ShopType.ScoopShop)
                return scoopShop.vanillaOrders;
            else
                return retailer.vanillaOrders;
        }
    }

    public float GetFillRate(TimeControl time, ShopType type, Flavor flavor)
    {
        System.DateTime start = time.GetYesterday();
        // start is passed by ref, so the call may move it; the loop counts days forward from
        // whatever start it leaves.
        int daysInQuarter = time.GetDaysForAggregation(TimePeriod.Quarter, ref start);

        //the number of SKU cases ordered and delivered in the past quarter
        int totalOrdered = 0;
        int totalDelivered = 0;

        List<StoreOrder> orders = GetCorrectOrders(type, flavor);
        for (int i = daysInQuarter - 1; i >= 0; i--)
        {
            System.DateTime dayToFind = start.AddDays(i);
            // Matches by exact DateTime equality, so an order counts only if its converted date
            // equals the day value, including time of day.
            List<StoreOrder> todayOrders = orders.FindAll(x => (System.DateTime)x.date == dayToFind);
            for (int j = 0; j < todayOrders.Count; j++)
            {
                totalOrdered += todayOrders[j].quantity;
                totalDelivered += todayOrders[j].amountToShip;
            }
        }

        // Example: 90 cases ordered and 81 shipped give 0.9; a quarter with no orders returns 0
        // instead of dividing by zero.
        if (totalOrdered > 0)
            return (float) totalDelivered / totalOrdered;

        return 0;
    }
}
