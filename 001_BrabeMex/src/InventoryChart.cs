using System;
using System.Collections.Generic;

/// <summary>
/// What the inventory KPI sets share: the chart covers at most the last 365 days up to today, with
/// two points a day (the day before's value, then the day's) so that the lines step.
/// </summary>
public static class InventoryChart
{
    public static DateTime FirstDay(TimeControl time)
    {
        return time.GetDate().AddDays(-Math.Min(time.daysElapsed, 365));
    }

    public static void AddStep(List<int> points, int before, int value)
    {
        points.Add(before);
        points.Add(value);
    }

    /// <summary>
    /// Days in a period: a week 7, a month 30, a quarter 91, a year (or all time) 365.
    /// </summary>
    public static int PeriodDays(TimePeriod period)
    {
        switch (period)
        {
            case TimePeriod.Day: return 1;
            case TimePeriod.Week: return 7;
            case TimePeriod.Month: return 30;
            case TimePeriod.Quarter: return 91;
            default: return 365;
        }
    }
}
