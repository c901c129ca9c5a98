/*
 * Computes the mean orderLeadTime for five markets over a window of days taken from TimeControl,
 * then raises leadTimesUpdate so listeners can read the five fields. Initialize must supply the
 * TimeControl before UpdateStats runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Average lead time in days of the shipments each market received (scoop shop and retailer)
/// ordered in the time period; 0 when there were none.
/// </summary>
[Serializable]
public class DCToMarketLeadTimes
{
    private TimeControl time;
    public TimePeriod timePeriod;
    public Market mingo;
    public Market mason;
    public Market marion;
    public Market marshall;
    public Market morgan;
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
        // The window starts from yesterday. GetDaysForAggregation takes the start by ref, may move
        // it, and returns how many days the window spans.
        DateTime startingDay = time.GetYesterday();
        int days = time.GetDaysForAggregation(timePeriod, ref startingDay);
        DateTime endingDay = startingDay.AddDays(days);
        mingoLeadTime = GetLeadTime(mingo, startingDay, endingDay);
        masonLeadTime = GetLeadTime(mason, startingDay, endingDay);
        marionLeadTime = GetLeadTime(marion, startingDay, endingDay);
        marshallLeadTime = GetLeadTime(marshall, startingDay, endingDay);
        morganLeadTime = GetLeadTime(morgan, startingDay, endingDay);
        leadTimesUpdate.Invoke();
    }

    private static float GetLeadTime(Market market, DateTime startingDay, DateTime endingDay)
    {
        if (market == null)
            return 0;
        // A market with only one of the two outlets still counts the shipments of the one it has.
        List<OutboundShipmentRecord> shipments = new List<OutboundShipmentRecord>();
        if (market.scoopShop != null)
            shipments.AddRange(market.scoopShop.inboundShipments);
        if (market.retailer != null)
            shipments.AddRange(market.retailer.inboundShipments);
        // The window is half-open: with start day S and 7 days, orders from S to S+6 count and one
        // dated S+7 does not.
        shipments = shipments.FindAll(x => x.orderDate.dateTime >= startingDay && x.orderDate.dateTime < endingDay);
        if (shipments.Count == 0)
            return 0;
        float sum = 0;
        foreach (OutboundShipmentRecord s in shipments)
            sum += s.orderLeadTime;
        return sum / shipments.Count;
    }
}
