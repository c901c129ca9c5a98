using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Exposes a Timer's C# events as UnityEvents for setup in the Inspector.
/// </summary>
[RequireComponent(typeof(Timer))]
public class TimerUnityEvents : MonoBehaviour
{
    Timer timer;

    public UnityEvent OnTimerStarted;
    public UnityEvent OnTimerFinished;
    /// <summary>
    /// Invoked when the remaining time reaches a whole-second boundary.
    /// </summary>
    public UnityEvent OnSecondPass;    // Every time this is invoked, TimerManager checks if the timer is at an X second mark

    float lastSecond;
    bool wasRunning;
    float _timeRemainingCeil;

    void Awake()
    {
        timer = GetComponent<Timer>();
    }

    void OnEnable()
    {
        timer.OnTimerStarted += InvokeTimerStarted;
        timer.OnTimerFinished += InvokeTimerFinished;
    }

    void OnDisable()
    {
        timer.OnTimerStarted -= InvokeTimerStarted;
        timer.OnTimerFinished -= InvokeTimerFinished;
    }

    void InvokeTimerStarted() => OnTimerStarted?.Invoke();

    void InvokeTimerFinished() => OnTimerFinished?.Invoke();

    /// <summary>
    /// While the timer runs, lastSecond holds the whole second the previous frame was counting down
    /// toward.
    /// </summary>
    void Update()
    {
        // Don't invoke OnSecondPass if timer was not started or has finished
        if (!timer.TimerIsRunning)
        {
            wasRunning = false;
            return;
        }

        _timeRemainingCeil = Mathf.Ceil(timer.TimeRemaining);

        // Set initial value
        if (!wasRunning)
        {
            // Seeded on the first running frame so no tick fires immediately.
            lastSecond = _timeRemainingCeil;
            wasRunning = true;
        }

        // Deal with changes in timer period
        if (_timeRemainingCeil < lastSecond) OnSecondPass?.Invoke();
        lastSecond = _timeRemainingCeil;
    }
}
