using System;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Customer service per flavour and channel: the percentage (0 to 100) of the units ordered by the
/// aggregated markets over the time period that were shipped.
/// </summary>
[Serializable]
public class CustomerService
{
    private TimeControl time;
    public TimePeriod timePeriod;
    public List<Market> aggregatedMarkets = new List<Market>();
    public float chocoScoopService;
    public float vanillaScoopService;
    public float chocoRetailService;
    public float vanillaRetailService;
    public UnityEvent updateCustomerService;

    public void Initialize(TimeControl time_)
    {
        time = time_;
    }

    public void UpdateStats()
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);
        chocoScoopService = GetService(ShopType.ScoopShop, Flavor.Chocolate, startingDay, days);
        vanillaScoopService = GetService(ShopType.ScoopShop, Flavor.Vanilla, startingDay, days);
        chocoRetailService = GetService(ShopType.Retailer, Flavor.Chocolate, startingDay, days);
        vanillaRetailService = GetService(ShopType.Retailer, Flavor.Vanilla, startingDay, days);
        updateCustomerService.Invoke();
    }

    /// <summary>
    /// Shipped over ordered, as a percentage, for orders dated in the window; 0 when nothing was
    /// ordered. For example 90 shipped of 120 ordered gives 75.
    /// </summary>
    private float GetService(ShopType type, Flavor flavor, DateTime startingDay, int days)
    {
        DateTime endingDay = startingDay.AddDays(days);
        int ordered = 0;
        int shipped = 0;
        for (int i = 0; i < aggregatedMarkets.Count; i++)
        {
            List<StoreOrder> orders = aggregatedMarkets[i].GetCorrectOrders(type, flavor);
            for (int j = 0; j < orders.Count; j++)
            {
                DateTime date = orders[j].date;
                if (date >= startingDay && date < endingDay)
                {
                    ordered += orders[j].quantity;
                    shipped += orders[j].amountToShip;
                }
            }
        }
        return ordered > 0 ? 100f * shipped / ordered : 0;
    }
}
