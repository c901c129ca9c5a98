/*
 * Sums detention cost records for five distribution centers over a reporting window. It keeps each
 * center's cost, their total and each center's share of that total. Initialize must supply the
 * TimeControl before any other call, because every method asks it for yesterday's date and the
 * window length. UpdateStats recomputes the stored figures for the configured timePeriod and then
 * raises DetentionCostsUpdate. GetTotalCosts returns the stored total for that same period, or for
 * another period computes a fresh total without changing the stored fields.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class DCDetentionCosts
{   
    /// <summary>
    /// When set, UpdateStats fills all five cost slots from mingoDC alone; GetTotalCosts does not
    /// read this flag.
    /// </summary>
    public bool testMode;
    private TimeControl time;
    public DistributionCenter mingoDC;
    public DistributionCenter masonDC;
    public DistributionCenter marionDC;
    public DistributionCenter marshallDC;
    public DistributionCenter morganDC;
    public TimePeriod timePeriod;
    /// <summary>
    /// Makes GetDetentionCost divide the summed cost by the summed units instead of returning the
    /// plain sum.
    /// </summary>
    public bool perUnit;
    public float totalCost;

    public float mingoCost;
    public float masonCost;
    public float marionCost;
    public float marshallCost;
    public float morganCost;
    public float mingoProportion;
    public float masonProportion;
    public float marionProportion;
    public float marshallProportion;
    public float morganProportion;
    public UnityEvent DetentionCostsUpdate;

    public void Initialize(TimeControl time_) {
        time = time_;
    }

    public void UpdateStats() {
        System.DateTime yesterday = time.GetYesterday();
        // yesterday is passed by ref so GetDaysForAggregation can set the date that
        // GetDetentionCost counts forward from.
        int days = time.GetDaysForAggregation(timePeriod, ref yesterday);
        if (testMode) {
            mingoCost = GetDetentionCost(yesterday, days, mingoDC);
            marionCost = GetDetentionCost(yesterday, days, mingoDC);
            masonCost = GetDetentionCost(yesterday, days, mingoDC);
            marshallCost = GetDetentionCost(yesterday, days, mingoDC);
            morganCost = GetDetentionCost(yesterday, days, mingoDC);
        }
        else {
            mingoCost = GetDetentionCost(yesterday, days, mingoDC);
            marionCost = GetDetentionCost(yesterday, days, marionDC);
            masonCost = GetDetentionCost(yesterday, days, masonDC);
            marshallCost = GetDetentionCost(yesterday, days, marshallDC);
            morganCost = GetDetentionCost(yesterday, days, morganDC);

        }
        totalCost = mingoCost + marionCost + masonCost + marshallCost + morganCost;
        // Shares are recomputed only when the total is positive; at zero they keep the previous
        // update's values and no division by zero happens.
        if (totalCost > 0) {
            mingoProportion = mingoCost / totalCost;
            masonProportion = masonCost / totalCost;
            marionProportion = marionCost / totalCost;
            marshallProportion = marshallCost / totalCost;
            morganProportion = morganCost / totalCost;
        }
        DetentionCostsUpdate.Invoke();
    }

    public int GetTotalCosts(TimePeriod newPeriod) {
        if (newPeriod != timePeriod) {
            System.DateTime yesterday = time.GetYesterday();
            int days = time.GetDaysForAggregation(newPeriod, ref yesterday);
            float mingoCost = GetDetentionCost(yesterday, days, mingoDC);
            float marionCost = GetDetentionCost(yesterday, days, marionDC);
            float masonCost = GetDetentionCost(yesterday, days, masonDC);
            float marshallCost = GetDetentionCost(yesterday, days, marshallDC);
            float morganCost = GetDetentionCost(yesterday, days, morganDC);
            // Rounded up, so a summed 10.2 returns 11.
            return Mathf.CeilToInt(mingoCost + marionCost + masonCost + marshallCost + morganCost);
        }
        return Mathf.CeilToInt(totalCost);
    }

    public float GetDetentionCost(System.DateTime startingDay, int days, DistributionCenter dc)
    {   
        if (dc.open) {
            int totalCost = 0;
            int totalUnits = 0;
            // Offsets run from days-1 down to 0, so with days 7 it visits the start day and the
            // six days after it; a days value of 0 or less adds nothing.
            for (int j = days - 1; j >= 0; j--)
            {
                System.DateTime dayToFind = startingDay.AddDays(j);
                // Only records whose date equals dayToFind exactly, time of day included, are
                // counted.
                List<DetentionCost> temp = dc.detentionCosts.FindAll(x => x.date.dateTime.CompareTo(dayToFind) == 0);
                for (int i = 0; i < temp.Count; i++)
                {
                    totalCost += temp[i].cost;
                    if (perUnit) {
                        totalUnits += temp[i].units;
                    }
                }
            }
            if (perUnit) {
                if (totalUnits > 0) {
                    // Both operands are int, so the per-unit value is truncated: a cost of 9 over
                    // 4 units gives 2.
                    return totalCost / totalUnits;
                }
                else {
                    return 0;
                }
            }
            else {
                return totalCost;
            }
        }
        else {
            // A closed center adds 0 to every total and share.
            return 0;
        }
    }
}
