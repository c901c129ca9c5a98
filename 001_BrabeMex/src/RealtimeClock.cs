/*
 * Sets clock hands or a TMP text from the local time every frame. GetApproxNow reads DateTime.Now
 * only at a sync point. Between syncs it adds the time elapsed on
 * Time.realtimeSinceStartupAsDouble. Update passes the result to either the analog or the digital
 * renderer. In analog mode, Start looks up any hands not assigned in the inspector by name under a
 * HandsGO child.
 */
using UnityEngine;
using TMPro;
using Vector3 = UnityEngine.Vector3;
using System;
using BrabeMex.Misc;

/// <summary>
/// Shows the local system time on an analog (hands) or digital (text) clock,
/// resyncing with the system clock periodically and after the app resumes.
/// </summary>
public class RealtimeClock : MonoBehaviour
{
    [SerializeField]
    Transform hourHand;
    [SerializeField]
    Transform minuteHand;
    [SerializeField]
    Transform secondHand;
    [SerializeField]
    ClockMode clockMode = ClockMode.Analog;
    [SerializeField]
    TMP_Text digitalText;
    [SerializeField]
    bool use24HourTime;

    /// <summary>
    /// This is the longest the extrapolated time may run before DateTime.Now is read again.
    /// </summary>
    const double resyncSystemTimeEverySeconds = 300;

    /// <summary>
    /// These fields form the sync point: the system time and the realtime counter, both read in the
    /// same call. Setting _hasLocalSync to false forces a fresh read on the next call.
    /// </summary>
    DateTime _syncSystemNow;
    double _syncRealtimeSeconds;
    bool _hasLocalSync;

    public enum ClockMode
    {
        Analog, Digital
    }

    /// <summary>
    /// Lets code configure the clock instead of the inspector. If the hour and minute hands are set
    /// before Start runs, Start skips its child lookup.
    /// </summary>
    public void SetUpForCreatorToolkit(ClockMode mode, Transform hour, Transform minute, Transform second, TMP_Text digital, bool use24Hour)
    {
        clockMode = mode;
        hourHand = hour;
        minuteHand = minute;
        secondHand = second;
        digitalText = digital;
        use24HourTime = use24Hour;
    }

    void OnEnable()
    {
        _hasLocalSync = false;
    }

    void OnApplicationPause(bool paused)
    {
        // Resuming clears the sync, so the time shown after a pause comes from a fresh system read
        // rather than from extrapolation across the pause.
        if (!paused)
        {
            _hasLocalSync = false;
        }
    }

    private void Start()
    {
        if (clockMode != ClockMode.Analog)
        {
            return;
        }

        // Start searches only when a required hand is missing, because the second hand is
        // optional.
        if (hourHand != null && minuteHand != null)
        {
            return;
        }

        Transform clockHolder = transform.Find("HandsGO");
        if (clockHolder != null)
        {
            if (hourHand == null) hourHand = clockHolder.Find("rotation_axis_pointer_hour");
            if (minuteHand == null) minuteHand = clockHolder.Find("rotation_axis_pointer_minutes");
            if (secondHand == null) secondHand = clockHolder.Find("rotation_axis_pointer_seconds");
            // On failure the hands stay null, and UpdateAnalog simply skips drawing.
            if (hourHand == null || minuteHand == null)
            {
                Debug.LogError("Hour or minute clock hand could not be found as a child of 'HandsGO'.", this);
                return;
            }
        }
        else
        {
            Debug.LogError("Could not find 'HandsGO' child object.", this);
            return;
        }
    }

    private void Update()
    {
        var now = GetApproxNow();
        if (clockMode == ClockMode.Digital)
        {
            UpdateDigital(now);
            return;
        }

        UpdateAnalog(now);
    }

    void UpdateDigital(DateTime now)
    {
        if (digitalText == null)
        {
            return;
        }

        // The tt specifier appends the AM/PM designator of the current culture.
        digitalText.text = use24HourTime ? now.ToString("HH:mm:ss") : now.ToString("h:mm:ss tt");
    }

    void UpdateAnalog(DateTime now)
    {
        if (hourHand == null || minuteHand == null)
        {
            return;
        }

        var timeSpan = now.TimeOfDay;
        int h = timeSpan.Hours;
        // Seconds and minutes are whole numbers, so the second and minute hands step rather than
        // sweep.
        float seconds = timeSpan.Seconds;
        float minutes = timeSpan.Minutes;
        // Example: 15:30 gives h = 15, so hours = 3 + 30/60 = 3.5. Noon stays 12, while midnight
        // is 0.
        float hours = (h > 12 ? h - 12 : h) + (minutes / 60); // because hour hand also depends on minutes

        if (secondHand != null)
        {
            secondHand.localEulerAngles = new Vector3(0f, 0f, seconds.Remap(0, 60, 0, 360));
        }

        minuteHand.localEulerAngles = new Vector3(0f, 0f, minutes.Remap(0, 60, 0, 360));
        hourHand.localEulerAngles = new Vector3(0f, 0f, hours.Remap(0, 12, 0, 360));
    }

    DateTime GetApproxNow()
    {
        var realtime = Time.realtimeSinceStartupAsDouble;
        var realtimeSinceSync = realtime - _syncRealtimeSeconds;
        if (!_hasLocalSync || realtimeSinceSync < 0 || realtimeSinceSync >= resyncSystemTimeEverySeconds)
        {
            _syncSystemNow = DateTime.Now;
            _syncRealtimeSeconds = realtime;
            _hasLocalSync = true;

            return _syncSystemNow;
        }

        // Example: after a sync at realtime 100.0, a call at 100.5 adds 0.5 × 10,000,000 =
        // 5,000,000 ticks. A call at 400.0 reaches 300 seconds since the sync and resyncs instead.
        // A counter behind the sync point also resyncs.
        return _syncSystemNow.AddTicks((long)(realtimeSinceSync * TimeSpan.TicksPerSecond));
    }
}
