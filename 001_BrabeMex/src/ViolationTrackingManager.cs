/*
 * Counts found violations and shows a running mm:ss timer that advances only between StartTimer
 * and StopTimer.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ViolationTrackingManager : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI currentFoundTxt;
    [SerializeField] private TextMeshProUGUI timerTxt;

    private float timer;
    private bool shouldCount;
    private int currentFound;

    // Update is called once per frame
    void Update()
    {
        if(shouldCount)
            timer += Time.deltaTime;

        // Calculate the minutes and seconds
        int minutes = Mathf.FloorToInt(timer / 60F);
        // E.g. 125.7 s gives 2 minutes and 5 seconds, shown as 02:05; at 100 minutes or more the
        // minutes field just grows wider.
        int seconds = Mathf.FloorToInt(timer % 60F);

        // Format the time as a string
        timerTxt.text = string.Format("{0:00}:{1:00}", minutes, seconds);
    }

    public void FoundViolation()
    {
        currentFound++;
        currentFoundTxt.text = currentFound.ToString();
    }

    public void StartTimer()
    {
        shouldCount = true;
    }

    public void StopTimer()
    {
        shouldCount = false;
    }
}
