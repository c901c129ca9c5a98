using System;
using UnityEngine;
using BrabeMex.Misc;

/// <summary>
/// Analog clock driven by real time. It is not affected by Time.timeScale and it reads system time
/// only every few minutes.
/// </summary>
public class AlternativeClock : MonoBehaviour
{
    const double resyncSystemTimeEverySeconds = 300;

    DateTime _syncSystemNow;
    double _syncRealtimeSeconds;
    bool _hasLocalSync;

    [SerializeField] Transform hourHand, minuteHand, secondHand;

    void OnEnable() => _hasLocalSync = false;   // force fresh baseline
    void OnApplicationPause(bool paused)
    {
        // After the app resumes, the next frame reads system time again instead of extrapolating
        // across the pause.
        if (!paused) _hasLocalSync = false;     // refresh after resume if you want to nudge to system time just occassionally.
    }

    void Update()
    {
        // do time related things
        var timeOfDay = GetApproxNow().TimeOfDay;

        var hours = timeOfDay.Hours;
        var seconds = (float)timeOfDay.Seconds;
        var minutes = (float)timeOfDay.Minutes;
        // Values 13 to 23 are folded to 1 to 11, and 0 and 12 both map to the top. For example,
        // 15:30 gives 3.5.
        var hourFloat = (hours > 12 ? hours - 12 : hours) + (minutes / 60f);

        // Seconds and minutes are whole numbers, so these hands step once per second and once per
        // minute instead of sweeping.
        secondHand.localEulerAngles = new Vector3(0, 0, seconds.Remap(0, 60, 0, 360f));
        minuteHand.localEulerAngles = new Vector3(0, 0, minutes.Remap(0, 60, 0, 360f));
        hourHand.localEulerAngles = new Vector3(0, 0, hourFloat.Remap(0, 12, 0, 360f));
    }

    // approximate currentish time without time dilation.
    // basically, it periodically asks the system for the time while keeping track of the difference
    // between the system time and the unity monotonic runtime clock.
    DateTime GetApproxNow()
    {
        double rt = Time.realtimeSinceStartupAsDouble;
        double elapsed = rt - _syncRealtimeSeconds;

        // Resyncs on the first call, after a resume, every 300 s, or if the realtime clock goes
        // backwards.
        if (!_hasLocalSync || elapsed < 0 || elapsed >= resyncSystemTimeEverySeconds)
        {
            _syncSystemNow = System.DateTime.Now;
            _syncRealtimeSeconds = rt;
            _hasLocalSync = true;
            return _syncSystemNow;
        }

        // Between resyncs, time is the last system reading plus the monotonic realtime that has
        // passed since.
        return _syncSystemNow.AddTicks((long)(elapsed * TimeSpan.TicksPerSecond));
    }
}
