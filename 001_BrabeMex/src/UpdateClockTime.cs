/*
 * Shows local time as hour:minute with a colon visible for the first 750 ms of each second and
 * hidden for the rest. Time comes from a DateTime.Now anchor advanced by Unity's realtime clock.
 * The anchor is re-taken every 300 s, on enable and on resume from pause. Update works out when
 * the text must next change and skips frames until then, rebuilding strings only when the hour or
 * minute changes. Output goes to the TextMeshPro field if set, otherwise to a UI Text on the same
 * object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UpdateClockTime : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI clockText;
    private Text clockTimeText;

    /// <summary>
    /// -1 matches no real hour or minute, so the first update always builds the strings.
    /// </summary>
    private int _cachedHour = -1;
    private int _cachedMinute = -1;

    private const double resyncSystemTimeEverySeconds = 300.0;
    private const int colonHiddenStartMillisecond = 750;
    private const long ticksPerMillisecond = System.TimeSpan.TicksPerMillisecond;
    private const long ticksPerSecond = System.TimeSpan.TicksPerSecond;
    private const long ticksPerMinute = System.TimeSpan.TicksPerMinute;

    private System.DateTime _syncSystemNow;
    private double _syncRealtimeSeconds;
    private bool _hasLocalSync;

    private string _cachedVisibleColonText;
    private string _cachedHiddenColonText;
    private bool _lastColonVisible;
    private bool _hasLastColonState;
    private long _nextTextChangeTicks;

    private void Awake()
    {
        // The UI Text fallback is looked up only when no TextMeshPro field was assigned.
        if (!clockText)
            clockTimeText = GetComponent<Text>();
    }

    private void OnEnable()
    {
        InvalidateTimeAnchor();
    }

    /// <summary>
    /// Resuming forces a fresh anchor and a text rewrite on the next update.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (!paused)
            InvalidateTimeAnchor();
    }

    void Start()
    {
        if (!clockText && !clockTimeText)
            clockTimeText = GetComponent<Text>();

        _nextTextChangeTicks = 0;
    }

    void Update()
    {
        if (!clockText && !clockTimeText)
            return;

        System.DateTime now = GetApproxNow();
        long nowTicks = now.Ticks;

        // Zero means no pending deadline. GetApproxNow resets it to zero when it re-anchors, and
        // because it runs just above, a re-anchor never waits for an old deadline.
        if (_nextTextChangeTicks > 0 && nowTicks < _nextTextChangeTicks)
            return;

        int modernHours = now.Hour;
        // 12-hour display without AM/PM: 13 gives 1, 12 stays 12, and midnight shows 0.
        int modernNewHour = modernHours > 12 ? modernHours - 12 : modernHours;

        int currentMinute = now.Minute;
        bool colonIsVisible = now.Millisecond < colonHiddenStartMillisecond;

        if (modernNewHour != _cachedHour || currentMinute != _cachedMinute || _cachedVisibleColonText == null)
        {
            _cachedHour = modernNewHour;
            _cachedMinute = currentMinute;

            string minuteText = currentMinute < 10 ? "0" + currentMinute : currentMinute.ToString();
            _cachedVisibleColonText = modernNewHour + ":" + minuteText;
            // The hidden colon is drawn fully transparent instead of removed, so the text keeps
            // the same width in both states.
            _cachedHiddenColonText = modernNewHour + "<color=#ffffff00>:</color>" + minuteText;

            _hasLastColonState = false;
        }

        // Writes only when the colon state flips or the strings were just rebuilt; other updates
        // leave the text untouched.
        if (!_hasLastColonState || colonIsVisible != _lastColonVisible)
        {
            string text = colonIsVisible ? _cachedVisibleColonText : _cachedHiddenColonText;

            if (clockText)
                clockText.text = text;
            else
                clockTimeText.text = text;

            _lastColonVisible = colonIsVisible;
            _hasLastColonState = true;
        }

        _nextTextChangeTicks = CalculateNextTextChangeTicks(nowTicks, colonIsVisible);
    }

    private System.DateTime GetApproxNow()
    {
        double realtime = Time.realtimeSinceStartupAsDouble;
        double elapsed = realtime - _syncRealtimeSeconds;

        // On mobile/standalone, OS wall-clock changes do not necessarily arrive as Unity focus/pause events.
        // During active use, periodically re-anchor from System.DateTime.Now so display timezone/time changes can appear.
        if (!_hasLocalSync || elapsed < 0.0 || elapsed >= resyncSystemTimeEverySeconds)
        {
            // A negative elapsed value also re-anchors here. Clearing the deadline and colon state
            // makes the caller write the text in this same update.
            _syncSystemNow = System.DateTime.Now;
            _syncRealtimeSeconds = realtime;
            _hasLocalSync = true;
            _nextTextChangeTicks = 0;
            _hasLastColonState = false;
            return _syncSystemNow;
        }

        // Example: 2.5 s since the anchor adds 25,000,000 ticks.
        long elapsedTicks = (long)(elapsed * System.TimeSpan.TicksPerSecond);
        return _syncSystemNow.AddTicks(elapsedTicks);
    }

    private void InvalidateTimeAnchor()
    {
        _hasLocalSync = false;
        _nextTextChangeTicks = 0;
        _hasLastColonState = false;
    }

    /// <summary>
    /// Example: at secondStart + 200 ms with the colon visible it returns secondStart + 750 ms; at
    /// secondStart + 800 ms, colon hidden, it returns the next second's start.
    /// </summary>
    private static long CalculateNextTextChangeTicks(long nowTicks, bool colonVisible)
    {
        long secondStart = nowTicks - (nowTicks % ticksPerSecond);

        // While the colon is visible, the next change is hiding it at 750ms.
        // After that the colon stays hidden until the next wall-clock second boundary.
        if (colonVisible)
        {
            long hideColonTicks = secondStart + 750L * ticksPerMillisecond;
            if (nowTicks < hideColonTicks)
                return hideColonTicks;
        }

        return secondStart + ticksPerSecond;
    }
}
