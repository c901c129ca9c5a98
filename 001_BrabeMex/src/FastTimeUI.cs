/*
 * Animates a clock-style timer: a hand image sweeps a full turn and a text line shows hours,
 * minutes and seconds while a real-time duration elapses, counting up or down. Update calls
 * TickTime each frame. TickTime advances currentTime by deltaTime, clamps it to 0..realDuration,
 * rewrites the display fields from the time left and redraws. When time runs out it stops the tick
 * sound, plays a ding, either hides itself or zeroes the readout, and invokes OnFastTimerComplete.
 * SetupTimer reconfigures duration and display values without starting; StartTimer or RestartTimer
 * begins the run.
 */
using TMPro;
using UnityEngine;
using NaughtyAttributes;

public class FastTimeUI : MonoBehaviour
{
    public delegate void OnFastTimerCompleteDelegate();
    public OnFastTimerCompleteDelegate OnFastTimerComplete;

    [SerializeField] private bool setInactiveOnTimerComplete;
    [SerializeField] private bool countdownMode; // Toggles between increasing time and decreasing time

    [Header("UI Objects")]
    [SerializeField] private GameObject timerHand;
    [SerializeField] private GameObject imagesParent;

    [SerializeField] private TextMeshProUGUI displayText;

    /// <summary>
    /// The hours, minutes and seconds set here show only before the timer runs; each tick
    /// overwrites them with the real time left.
    /// </summary>
    [Header("Display Time - NOT ACTUAL TIME DURATION")]
    [SerializeField] private bool usesHours;
    [SerializeField, ShowIf(nameof(usesHours))] private int hours;
    private float currentDisplayHours; 

    [SerializeField] private bool usesMinutes;
    [SerializeField, ShowIf(nameof(usesMinutes))] private int minutes;
    private float currentDisplayMinutes;

    [SerializeField] private bool usesSeconds;
    [SerializeField, ShowIf(nameof(usesSeconds))] private int seconds;

    [Header("Real Timer Duration in Seconds")]
    [SerializeField] private float realDuration;
    private float currentTime;

    [Header("Audio")]
    [SerializeField] private AudioSource timerTickAudioSource;
    [SerializeField] private AudioSource timerDingAudioSource;

    private float handRotateChunk;
    public bool isRunning { get; set; }

    [Button()]
    private void StartTest() {
        StartTimer();
    }

    void Start()
    {
        currentDisplayHours = hours;
        currentDisplayMinutes = minutes;

        if (countdownMode) {
            currentTime = realDuration;
        }

        handRotateChunk = 360f / realDuration;

        SetDisplayTime();
    }

    void Update()
    {
        TickTime();
    }

    /// <summary>
    /// In countdown mode currentTime is not reset, so a run continues from where it stopped; after
    /// a finished countdown only RestartTimer refills it.
    /// </summary>
    public void StartTimer() {
        if (!countdownMode) {
            currentTime = 0;
        }

        isRunning = true;
        timerTickAudioSource.Play();
    }

    public void RestartTimer() {
        currentDisplayHours = hours;
        currentDisplayMinutes = minutes;

        if (countdownMode) {
            currentTime = realDuration;
        }
        handRotateChunk = 360f / realDuration;

        SetDisplayTime();

        StartTimer();
    }

    /// <summary>
    /// The uses* parameters only decide which display values are copied; the fields of the same
    /// name, which SetDisplayTime reads, are left as they were. The run itself is not started.
    /// </summary>
    public void SetupTimer(float realDurationInSeconds, bool usesHours, bool usesMinutes, bool usesSeconds, int displayHours = 0, int displayMinutes = 0, int displaySeconds = 0) {
        imagesParent.SetActive(true);
        displayText.gameObject.SetActive(true);

        if (usesHours) {
            currentDisplayHours = displayHours;
            hours = displayHours;
        }

        if (usesMinutes) {
            currentDisplayMinutes = displayMinutes;
            minutes = displayMinutes;
        }

        if (usesSeconds) {
            seconds = displaySeconds;
        }
        
        realDuration = realDurationInSeconds;

        handRotateChunk = 360f / realDurationInSeconds;

        SetDisplayTime();
    }

    /// <summary>
    /// Each enabled unit adds a comma-prefixed part and the leading comma is then stripped; only
    /// exactly 1 takes the singular, so 0 reads as plural.
    /// </summary>
    private void SetDisplayTime() {
        string hourWord = "Hours";
        string minuteWord = "Minutes";
        string secondWord = "Seconds";
        string textToShow = "";

        if (usesHours) {
            if (hours == 1) {
                hourWord = "Hour";
            }

            textToShow += ", " + hours + " " + hourWord;
        }

        if (usesMinutes) {
            if (minutes == 1) {
                minuteWord = "Minute";
            }

            textToShow += ", " + minutes + " " + minuteWord;
        }

        if (usesSeconds) {
            if (seconds == 1) {
                secondWord = "Second";
            }

            textToShow += ", " + seconds + " " + secondWord;
        }

        if (textToShow.StartsWith(",")) {
            textToShow = textToShow.TrimStart(',');
        }

        displayText.text = textToShow;
    }

    private void TickTime() {
        if (isRunning) {
            // With a realDuration of 0 neither test passes, so the timer completes on its first
            // running frame.
            if ((!countdownMode && (currentTime < realDuration)) ||
                countdownMode && (currentTime > 0)) {
                currentTime += countdownMode ? -Time.deltaTime : Time.deltaTime;
                currentTime = Mathf.Clamp(currentTime, 0f, realDuration);

                // Both modes show the time left. Example with realDuration 90: counting down at
                // currentTime 75, or counting up at 15, leaves 75 s, shown as 1 minute 15 seconds,
                // with the hand at 300 degrees.
                float remainingTime = countdownMode ? currentTime : realDuration - currentTime;
                hours = (int)(remainingTime / 3600);
                minutes = (int)((remainingTime % 3600) / 60);
                seconds = (int)(remainingTime % 60);

                float targetRotation = countdownMode
                    ? Mathf.Lerp(0f, 360f, currentTime / realDuration)
                    : Mathf.Lerp(360f, 0f, currentTime / realDuration);

                timerHand.transform.localRotation = Quaternion.Euler(0f, 0f, targetRotation);

                SetDisplayTime();
            }
            else
            {
                isRunning = false;
                timerDingAudioSource.Play();
                timerTickAudioSource.Stop();

                // Disabling the component stops Update, so nothing ticks until the component is
                // enabled again.
                if (setInactiveOnTimerComplete) {
                    imagesParent.SetActive(false);
                    displayText.gameObject.SetActive(false);
                    this.enabled = false;
                }
                else {
                    minutes = 0;
                    seconds = 0;
                    SetDisplayTime();
                }

                OnFastTimerComplete?.Invoke();
            }
        }
    }
}
