/*
 * Countdown component driven by Update. It reports progress from 0 to 1 through onTimerUpdate, can
 * also write the remaining time to a text field, and stops by itself once the remaining time
 * reaches zero.
 */
using NaughtyAttributes;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class Timer : MonoBehaviour
{
    public float TimeRemaining { get; private set; } = 5;
    public bool TimerIsRunning { get; private set; } = false;

    public Action OnTimerStarted;
    public Action OnTimerFinished;

    public UnityEvent<float> onTimerUpdate;

    [SerializeField] bool updateText = false;
    [SerializeField, ShowIf("updateText")] TextMeshProUGUI timerText;

    /// <summary>
    /// Length of the current run, used as the denominator of the progress value.
    /// </summary>
    private float _duration;

    private void OnDisable()
    {
        OnTimerStarted.Scrub();
        OnTimerFinished.Scrub();
    }

    /// <summary>
    /// Also updates _duration, so progress is measured against this new length.
    /// </summary>
    public void SetTimerDurationInSeconds(float duration)
    {
        TimeRemaining = duration;
        _duration = duration;
    }

    void Update()
    {
        if (TimerIsRunning)
        {
            if (TimeRemaining > 0)
            {
                TimeRemaining -= Time.deltaTime;
                // Progress is the elapsed share: with a duration of 10 and 7.5 left, 1 - 0.75
                // gives 0.25.
                onTimerUpdate?.Invoke(1f - TimeRemaining / _duration);

                if (updateText)
                {
                    // Two decimals with the dot swapped, so 3.456 shows as 3:46.
                    timerText.text = TimeRemaining.ToString("F2").Replace(".", ":");
                }
            }
            else
            {
                // Runs on the first frame after the time reaches zero or below, so the final
                // partial frame is still reported above.
                StopTimer();
            }
        }
    }

    public void StartTimer()
    {
        OnTimerStarted?.Invoke();

        // Uses whatever time is left as the new duration: 5 on first use, or the value from
        // SetTimerDurationInSeconds.
        SetTimerDurationInSeconds(TimeRemaining);
        TimerIsRunning = true;
    }

    public void StartTimer(float duration)
    {
        SetTimerDurationInSeconds(duration);
        StartTimer();
    }

    public void StopTimer()
    {
        OnTimerFinished?.Invoke();
        Debug.LogError("Stop timer");
        TimeRemaining = 0;
        TimerIsRunning = false;

        // Progress drops to 0 here, not 1.
        onTimerUpdate?.Invoke(0);
    }
}
