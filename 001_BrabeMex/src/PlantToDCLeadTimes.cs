/*
 * Runs the same window calculation for five distribution centres. UpdateStats takes the window
 * from TimeControl, averages each centre's inbound shipment lead times through GetLeadTime, and
 * raises leadTimesUpdate. Initialize must set the TimeControl first.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Average lead time in days of the plant's shipments to each distribution centre ordered in the
/// time period; 0 when there were none.
/// </summary>
[Serializable]
public class PlantToDCLeadTimes
{
    private TimeControl time;
    public TimePeriod timePeriod;
    public DistributionCenter mingoDC;
    public DistributionCenter masonDC;
    public DistributionCenter marionDC;
    public DistributionCenter marshallDC;
    public DistributionCenter morganDC;
    public float mingoLeadTime;
    public float masonLeadTime;
    public float marionLeadTime;
    public float marshallLeadTime;
    public float morganLeadTime;
    public UnityEvent leadTimesUpdate;

    public void Initialize(TimeControl time_)
    {
        time = time_;
    }

    public void UpdateStats()
    {
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);
        // endingDay is exclusive, so the window covers startingDay and the days - 1 days after it.
        DateTime endingDay = startingDay.AddDays(days);
        mingoLeadTime = GetLeadTime(mingoDC, startingDay, endingDay);
        masonLeadTime = GetLeadTime(masonDC, startingDay, endingDay);
        marionLeadTime = GetLeadTime(marionDC, startingDay, endingDay);
        marshallLeadTime = GetLeadTime(marshallDC, startingDay, endingDay);
        morganLeadTime = GetLeadTime(morganDC, startingDay, endingDay);
        leadTimesUpdate.Invoke();
    }

    private static float GetLeadTime(DistributionCenter dc, DateTime startingDay, DateTime endingDay)
    {
        // An unassigned centre reports 0, the same as a centre with no shipments.
        if (dc == null)
            return 0;
        // Shipments are kept by order date, so one ordered in the window counts even if it arrived
        // after the window.
        List<InboundShipmentRecord> shipments = dc.inboundShipments.FindAll(x => x.orderDate.dateTime >= startingDay && x.orderDate.dateTime < endingDay);
        if (shipments.Count == 0)
            return 0;
        float sum = 0;
        foreach (InboundShipmentRecord s in shipments)
            sum += s.orderLeadTime;
        // For example, lead times 2, 3 and 7 give 12 / 3 = 4.
        return sum / shipments.Count;
    }
}
