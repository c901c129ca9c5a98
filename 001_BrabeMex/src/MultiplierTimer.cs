/*
 * Runs a countdown that only the master client advances, broadcasting the remaining time to all
 * clients by telegram so each one updates its text. Start and stop also go out as telegrams, so
 * every client sets TimerIsRunning and raises OnTimerStarted or OnTimerFinished locally. The
 * master subtracts deltaTime times timeMultiplier each physics step and sends the stop once time
 * reaches zero. OnDisable calls Scrub on both event delegates.
 */
using UnityEngine;
using System;
using TMPro;
using BrareVioToolkit;
using Photon.Pun;
using TelegramSystem;

public class MultiplierTimer : MonoBehaviour, ILazyTelegram
{
    [SerializeField] private float timeMultiplier = 1f;
    [SerializeField] private TextMeshProUGUI timerText;

    public float TimeRemaining;
    public float initialTimeRemaining;
    /// <summary>
    /// Duration of the last started run, used to refill TimeRemaining when a restart finds it at 0.
    /// </summary>
    private float fullDuration;
    public bool TimerIsRunning { get; private set;  }

    #region Events

    public Action OnTimerStarted;
    public Action OnTimerFinished;

    #endregion

    #region network

    private PhotonView photonView;

    private void Awake()
    {
        photonView = GetComponent<PhotonView>();
    }
    public void LazyRegister()
    {
        if (!photonView) Awake();

        Telegram.Register("StartTimerNetworked", photonView, new System.Action(StartTimer));
        Telegram.Register("SendTimeNetworked", photonView, new System.Action<float>(SendTime));
        Telegram.Register("StopTimerNetworked", photonView, StopTimer);
    }

    #endregion

    private void OnDisable()
    {
        OnTimerStarted.Scrub();
        OnTimerFinished.Scrub();
    }

    public void SetTimerDuration(float duration)
    {
        this.TimeRemaining = duration;
    }

    private void FixedUpdate()
    {
        if (TimerIsRunning)
        {
            // Non-master clients keep TimerIsRunning set but never change TimeRemaining; they only
            // display the values the master sends.
            if (!PhotonNetwork.IsMasterClient) return;

                if (TimeRemaining > 0.0f)
                {
                    TimeRemaining -= Time.deltaTime * timeMultiplier;

                    // Clamping stops the final step from displaying a negative value; for example,
                    // 0.01 left minus a 0.02 step shows 0.
                    var clampedTimeRemaining = Mathf.Clamp(TimeRemaining, 0, initialTimeRemaining);
                    SendTimeNetworked(clampedTimeRemaining);
                }
                else
                {
                    StopTimerNetworked();
                }
        }
    }


    public void SendTimeNetworked(float timeRemaining)
    {
        photonView.SendTelegram("SendTimeNetworked", Photon.Pun.RpcTarget.All, timeRemaining);
    }


    private void SendTime(float timeRemaining)
    {
        // Two decimals with the point replaced by a colon, so 12.5 shows as 12:50.
        timerText.text = timeRemaining.ToString("F2").Replace(".", ":");
    }

    public void StartTimerNetworked()
    {
        photonView.SendTelegram("StartTimerNetworked", Photon.Pun.RpcTarget.All);
    }

    public void StartTimer()
    {
        if (!TimerIsRunning)
        {
            TimerIsRunning = true;
            OnTimerStarted?.Invoke();

            // StopTimer leaves TimeRemaining at 0, so a restart reuses the previous full duration,
            // or initialTimeRemaining if no run has set one yet.
            if (TimeRemaining == 0f)
            {
                TimeRemaining = fullDuration > 0f ? fullDuration : initialTimeRemaining;
            }

            initialTimeRemaining = this.TimeRemaining;
            fullDuration = this.TimeRemaining;
        }
    }

    public void StartTimer(float duration)
    {
        SetTimerDuration(duration);
        StartTimer();
    }


    private void StopTimerNetworked()
    {
        photonView.SendTelegram("StopTimerNetworked", Photon.Pun.RpcTarget.All);
    }

    public void StopTimer()
    {
        OnTimerFinished?.Invoke();
        TimeRemaining = 0.0f;
        TimerIsRunning = false;
    }

    public void PauseTimer()
    {
        TimerIsRunning = false;
    }

    public void ResumeTimer()
    {
        TimerIsRunning = true;
        // Resuming moves the clamp ceiling to the paused value, so the displayed time never rises
        // above the point where it paused.
        initialTimeRemaining = TimeRemaining;
    }

    private void ClickTimerButton()
    {
        if (TimerIsRunning)
        {
            PauseTimer();
        }
        else
        {
            ResumeTimer();
        }
    }
}
