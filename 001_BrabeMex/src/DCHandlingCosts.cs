/*
 * Estimates pallet handling costs at five distribution centers from their outbound scoop and
 * retail shipments. It keeps each center's cost, the total and each center's share of that total.
 * Initialize must supply the TimeControl first. UpdateStats recomputes these fields for the
 * configured timePeriod and raises dcHandlingCostsUpdate. GetTotalCost returns that stored total,
 * or for another period recomputes one without changing the fields. GetHandlingCosts turns a
 * center's shipped pallets into a cost, using a quadratic factor of its average daily utilization.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class DCHandlingCosts
{
    public bool testMode;
    private TimeControl time;
    public DistributionCenter mingoDC;
    public DistributionCenter masonDC;
    public DistributionCenter marionDC;
    public DistributionCenter marshallDC;
    public DistributionCenter morganDC;
    public TimePeriod timePeriod;
    public int totalCost;

    public int mingoCost;
    public int masonCost;
    public int marionCost;
    public int marshallCost;
    public int morganCost;
    public float mingoProportion;
    public float masonProportion;
    public float marionProportion;
    public float marshallProportion;
    public float morganProportion;
    public UnityEvent dcHandlingCostsUpdate;
    public void Initialize(TimeControl time_) {
        time = time_;
    }
    public void UpdateStats() {
        System.DateTime yesterday = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref yesterday);

        // In test mode all five slots are filled from mingoDC.
        if (testMode) {
            mingoCost = GetHandlingCosts(yesterday, days, mingoDC);
            masonCost = GetHandlingCosts(yesterday, days, mingoDC);
            marionCost = GetHandlingCosts(yesterday, days, mingoDC);
            marshallCost = GetHandlingCosts(yesterday, days, mingoDC);
            morganCost = GetHandlingCosts(yesterday, days, mingoDC);
        }
        else {
            mingoCost = GetHandlingCosts(yesterday, days, mingoDC);
            masonCost = GetHandlingCosts(yesterday, days, masonDC);
            marionCost = GetHandlingCosts(yesterday, days, marionDC);
            marshallCost = GetHandlingCosts(yesterday, days, marshallDC);
            morganCost = GetHandlingCosts(yesterday, days, morganDC);
        }
        totalCost = mingoCost + masonCost + marionCost + marshallCost + morganCost;
        if (totalCost > 0) {
            // The casts keep the division fractional, so 30 of 120 gives 0.25 rather than 0.
            mingoProportion = (float) mingoCost / (float) totalCost;
            masonProportion = (float) masonCost / (float) totalCost;
            marionProportion = (float) marionCost / (float) totalCost;
            marshallProportion = (float) marshallCost / (float) totalCost;
            morganProportion = (float) morganCost / (float) totalCost;
        }
        dcHandlingCostsUpdate.Invoke();
    }

    public int GetTotalCost(TimePeriod newPeriod) {
        if (newPeriod != timePeriod) {
            System.DateTime yesterday = time.GetYesterday();
            int days = time.GetDaysForAggregation(newPeriod, ref yesterday);
            int mingoCost = GetHandlingCosts(yesterday, days, mingoDC);
            int marionCost = GetHandlingCosts(yesterday, days, marionDC);
            int masonCost = GetHandlingCosts(yesterday, days, masonDC);
            int marshallCost = GetHandlingCosts(yesterday, days, marshallDC);
            int morganCost = GetHandlingCosts(yesterday, days, morganDC);
            return (mingoCost + marionCost + masonCost + marshallCost + morganCost);
        }
        return totalCost;
    }

    public int GetHandlingCosts(System.DateTime startingDay, int days, DistributionCenter dc)
    {   
        int units = 0;
        int totalDaysWithData = 0;
        // Visits the start day and the following days-1 days, and matches shipments by their order
        // date.
        for (int j = days - 1; j >= 0; j--)
        {
            System.DateTime dayToFind = startingDay.AddDays(j);
            List<OutboundShipmentRecord> temp = dc.outboundScoopShipments.FindAll(x => x.orderDate.dateTime.CompareTo(dayToFind) == 0);
            List<OutboundShipmentRecord> temp2 = dc.outboundRetailShipments.FindAll(x => x.orderDate.dateTime.CompareTo(dayToFind) == 0);
            int pallets = 0;
            for (int i = 0; i < temp.Count; i++)
            {
                pallets += temp[i].pallets;
            }   
            for (int i = 0; i < temp2.Count; i++)
            {
                pallets += temp2[i].pallets;
            }    
            units += pallets;    
            // Incremented on every visited day, with or without shipments, so it ends equal to
            // days whenever days is positive.
            totalDaysWithData++;
        }   

        if (totalDaysWithData > 0) {
            // units / totalDaysWithData is integer division done before the float cast, so 301
            // pallets over 3 days averages 100. Dividing that by the center's pallet capacity
            // gives the utilization.
            float utilization = (float) (units / totalDaysWithData) / dc.totalPallets;
            // The factor is 1.1u² - u + 0.5, multiplied by the pallets and rounded up. With 300
            // pallets over 3 days and a capacity of 200, u is 0.5, the factor is 0.275 and the
            // cost is ceil(82.5) = 83.
            return Mathf.CeilToInt((1.1f * Mathf.Pow(utilization, 2)- utilization + 0.5f) * units);
        }
        // An empty window costs 0.
        return 0;
    }
}
