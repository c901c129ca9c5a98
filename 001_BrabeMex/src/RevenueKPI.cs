/*
 * Turns shipped store orders in open markets into revenue per flavor and shop type over a
 * reporting window. It uses fixed per-unit prices that depend on whether orders were backorders.
 * UpdateStats fills the cached per-SKU figures, total and proportions for this instance's
 * revenueType and timePeriod, then raises updateRevenue. GetTotalRevenue either returns that
 * cached total or recomputes a combined regular-plus-backorder figure over a given market list.
 * Initialize must run before either, since UpdateRevenue reads the stored TimeControl.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class RevenueKPI
{
    /// <summary>
    /// Set only by Initialize; UpdateRevenue dereferences it, so calling UpdateRevenue before
    /// Initialize fails.
    /// </summary>
    private TimeControl time;

    public RevenueType revenueType;
    public TimePeriod timePeriod;

    public int totalRevenue;

    public int chocoRetailRevenue;
    public int vanillaRetailRevenue;
    public int chocoScoopRevenue;
    public int vanillaScoopRevenue;

    public float chocoRetailProportion;
    public float vanillaRetailProportion;
    public float chocoScoopProportion;
    public float vanillaScoopProportion;

    /// <summary>
    /// Markets this instance sums in UpdateStats; GetTotalRevenue can be handed a different list.
    /// </summary>
    public List<Market> aggregatedMarkets = new List<Market>();

    public UnityEvent updateRevenue;

    public void Initialize(TimeControl time_)
    {
        time = time_;
    }

    public void UpdateStats()
    {
        if(revenueType == RevenueType.Regular)
        {
            // Regular counts only non-backorder orders. The Backorder and Lost branches below both
            // read backorder orders and differ only in the price applied.
            chocoRetailRevenue = UpdateRevenue(ShopType.Retailer, Flavor.Chocolate, false, 50, aggregatedMarkets);
            vanillaRetailRevenue = UpdateRevenue(ShopType.Retailer, Flavor.Vanilla, false, 50, aggregatedMarkets);
            chocoScoopRevenue = UpdateRevenue(ShopType.ScoopShop, Flavor.Chocolate, false, 60, aggregatedMarkets);
            vanillaScoopRevenue = UpdateRevenue(ShopType.ScoopShop, Flavor.Vanilla, false, 60, aggregatedMarkets);
        }
        else if(revenueType == RevenueType.Backorder)
        {
            chocoRetailRevenue = UpdateRevenue(ShopType.Retailer, Flavor.Chocolate, true, 42.5f, aggregatedMarkets);
            vanillaRetailRevenue = UpdateRevenue(ShopType.Retailer, Flavor.Vanilla, true, 42.5f, aggregatedMarkets);
            chocoScoopRevenue = UpdateRevenue(ShopType.ScoopShop, Flavor.Chocolate, true, 51, aggregatedMarkets);
            vanillaScoopRevenue = UpdateRevenue(ShopType.ScoopShop, Flavor.Vanilla, true, 51, aggregatedMarkets);
        }
        else if(revenueType == RevenueType.Lost)
        {
            chocoRetailRevenue = UpdateRevenue(ShopType.Retailer, Flavor.Chocolate, true, 7.5f, aggregatedMarkets);
            vanillaRetailRevenue = UpdateRevenue(ShopType.Retailer, Flavor.Vanilla, true, 7.5f, aggregatedMarkets);
            chocoScoopRevenue = UpdateRevenue(ShopType.ScoopShop, Flavor.Chocolate, true, 9, aggregatedMarkets);
            vanillaScoopRevenue = UpdateRevenue(ShopType.ScoopShop, Flavor.Vanilla, true, 9, aggregatedMarkets);
        }
        else
        {
            // Any other type adds regular and backorder revenue for each SKU; each part is floored
            // separately before the two are added.
            chocoRetailRevenue = UpdateRevenue(ShopType.Retailer, Flavor.Chocolate, false, 50, aggregatedMarkets) + UpdateRevenue(ShopType.Retailer, Flavor.Chocolate, true, 42.5f, aggregatedMarkets);
            vanillaRetailRevenue = UpdateRevenue(ShopType.Retailer, Flavor.Vanilla, false, 50, aggregatedMarkets) + UpdateRevenue(ShopType.Retailer, Flavor.Vanilla, true, 42.5f, aggregatedMarkets);
            chocoScoopRevenue = UpdateRevenue(ShopType.ScoopShop, Flavor.Chocolate, false, 60, aggregatedMarkets) + UpdateRevenue(ShopType.ScoopShop, Flavor.Chocolate, true, 51, aggregatedMarkets);
            vanillaScoopRevenue = UpdateRevenue(ShopType.ScoopShop, Flavor.Vanilla, false, 60, aggregatedMarkets) + UpdateRevenue(ShopType.ScoopShop, Flavor.Vanilla, true, 51, aggregatedMarkets);
        }

        totalRevenue = chocoRetailRevenue + vanillaRetailRevenue + chocoScoopRevenue + vanillaScoopRevenue;

        // A zero total leaves the proportions at their previous values instead of dividing by
        // zero.
        if (totalRevenue > 0)
        {
            chocoRetailProportion = chocoRetailRevenue / (float)totalRevenue;
            vanillaRetailProportion = vanillaRetailRevenue / (float)totalRevenue;
            chocoScoopProportion = chocoScoopRevenue / (float)totalRevenue;
            vanillaScoopProportion = vanillaScoopRevenue / (float)totalRevenue;
        }

        updateRevenue?.Invoke();
    }

    public int GetTotalRevenue(TimePeriod newPeriod, List<Market> allMarkets)
    {
        // Recomputes when the period differs, the market list is a different size or this instance
        // caches a single type, since the cached figures cover only aggregatedMarkets and this type.
        if (timePeriod != newPeriod || allMarkets.Count != aggregatedMarkets.Count || revenueType != RevenueType.Total)
        {
            // UpdateRevenue reads the timePeriod field, so the field is swapped for newPeriod
            // during the calculation and restored afterward. Skipping the restore would change the
            // window that later UpdateStats calls aggregate.
            TimePeriod original = timePeriod;
            timePeriod = newPeriod;
            // These locals shadow the cached fields, so the cached figures are not overwritten.
            int chocoRetailRevenue = UpdateRevenue(ShopType.Retailer, Flavor.Chocolate, false, 50, allMarkets) + UpdateRevenue(ShopType.Retailer, Flavor.Chocolate, true, 42.5f, allMarkets);
            int vanillaRetailRevenue = UpdateRevenue(ShopType.Retailer, Flavor.Vanilla, false, 50, allMarkets) + UpdateRevenue(ShopType.Retailer, Flavor.Vanilla, true, 42.5f, allMarkets);
            int chocoScoopRevenue = UpdateRevenue(ShopType.ScoopShop, Flavor.Chocolate, false, 60, allMarkets) + UpdateRevenue(ShopType.ScoopShop, Flavor.Chocolate, true, 51, allMarkets);
            int vanillaScoopRevenue = UpdateRevenue(ShopType.ScoopShop, Flavor.Vanilla, false, 60, allMarkets) + UpdateRevenue(ShopType.ScoopShop, Flavor.Vanilla, true, 51, allMarkets);

            timePeriod = original;
            return chocoRetailRevenue + vanillaRetailRevenue + chocoScoopRevenue + vanillaScoopRevenue;
        }

        return totalRevenue;
    }

    public int UpdateRevenue(ShopType type, Flavor flavor, bool backorder, float price, List<Market> markets)
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);

        float revenue = 0;
        for (int i = 0; i < markets.Count; i++)
        {
            // Closed markets contribute nothing, even if they hold orders dated inside the window.
            if (markets[i].open)
            {
                List<StoreOrder> tmpOrders = markets[i].GetCorrectOrders(type, flavor);
                for (int j = days - 1; j >= 0; j--)
                {
                    DateTime dayToFind = startingDay.AddDays(j);
                    // An order counts only when its date equals a day in the window exactly and
                    // its backorder flag matches the requested one.
                    List<StoreOrder> tmp = tmpOrders.FindAll(x => x.date == dayToFind && x.backorder == backorder);
                    for (int k = 0; k < tmp.Count; k++)
                    {
                        revenue += tmp[k].amountToShip * price;
                    }
                }
            }
        }

        // Rounds down, so 3 units at 42.5 give 127 rather than 127.5.
        return Mathf.FloorToInt(revenue);
    }
}
