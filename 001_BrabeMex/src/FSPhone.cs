/*
 * Drives a grabbable phone prop. On enable it hooks the grab event and the dial button, fills the
 * lock screen with a date thirty minutes earlier than now, and starts a clock that Update
 * refreshes every 60 seconds. Pressing dial hides the button and runs two coroutines at once: one
 * animates the dialing text and call tone, and the other waits five seconds, plays the operator
 * clip, then raises On911CallMade and shows the success panel. ResetPhone releases hands, restores
 * the panels and button, and moves the phone back to startTransform.
 */
using Autohand;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FSPhone : MonoBehaviour
{
    public delegate void On911CallMadeDelegate();
    public On911CallMadeDelegate On911CallMade;

    [SerializeField]
    Button dial911Button;
    [SerializeField]
    TextMeshProUGUI dialingText;
    [SerializeField]
    TextMeshProUGUI lockScreenTimeText;
    [SerializeField]
    TextMeshProUGUI lockScreenDateText;
    [SerializeField]
    GameObject reportSuccessObject;

    [Header("Audio")]
    [SerializeField]
    AudioSource dialAudio;
    [SerializeField]
    AudioSource operatorAudio;
    [SerializeField]
    AudioSource callToneAudio;

    [SerializeField]
    Transform startTransform;

    Autohand.Grabbable grabComponent;
    /// <summary>
    /// Counts down from zero, so the first Update after enabling writes the time at once, then
    /// every 60 seconds.
    /// </summary>
    float clockUpdateCurrentTime;
    bool hasStartedClockUpdateTimer;

    bool isDialing;
    /// <summary>
    /// Set on the first grab and not cleared anywhere here, including by ResetPhone.
    /// </summary>
    bool hasBeenGrabbed;

    [NaughtyAttributes.Button("Call911")]
    void Call911Test()
    {
        OnDial911ButtonPressed();
    }

    [NaughtyAttributes.Button("Reset")]
    void ResetTest()
    {
        ResetPhone();
    }

    public bool HasBeenGrabbed => hasBeenGrabbed;

    private void OnEnable()
    {
        grabComponent = GetComponent<Autohand.Grabbable>();
        grabComponent.OnGrabEvent += OnGrab;

        dialingText.gameObject.SetActive(false);
        reportSuccessObject.SetActive(false);

        dial911Button.onClick.AddListener(OnDial911ButtonPressed);

        System.DateTime currentDateTime = System.DateTime.Now;

        System.DateTime adjustedDateTime = currentDateTime.Subtract(System.TimeSpan.FromMinutes(30));

        // Produces the weekday, the full month name and the day number with an English ordinal
        // suffix.
        string formattedDate = string.Format("{0}, {1} {2}{3}",
            adjustedDateTime.DayOfWeek,
            adjustedDateTime.ToString("MMMM"),
            adjustedDateTime.Day,
            GetDaySuffix(adjustedDateTime.Day));

        lockScreenDateText.text = formattedDate;

        hasStartedClockUpdateTimer = true;
    }

    private void OnGrab(Hand hand, Grabbable grabbable)
    {
        hasBeenGrabbed = true;
    }

    public void ActivateCallButton()
    {
        dial911Button.transform.parent.gameObject.SetActive(true);
    }

    string GetDaySuffix(int day)
    {
        // Days not listed fall through to th, so 22 gives nd but 12 gives th.
        switch (day)
        {
            case 1:
            case 21:
            case 31:
                return "st";
            case 2:
            case 22:
                return "nd";
            case 3:
            case 23:
                return "rd";
            default:
                return "th";
        }
    }

    public void OnDial911ButtonPressed()
    {
        // Blocks a second press while a call is in progress; PlayEmergencyResponse clears the flag
        // after five seconds.
        if (isDialing)
            return;

        isDialing = true;

        //make sure we don't press it again
        dial911Button.transform.parent.gameObject.SetActive(false);

        dialingText.gameObject.SetActive(true);
        dialAudio.Play();
        StartCoroutine(DialingEllipsisRoutine());
        StartCoroutine(PlayEmergencyResponse());
    }

    IEnumerator DialingEllipsisRoutine()
    {
        float elapsedTime = 0f;
        string baseText = "Dialing 911";
        // Each pass advances elapsedTime by three seconds, so the loop makes two passes (at 0 and
        // 3) and runs about six seconds, one second past the point where PlayEmergencyResponse
        // stops the call tone.
        while (elapsedTime < 5f)
        {
            dialingText.text = baseText + ".";
            yield return new WaitForSeconds(1f);

            callToneAudio.Play();

            dialingText.text = baseText + "..";
            yield return new WaitForSeconds(1f);
            dialingText.text = baseText + "...";
            yield return new WaitForSeconds(1f);

            elapsedTime += 3f;
        }
    }

    void Update()
    {
        if (hasStartedClockUpdateTimer)
        {
            clockUpdateCurrentTime -= Time.deltaTime;

            if (clockUpdateCurrentTime < 0f)
            {
                clockUpdateCurrentTime = 60f;
                lockScreenTimeText.text = System.DateTime.Now.ToString("h:mm tt");
            }
        }
    }

    IEnumerator PlayEmergencyResponse()
    {
        // Waits five seconds of dialing before switching from the call tone to the operator clip.
        yield return new WaitForSeconds(5f);

        isDialing = false;
        callToneAudio.Stop();

        operatorAudio.Play();

        // The event and success panel wait for the full operator clip, so On911CallMade fires five
        // seconds plus the clip length after the press.
        yield return new WaitForSeconds(operatorAudio.clip.length);

        On911CallMade?.Invoke();

        dialingText.gameObject.SetActive(false);
        reportSuccessObject.SetActive(true);
    }

    public void ResetPhone()
    {
        // Releases any holding hand before the phone is moved back to startTransform.
        grabComponent.ForceHandsRelease();

        dialingText.gameObject.SetActive(false);
        reportSuccessObject.SetActive(false);
        dial911Button.transform.parent.gameObject.SetActive(true);
        transform.position = startTransform.position;
        transform.rotation = startTransform.rotation;
    }

    public void ForceHandsRelease()
    {
        if (grabComponent)
            grabComponent.ForceHandsRelease();
    }

    public void SetGrabbingEnabled(bool enabled)
    {
        if (enabled)
        {
            // Both lets either hand grab the phone; none blocks grabbing.
            grabComponent.handType = HandType.both;
        }
        else
        {
            grabComponent.handType = HandType.none;
        }
    }
}
