/*
 * Fires a fixed schedule of tablet notifications at the same session time on every client. The
 * master client stamps a start time from the shared network clock and sends it as a buffered
 * message. Each client then turns that stamp into a local baseline and counts elapsed time with
 * its own realtime clock. When an entry's time is reached it is published through the queued event
 * aggregator, a sound plays, and a fading HUD banner is shown. Telegram handlers registered in
 * LazyRegister deliver the start time and remote firing calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ForensicsRealtimeEventsManager : MonoBehaviourPun, ILazyTelegram {
    [SerializeField] private List<ForensicsNotificationEvent> notificationEvents;
    public EventAggregatorQueued eventAggregator { get; set; }

    [Header("Audio")]
    [SerializeField] private AudioSource tabletNotificationAudioSource;
    
    [Header("UI")]
    [SerializeField] private GameObject tabletNotificationUIParent;
    [SerializeField] private TextMeshProUGUI tabletNotificationText;
    
    /// <summary>
    /// Length in seconds of one cycle of the Photon network timestamp, after which it wraps back to
    /// zero.
    /// </summary>
    private const double NetworkTimeWrapSeconds = 4294967.296D;
    
    private bool isTimerRunning;
    private int notificationIndex;
    private bool initialized;
    /// <summary>
    /// Counts OnTimerFinished calls that arrive before Start has finished, so they can be replayed
    /// afterwards.
    /// </summary>
    private int pendingNotificationCount;
    private bool hasStartTimestamp;
    private bool hasLocalBaseline;
    /// <summary>
    /// Network time at which the session started, as stamped by the master client.
    /// </summary>
    private double startTimestamp;
    /// <summary>
    /// Elapsed session seconds at the moment the baseline was taken; elapsed time afterwards is
    /// this plus the realtime that has passed since baselineRealtime.
    /// </summary>
    private double elapsedAtBaseline;
    private double baselineRealtime;
    /// <summary>
    /// Room in which the start time was set; timing stops if the client is in a different room.
    /// </summary>
    private Room sessionRoom;
    
    private void Start() {
        eventAggregator = gameObject.AddComponent<EventAggregatorQueued>();
        // With no notifications the manager is marked ready but the timer never starts, so later
        // OnTimerFinished calls do nothing.
        if (notificationEvents == null || notificationEvents.Count == 0)
        {
            initialized = true;
            return;
        }

        double previousInvokeTime = 0D;
        for (var i = 0; i < notificationEvents.Count; i++)
        {
            var notificationEvent = notificationEvents[i];
            // Times must be finite, not decreasing and below half a cycle; since the first
            // comparison is against 0, they must also be nonnegative. A bad entry logs an error
            // and leaves the timer stopped.
            if (notificationEvent == null || float.IsNaN(notificationEvent.invokeAfterThisManySecondsElapsed)
                || float.IsInfinity(notificationEvent.invokeAfterThisManySecondsElapsed)
                || notificationEvent.invokeAfterThisManySecondsElapsed < previousInvokeTime
                || notificationEvent.invokeAfterThisManySecondsElapsed >= NetworkTimeWrapSeconds / 2D)
            {
                Debug.LogError("Notification times must be finite, nonnegative, ordered, and less than half a Photon timestamp cycle.", this);
                initialized = true;
                return;
            }

            previousInvokeTime = notificationEvent.invokeAfterThisManySecondsElapsed;
            notificationEvent.index = i;
            notificationEvent.InitializeNotificationText();
        }

        // Starts the banner text fully transparent so it is hidden until the first fade-in.
        tabletNotificationText.color = new Color(1f, 1f, 1f, 0f);
        initialized = true;
        isTimerRunning = true;
        // Replays calls that came in before Start, which can happen when buffered messages reach a
        // late joiner early.
        while (pendingNotificationCount > 0)
        {
            pendingNotificationCount--;
            OnTimerFinished();
        }
        StartCoroutine(SyncTimeWhenReady());
    }

    /// <summary>
    /// Polls once per frame until a baseline exists or the timer stops. A master client without a
    /// start time creates one, while every client that already has a start time derives its local
    /// baseline from it.
    /// </summary>
    private IEnumerator SyncTimeWhenReady()
    {
        while (!hasLocalBaseline && isTimerRunning)
        {
            if (PhotonNetwork.InRoom && PhotonInterpolationClock.TryGetTime(out var now))
            {
                if (hasStartTimestamp)
                {
                    EstablishLocalBaseline(now);
                }
                else if (PhotonNetwork.IsMasterClient)
                {
                    SyncTimeNetworked();
                }
            }

            yield return null;
        }
    }
    
    /// <summary>
    /// Only the master client stamps the start, and only once. It applies the time locally, then
    /// sends it with OthersBuffered so clients joining later also receive it.
    /// </summary>
    private void SyncTimeNetworked() {
        if (hasStartTimestamp || !PhotonNetwork.IsMasterClient
            || !PhotonInterpolationClock.TryGetTime(out var masterClientTime))
            return;

        SyncTime(masterClientTime);
        EstablishLocalBaseline(masterClientTime);
        photonView.SendTelegram(nameof(SyncTime), RpcTarget.OthersBuffered, masterClientTime);
    }

    /// <summary>
    /// Ignores repeats and times outside 0 to one cycle, so the first valid stamp wins.
    /// </summary>
    private void SyncTime(double masterClientTime)
    {
        if (hasStartTimestamp || !PhotonNetwork.InRoom
            || double.IsNaN(masterClientTime) || double.IsInfinity(masterClientTime)
            || masterClientTime < 0D || masterClientTime >= NetworkTimeWrapSeconds)
            return;

        startTimestamp = masterClientTime;
        sessionRoom = PhotonNetwork.CurrentRoom;
        hasStartTimestamp = true;
    }

    private void EstablishLocalBaseline(double now)
    {
        if (hasLocalBaseline || !hasStartTimestamp || sessionRoom != PhotonNetwork.CurrentRoom)
            return;

        // Folds the difference into plus or minus half a cycle to survive wrap-around. For
        // example, a start at 4294960 and now at 5 gives -4294955, and adding 4294967.296 yields
        // 12.296 seconds elapsed.
        var delta = now - startTimestamp;
        if (delta < -NetworkTimeWrapSeconds / 2D)
            delta += NetworkTimeWrapSeconds;
        else if (delta > NetworkTimeWrapSeconds / 2D)
            delta -= NetworkTimeWrapSeconds;

        elapsedAtBaseline = delta;
        baselineRealtime = Time.realtimeSinceStartupAsDouble;
        hasLocalBaseline = true;
    }
    
    /// <summary>
    /// The baseline removes any further dependence on the network clock; from here on, elapsed time
    /// comes only from local realtime.
    /// </summary>
    private void FixedUpdate() {
        if (!isTimerRunning || !hasLocalBaseline || !PhotonNetwork.InRoom
            || sessionRoom != PhotonNetwork.CurrentRoom) return;
        
        var elapsedTime = elapsedAtBaseline + Time.realtimeSinceStartupAsDouble - baselineRealtime;
        // Fires every overdue entry in one step, so a client that joins late catches up at once.
        // The loop stops after the last entry because isTimerRunning turns false.
        while (isTimerRunning
            && elapsedTime >= notificationEvents[notificationIndex].invokeAfterThisManySecondsElapsed)
            OnTimerFinished();
    }

    /// <summary>
    /// Uses AllBuffered so clients that join later also replay each firing.
    /// </summary>
    private void OnTimerFinishedNetworked() {
        photonView.SendTelegram(nameof(OnTimerFinished), RpcTarget.AllBuffered);
    }

    /// <summary>
    /// Advances through the schedule in order. The timer stops once the index passes the last
    /// entry, and no event is published twice.
    /// </summary>
    private void OnTimerFinished() {
        if (!initialized) {
            pendingNotificationCount++;
            return;
        }

        if (!isTimerRunning || notificationIndex >= notificationEvents.Count)
            return;
        
        var notificationEvent = notificationEvents[notificationIndex];
        notificationIndex++;
        isTimerRunning = notificationIndex < notificationEvents.Count;
        eventAggregator.Publish(notificationEvent);
        
        PlayNotificationSound();
        
        // While a banner is still fading, no second fade is started; the sound and the publish
        // still happen.
        if (!isLerpingNotificationHUD)
            DisplayNotificationHUDMessage();
        
        Debug.Log($"Realtime Events Manager: Published NotificationEvent");
    }

    private void PlayNotificationSound() {
        tabletNotificationAudioSource.Play();
    }

    private bool isLerpingNotificationHUD = false;
    private void DisplayNotificationHUDMessage() {
        tabletNotificationUIParent.SetActive(true);
        isLerpingNotificationHUD = true;
        StartCoroutine(DisplayHUDNotificationCoroutine());
    }

    IEnumerator DisplayHUDNotificationCoroutine() {
        var newColor = tabletNotificationText.color;
        const float changeAlphaAmount = .06f;
        var alpha = 0f;

        // Raises alpha by 0.06 per frame, so the fade-in and fade-out each take about 17 frames,
        // with a 7-second hold in between.
        while (alpha <= 1f) {
            newColor.a = alpha;
            tabletNotificationText.color = newColor;
            yield return null;
            alpha += changeAlphaAmount;
        }

        const float showMessageDelay = 7f;
        yield return new WaitForSeconds(showMessageDelay);

        alpha = 1f;
        while (alpha >= 0f) {
            newColor.a = alpha;
            tabletNotificationText.color = newColor;
            yield return null;
            alpha -= changeAlphaAmount;
        }

        tabletNotificationUIParent.SetActive(false);
        isLerpingNotificationHUD = false;
    }

    /// <summary>
    /// Registers the handlers under the same method names used by SendTelegram, so those messages
    /// reach this component.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register(nameof(OnTimerFinished), photonView, OnTimerFinished);
        Telegram.Register<double>(nameof(SyncTime), photonView, SyncTime);
    }
}
