/*
 * Counts once per second from startValue toward endValue, up or down depending on which is larger.
 * Each tick raises the new value and the fraction completed, and the end of the count raises a
 * finish event. The started flag blocks another start until the count ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TimerCount : MonoBehaviour
{
    [Header("Values")]
    [Tooltip("The Timer will change based on if the start value is higher or lower than the end value. Start Value CANNOT EQUAL End Value.")]
    [SerializeField] [Range(0, 20)]
    private int startValue;
    [SerializeField] [Range(0, 20)]
    private int endValue = 20;

    public int CurrentValue 
    { 
        get { return currentValue; }
        private set
        {
            currentValue = value;
            OnValueChanged?.Invoke(value);
            Debug.Log($"Timer Count: {currentValue}");
        }
    }
    public UnityEvent<int> OnValueChanged;
    public UnityEvent<float> OnPercentCompleteChanged;

    public UnityEvent OnTimerStart;
    public UnityEvent OnTimerFinish;

    private WaitForSeconds waitTime = new WaitForSeconds(1f);
    private int currentValue;
    private bool started;

    public void StartTimer()
    {
        if(started)
        {
            Debug.Log("This Timer has already started.");
            return;
        }

        Debug.Log($"Starting Timer: {this}");
        // Raised before the equality check, so it fires even when no count follows.
        OnTimerStart?.Invoke();
        // Set through the field rather than the property, so the start value raises no
        // OnValueChanged; the first event comes with the first tick.
        currentValue = startValue;

        if (startValue < endValue)
        {
            StartCoroutine(CountUp());
        }
        else if (startValue > endValue)
        {
            StartCoroutine(CountDown());
        }
        else
        {
            Debug.Log("The StartValue and EndValue cannot be the same");

            started = false;
        }
    }

    /// <summary>
    /// Example: startValue 5 and endValue 0 tick 4, 3, 2, 1, 0 one second apart, reporting 0.2, 0.4
    /// and so on up to 1.0 before OnTimerFinish.
    /// </summary>
    IEnumerator CountDown()
    {
        // StartCoroutine runs the coroutine up to its first yield at once, so a second StartTimer
        // in the same frame is already rejected.
        started = true;

        while (currentValue > endValue)
        {
            yield return waitTime;
            CurrentValue--;

            // Fraction of the count completed, from 0 at startValue to 1 at endValue.
            float percentage = (float)(startValue - currentValue) / (startValue - endValue);
            OnPercentCompleteChanged?.Invoke(percentage);
            Debug.Log(percentage);
        }

        //Time has Completed
        OnTimerFinish?.Invoke();

        started = false;

        yield return null;
    }

    IEnumerator CountUp()
    {
        started = true;

        while (currentValue < endValue)
        {
            yield return waitTime;
            CurrentValue++;

            // Fraction of the count completed, from 0 at startValue to 1 at endValue.
            float percentage = (float)(currentValue - startValue) / (endValue - startValue);

            OnPercentCompleteChanged?.Invoke(percentage);

            Debug.Log(percentage);
        }

        //Time has Completed
        OnTimerFinish?.Invoke();

        started = false;

        yield return null;
    }
}
