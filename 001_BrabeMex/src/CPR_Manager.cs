/*
 * Runs a CPR compression drill display. After StartCPR, one timer ticks an mm:ss clock every
 * second, and another turns the change in the button's compression total every two seconds into a
 * per-minute rate. The rate shows green between 95 and 125 and red otherwise. Update shows the
 * separate count fed by AddToPressCount, and at 30 it fills the end-result texts and fires
 * EndEvents once.
 */
using SolreTix;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CPR_Manager : MonoBehaviour
{
    [Header("UI Elements")]
    public TextMeshProUGUI Rate_Number;
    public TextMeshProUGUI Count_Number;
    public TextMeshProUGUI Time_Number;
    public TextMeshProUGUI Debug_Display;
    [Header("End Results")]
    public TextMeshProUGUI AVG_Rate;
    public TextMeshProUGUI Total_Count;
    public TextMeshProUGUI Total_Time;
    [Header("Other References")]
    public Button_3d ButtonRef;

    public UnityEvent EndEvents;

    private int secondsPassed = 0;
    private float totalPresses = 0;
    private int DisplayTime_Seconds;
    private int DisplayTime_Minutes;

    private int currentPressCount = 0;
    private bool isDone = false;

    public void StartCPR()
    {
        // The methods are named by string, so renaming UpdateDisplayTime or MeasureRate stops
        // these timers without a compile error. Both first run at time zero.
        InvokeRepeating("UpdateDisplayTime", 0f, 1f);
        InvokeRepeating("MeasureRate", 0f, 2f);
    }

    void MeasureRate()
    {
        if (!isDone)
        {
            // Presses since the previous two-second sample, scaled by 30 to a per-minute figure.
            // For example, 4 new compressions give 120, which shows green.
            float rate = (ButtonRef.totalCompressions - totalPresses) * 30;

            if (rate > 95 && rate < 125)
            {
                Rate_Number.color = new Color(0, 1, 0, 1);
            }
            else
            {
                Rate_Number.color = new Color(1, 0, 0, 1);
            }
            Rate_Number.text = rate.ToString("f0");
            // Keeping the latest total makes the next sample count only the next window. Update
            // also averages this sampled total at the end.
            totalPresses = ButtonRef.totalCompressions;
        }
    }

    private void Update()
    {
        Count_Number.text = currentPressCount.ToString();

        // isDone makes the results and EndEvents happen once, even though Update keeps seeing a
        // count of 30 every frame.
        if (currentPressCount == 30 && !isDone)
        {
            // Average per minute is the last sampled total over elapsed seconds. For example, 40
            // compressions over 20 seconds gives 120.
            AVG_Rate.text = (totalPresses / secondsPassed * 60).ToString("f0");
            Total_Count.text = currentPressCount.ToString();
            Total_Time.text = Time_Number.text;

            EndEvents?.Invoke();
            isDone = true;
        }
    }

    void UpdateDisplayTime()
    {
        secondsPassed++;
        // secondsPassed / 60 is already integer division, so 75 seconds gives 1 minute and 15
        // seconds, shown as 01:15. The branches add a leading zero only to parts below 10, so 605
        // seconds shows 10:05.
        DisplayTime_Minutes = Mathf.FloorToInt(secondsPassed / 60);
        DisplayTime_Seconds = secondsPassed % 60;
        if (DisplayTime_Minutes < 10)
        {
            if (DisplayTime_Seconds < 10)
            {
                Time_Number.text = string.Format("0{0}:0{1}", DisplayTime_Minutes, DisplayTime_Seconds);
            }
            else
            {
                Time_Number.text = string.Format("0{0}:{1}", DisplayTime_Minutes, DisplayTime_Seconds);
            }
        }
        else
        {
            if (DisplayTime_Seconds < 10)
            {
                Time_Number.text = string.Format("{0}:0{1}", DisplayTime_Minutes, DisplayTime_Seconds);
            }
            else
            {
                Time_Number.text = string.Format("{0}:{1}", DisplayTime_Minutes, DisplayTime_Seconds);
            }
        }
    }

    public void AddToPressCount()
    {
        currentPressCount += 1;
    }
}
