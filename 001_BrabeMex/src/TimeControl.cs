/*
 * Runs the game clock. Each frame Update counts a timer down, and on expiry IncrementMinute
 * advances the minutes, which rolls over into IncrementHour and then IncrementDay. Hour and day
 * rollovers call into the controller for shift changes, end-of-day work and daily processing, and
 * fire UnityEvents at day, month, quarter and year boundaries. The calendar has a fixed 28-day
 * February and no leap years. Weekdays run from 1 for Sunday to 7 for Saturday. Helper methods
 * turn the current day into DateTime values and work out day counts and starting dates for
 * aggregating statistics over a period.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using System;
using System.Collections.Generic;

public class TimeControl : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it refers to the last TimeControl that woke.
    /// </summary>
    public static TimeControl Instance;
    [SerializeField] private TMP_Text dateDisplay;
    /// <summary>
    /// Fixed month lengths with February at 28, so the game calendar has no leap years; every day
    /// lookup and step-back uses this table.
    /// </summary>
    private  Dictionary<int, int> daysInMonth = new Dictionary<int, int>
    {
        {1, 31}, {2, 28}, {3, 31}, {4, 30}, {5, 31}, {6, 30},
        {7, 31}, {8, 31}, {9, 30}, {10, 31}, {11, 30}, {12, 31}
    };
    /// <summary>
    /// Index 1 is Sunday; wkday starts at 1, so the first game day is a Sunday.
    /// </summary>
    private Dictionary<int, string> wkdayStrings = new Dictionary<int, string>
    {
        {1, "Sunday"},{2, "Monday"}, {3, "Tuesday"}, {4, "Wednesday"}, {5, "Thursday"}, {6, "Friday"},
        {7, "Saturday"}
    };

    public SLGameController controller;

    //Variables
    public int hours;
    public int minutes;
    public int daysElapsed;
    /// <summary>
    /// Real seconds between clock ticks; SetIncrement sets it together with incrementAmount.
    /// </summary>
    public float secondsToIncrement; 
    /// <summary>
    /// Game minutes added per tick; Update caps it at 60.
    /// </summary>
    public int incrementAmount; 
    public bool paused;
    public bool fastForward;
    [HideInInspector] public bool loaded;
    /// <summary>
    /// Set while the controller does end-of-day and daily processing; while it is true Update does
    /// not tick.
    /// </summary>
    public bool processPaused;

    //Events
    public UnityEvent dayBeginEvent;    
    public UnityEvent incrementEvent; 
    public UnityEvent monthlyEvent; 
    public UnityEvent quarterlyEvent;
    public UnityEvent yearlyEvent;
    public UnityEvent endOfGameEvent;

    private DateTime startDate;
    public DateTime StartDate
    {
        get { return startDate; }
    }

    /// <summary>
    /// Starting calendar date; Awake copies it into day, month and year and into startDate.
    /// </summary>
    [HideInInspector] public int startDay = 1, startMonth = 1, startYear = 2023;
    [HideInInspector] public int day, month, year;
    [HideInInspector] public string timeString;
    [HideInInspector] public string wkdayString;

    public int wkday;
 
    private void Awake()
    {
        Instance = this;
        wkday = 1;

        increment = 1;

        incrementCounter = increment * secondsToIncrement; //Setting the counter to the starting value of the increment by multiplying the secondstoIncrement to the increment

        SetDate(startDay, startMonth, startYear);
        startDate = new DateTime(startYear, startMonth, startDay);
    }

    private float increment; 
    private float incrementCounter;

    private void Start()
    {
        UpdateTimeString();
        UpdateWeekdayString();
        // Fires once for the first day; later days fire it from IncrementDay.
        dayBeginEvent.Invoke();
    }

    private void Update()
    {
        // Time only advances after loading and while neither the player nor a process has paused
        // it.
        if (loaded && !paused && !processPaused)
        {
            //Ticks the increment counter down depending on speed
            incrementCounter -= Time.deltaTime * ((fastForward) ? secondsToIncrement : increment);

            //Prevents increments from going above the maximum of 60 minutes by locking the value in
            if (incrementAmount > 60) 
                incrementAmount = 60;

            //When the incrementer reaches 0, it runs the IncrementMinute function
            if (incrementCounter <= 0)
            {                               
                incrementCounter += (increment  * secondsToIncrement); //Adds the amount to renew the incrementer back to the standard count based on set speed
               IncrementMinute();
            }
        }
    }

    public void SetDate(int d, int m, int y)
    {
        day = d;
        month = m;
        year = y;
    }

    //Increments the time by the increment amount.
    public void IncrementMinute()
    {
        // A tick that reaches 23:59 or beyond ends the day. Minutes are held at 59 while
        // EndOfDayUpdate runs, then reset to 0, and IncrementHour rolls 23 to 0, which advances
        // the day. Example: 23:50 with incrementAmount 10 gives 60 >= 59.
        if (minutes + incrementAmount >= 59 && hours == 23)
        {
            minutes = 59;
            processPaused = true;
            controller.EndOfDayUpdate();
            processPaused = false;
            minutes = 0;
            IncrementHour();
        }
        else if ((minutes + incrementAmount) > 59)
        {
            // Carries the overflow into the next hour. Example: 10:50 plus 20 gives 20 - (60 - 50)
            // = 10, so 11:10.
            minutes = incrementAmount - (60 - minutes);
            IncrementHour();
        }
        else
            minutes += incrementAmount;

        UpdateTimeString();
        incrementEvent.Invoke();
    }

    //Increments the time by one hour.

    public void IncrementHour()
    {
        if (hours < 23)
            hours += 1;
        else
        {
            hours = 0;
            IncrementDay();
        }

        // These hour hooks run after the hour changes, so at midnight IncrementDay has already
        // finished before they are checked.
        if (hours == 4)
        {
            controller.FourHourCheck();        
        }
        if (hours == 6)
        {
            controller.PlantShift(1);
        }

        // The order matters: the first shift is closed before the second starts, and the same
        // happens at 18. Shift 1 starts at 6 and the third shift ends at 22.
        if (hours == 12)
        {
            controller.PlantEndOfShift();
            controller.PlantShift(2);
        }

        if (hours == 18)
        {
            controller.PlantEndOfShift();
            controller.PlantShift(3);
        }

        if (hours == 22)
        {
            controller.PlantEndOfShift();
        }
    }

    // Increments the day time
    public void IncrementDay()
    {
        // daysPassed marks a new month and monthlyPassed a new quarter (months 1, 4, 7, 10);
        // monthlyEvent and quarterlyEvent fire from them respectively.
        bool daysPassed = false, monthlyPassed = false, yearlyPassed = false;

        //Incrementing Days
        if (day < daysInMonth[month])
            day += 1;
        else //Day is greater than the day limit
        {
            day = 1; //Reset back to day 1
            daysPassed = true; //A new month has arrived
            //Incrementing Months
            if (month < 12)
                month += 1;
            else //Month is greater than month limit
            {
                year += 1; //Add a year
                yearlyPassed = true; //A new year has arrived
                month = 1; //Reset back to month 1
            }
            if (month % 3 == 1) //mod 3 gets the remainders counts from 0 -> 3, then applies 1 so it counts 1 -> 4, when 4 then is 1
            {
                monthlyPassed = true; //This effectilvely tells the updates to occur once every new quarter of the year
            }
        }

        daysElapsed += 1;

        wkday = NextWkday();

        UpdateWeekdayString();

        // Pauses the clock while the controller processes the new day.
        processPaused = true;

        controller.ProcessDCChanges();

        controller.plant.ProcessChanges();

        // On the day a year rolls over, the regular beginning-of-day process is skipped.
        if (!yearlyPassed)
        {
            controller.BeginningOfDayProcess();
        }
        if (monthlyPassed)
        {
            controller.QuarterlyUpdate();
        }

        dayBeginEvent.Invoke();

        if (daysPassed)
            monthlyEvent.Invoke();

        if (monthlyPassed)
            quarterlyEvent.Invoke();

        if (yearlyPassed)
        {
            // Only two year rollovers act: reaching 2024 runs the yearly setup, and reaching 2025
            // shows the end screen and fires the end-of-game event.
            if (year == 2024)
            {
                controller.setupMaster.YearlySetup(); //Updating the global items
                yearlyEvent.Invoke();
            }else if (year == 2025)
            {
                controller.gameEnd.SetActive(true);
                yearlyEvent.Invoke();
                endOfGameEvent.Invoke();
            }

        }
    }

    //Returns what the next weekday is. If this day is saturday, it returns 1 (sunday).
    public int NextWkday()
    {
        if (wkday < 7)
            return wkday + 1;
        else
            return 1;
    }

    //Returns the previous weekday from this day.
    public int PrevWkday()
    {
        if (wkday > 1)
            return wkday - 1;
        else
            return 7;
    }

    public DateTime GetDate()
    {
        // Valid because the game calendar never produces February 29.
        return new DateTime(year, month, day);
    }
    public DateTime GetStartDate()
    {
        return new DateTime(startYear, startMonth, startDay);
        
    }

    public DateTime GetTomorrow()
    {
       return GetDate().AddDays(1);
    }

    public DateTime GetYesterday()
    {
        return GameDaysBefore(1);
    }

    // Steps back the given number of days on the game calendar, which has no leap years.
    private DateTime GameDaysBefore(int n)
    {
        // Example: from 1 March one step goes to 28 February; from 1 January it goes to 31
        // December of the previous year.
        int d = day, m = month, y = year;
        for (int i = 0; i < n; i++)
        {
            if (d > 1) d--;
            else
            {
                m = m > 1 ? m - 1 : 12;
                if (m == 12) y--;
                d = daysInMonth[m];
            }
        }
        return new DateTime(y, m, d);
    }

    private void FormatDate()
    {
        // Zero-pads a single-digit month and day, e.g. month 3, day 7 of 2023 gives " Date : 03 /
        // 07 / 2023".
        if (day.ToString().Length == 1 && month.ToString().Length == 1)
            dateDisplay.text = " Date : 0" + month + " / 0" + day + " / " + year;
        else if (day.ToString().Length == 1)
            dateDisplay.text = " Date : " + month + " / 0" + day + " / " + year;
        else if (month.ToString().Length == 1)
            dateDisplay.text = " Date : 0" + month + " / " + day + " / " + year;
        else
            dateDisplay.text = " Date : " + month + " / " + day + " / " + year;
    }

    public void UpdateTimeString()
    {
        int displayHours;
        // Converts 24-hour time to 12-hour: 0 becomes 12 AM, 12 stays 12 PM and 13 becomes 1 PM;
        // minutes always have two digits.
        if (hours < 12)
        {
            displayHours = hours;
            if (hours == 0)
                displayHours = 12;

            timeString = displayHours.ToString() + ":" + minutes.ToString("D2") + " AM";
        }
        else
        {
            displayHours = hours - 12;
            if (hours == 12)
                displayHours = hours;
            timeString = displayHours.ToString() + ":" + minutes.ToString("D2") + " PM";
        }
    }

    /// <summary>
    /// Returns how many days a report for the period covers and writes its first day to
    /// startingDay. Day gives 1 day starting yesterday, which is also the result for any period not
    /// listed.
    /// </summary>
    public int GetDaysForAggregation(TimePeriod period, ref DateTime startingDay)
    {
        int numDays = 1;
         startingDay = GetYesterday();
        if (period == TimePeriod.Week)
        {
            numDays = 7;
            // Goes back to the Sunday before last. Example: on a Tuesday, wkday 3, stepping back 9
            // days reaches the Sunday that starts the previous full week, which ends yesterday.
            startingDay = GameDaysBefore(wkday + 6);
        }
        else if (period == TimePeriod.Month)
        {

            numDays = GetDaysInLastMonth();
            // Steps back to the first of the previous month. Example: on 1 March numDays is 28,
            // and stepping back 28 days reaches 1 February.
            startingDay = GameDaysBefore(day + numDays - 1);

        }else if (period == TimePeriod.Quarter)
        {
            numDays = GetDaysInLastQuarter();
            // Same idea per quarter. Example: on 10 May the day-in-quarter is 40 and the last
            // quarter has 90 days, so stepping back 129 days reaches 1 January.
            startingDay = GameDaysBefore(GetCurrentDaysInQuarter() + numDays - 1);
        }else if (period == TimePeriod.Year)
        {
            numDays = 365;
            // Previous calendar year, counted as 365 days.
            startingDay = new DateTime(year - 1,1,1);
            
        }
        else if(period == TimePeriod.AllTime)
        {
            // All days since the start date.
            numDays = daysElapsed;
            startingDay = GetStartDate();
        }


        return numDays;

    }
    public void UpdateWeekdayString()
    {
        wkdayString = wkdayStrings[wkday];
    }
    public int GetDaysInLastMonth()
    {
        // January wraps to December.
        if(month > 1) return daysInMonth[month - 1];
        
         return daysInMonth[12];
    }
    public int GetCurrentDaysInQuarter()
    {
        // Gives the day's 1-based position in its quarter by adding the lengths of earlier months
        // in the same quarter. Example: for 10 May quarterWorked is 4, the loop adds April's 30
        // and returns 40; for 1 April the loop does not run and it returns 1.
        int finalWorked = day;
        int quarterWorked = month - 1;
        for(int i = quarterWorked; i > (quarterWorked / 3) * 3; i--)
        {
            finalWorked += daysInMonth[i];
        }

        return finalWorked;
    }
    public int GetDaysInLastQuarter()
    {
       // Returns the length of the quarter before the current one, e.g. 92 for October to December
       // when the month is January to March.
       if(month < 4)
        {
            return daysInMonth[10] + daysInMonth[11] + daysInMonth[12];
        }else if(month > 3 && month < 7)
        {
            return daysInMonth[1] + daysInMonth[2] + daysInMonth[3];
        }else if(month > 6 && month < 10)
        {
            return daysInMonth[4] + daysInMonth[5] + daysInMonth[6];
        }
        else
        {
            return daysInMonth[7] + daysInMonth[8] + daysInMonth[9];
        }
    }

    public bool ShouldUpdate(DateTime date, TimePeriod period)
    {
        // Day always updates; the others update only on their first day: Sunday for a week, day 1
        // for a month, day 1 of months 1, 4, 7 or 10 for a quarter, and 1 January for a year.
        if (period == TimePeriod.Day || (period == TimePeriod.Week && date.DayOfWeek == DayOfWeek.Sunday) || (period == TimePeriod.Month && date.Day == 1) || (period == TimePeriod.Quarter && date.Day == 1 && date.Month % 3 == 1) || (period == TimePeriod.Year && date.Day == 1 && date.Month == 1))
            return true;
        else
            return false;
    }

    /// <summary>
    /// Speeds other than 1, 10, 60 and 360 leave the previous values in place, but the path
    /// followers below are still rescaled.
    /// </summary>
    public void SetIncrement(int speed)
    {
        if (speed == 1) //sets speed to normal
        {
            secondsToIncrement = 1; 
            incrementAmount = 10; 
        }
        if (speed == 10) //sets speed to x10
        {
            secondsToIncrement = 0.1f; 
            incrementAmount = 10; 
        }
        if (speed == 60) //sets speed to x60
        {
            secondsToIncrement = 0.1f; 
            incrementAmount = 60; 
        }
        if (speed == 360) //sets speed to x360
        {
            secondsToIncrement = 0.016f;
            incrementAmount = 60;
        }

        SimpleAiPathFollow[] objs = FindObjectsByType<SimpleAiPathFollow>(FindObjectsSortMode.None);
        foreach (SimpleAiPathFollow obj in objs)
        {

            // Real seconds per game day: ticks per day (1440 / incrementAmount) times seconds per
            // tick. Example: speed 1 gives 1 * 1440 / 10 = 144; speed 360 gives 0.016 * 1440 / 60
            // = 0.384.
            float step = secondsToIncrement * 24 * 60 / incrementAmount;

            obj.MovementTime = obj.leadTime * step;
            // The result is kept between 1 and 100.
            obj.MovementTime = Mathf.Clamp(obj.MovementTime, 1, 100);
        }
    }
    public int GetMonthsElapsed()
    {
        // Months counted from January of the start year, with the month read through
        // controller.time. Example: March 2024 with start year 2023 gives 12 + 2 = 14.
        return ((year - startYear) * 12) + controller.time.month - 1;
    }
}
