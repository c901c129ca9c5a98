/*
 * Lights a phone's screen the first time it is grabbed and shows a short timed message sequence
 * using the local clock. If no earlier grab has registered on this client, a grab vibrates the
 * matching local hand and sends the PlayGrab telegram to all clients. PlayGrab enables the
 * emissive material and the screen, stamps the message times and starts a once-a-minute
 * lock-screen clock in Update. After five seconds it reveals the second delayed text with a sound
 * and a buzz on the holding hand. Start fills the lock-screen date from the local time 30 minutes
 * earlier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Autohand;
using Photon.Pun;
using TelegramSystem;
using TMPro;
using UnityEngine;
using BrabeMex.Misc;

public class ForensicsPhone : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField]
    private GameObject screenUI;
    [SerializeField]
    private GameObject verticalLayoutParent;
    [SerializeField]
    private TextMeshProUGUI lockScreenTime;
    [SerializeField]
    private TextMeshProUGUI lockScreenDate;
    [SerializeField]
    private TextMeshProUGUI text0Time;

    [SerializeField]
    private GameObject delayedText1;
    [SerializeField]
    private TextMeshProUGUI text1Time;

    [SerializeField]
    private GameObject delayedText2;
    [SerializeField]
    private TextMeshProUGUI text2Time;

    [SerializeField]
    private Material phoneMaterial;

    private Grabbable grabbable;

    [SerializeField]
    private AudioSource vibrateAudioSource;

    // DEBUG USAGE ONLY
    //================
    [NaughtyAttributes.Button("Test Grab")]
    private void TestGrab()
    {   
        vibrateAudioSource.Play();
        hasStartedClockUpdateTimer = true;
        text0Time.text = DateTime.Now.Subtract(TimeSpan.FromMinutes(37)).ToString("h:mm tt");  
        InitializeScreen();
    }

    //ACCESSORS
    //=========
    private Hand PlayerRightHand
    {
        // Caches the local player's right hand on first read; the lookup repeats while the cached
        // value is still null.
        get
        {
            if(playerRightHand != null)
            {
                return playerRightHand;
            }
            else
            {
                playerRightHand = LocalPlayerManager.GetInstance.RightHand.Hand;
                return playerRightHand;
            }
        }
    }

    private Hand PlayerLeftHand
    {
        get
        {
            if (playerLeftHand != null)
            {
                return playerLeftHand;
            }
            else
            {
                playerLeftHand = LocalPlayerManager.GetInstance.LeftHand.Hand;
                return playerLeftHand;
            }
        }
    }

    //fields
    //=====
    private Hand playerRightHand;
    private Hand playerLeftHand;
    
    //METHODS
    //======
    private void Start()
    {
        grabbable = GetComponent<Grabbable>();
        grabbable.OnGrabEvent += OnGrab;

        screenUI.SetActive(false);

        // The keyword is changed on the referenced material itself, not on a renderer's instance,
        // so every renderer using that material is affected.
        phoneMaterial.DisableKeyword("_EMISSION");

        DateTime backdateBy30Mins = DateTime.Now;
        // The date is taken half an hour before now, so a phone started 20 minutes after midnight
        // shows the previous day's date.
        DateTime backDatePlusSeven = backdateBy30Mins.Subtract(TimeSpan.FromMinutes(30));
        string lockscreenDateText = string.Format($"{backDatePlusSeven.DayOfWeek}, {backDatePlusSeven.ToString("MMMM")} {backDatePlusSeven.Day}{GetDaySuffix(backDatePlusSeven.Day)}");
        lockScreenDate.text = lockscreenDateText;
    }

    private void OnGrab(Hand hand, Grabbable grabbable)
    {
        if(!hasGrabbed)
        {
            // Each local hand is checked for null before comparison; a hand matching neither local
            // hand gets no vibration.
            if (LocalPlayerManager.GetInstance.LeftHand.Hand && hand == PlayerLeftHand)
            {
                PlayerLeftHand.PlayHapticVibration(1f, 0.5f);
            }
            else if (LocalPlayerManager.GetInstance.RightHand.Hand && hand == PlayerRightHand)
            {
                PlayerRightHand.PlayHapticVibration(1f, 0.5f);
            }

            // hasGrabbed is set in PlayGrab rather than here, so the guard holds only once the
            // telegram has run on this client.
            PlayGrabNetworked();
        }
    }

    private bool hasStartedClockUpdateTimer;
    private float clockUpdateCurrentTime;
    private bool hasGrabbed;

    private void Update()
    {
        if(hasStartedClockUpdateTimer)
        {
            // clockUpdateCurrentTime starts at 0, so the first frame after the timer starts sets
            // the clock at once, and it then updates every 60 seconds.
            clockUpdateCurrentTime -= Time.deltaTime;
            if (clockUpdateCurrentTime < 0)
            {
                clockUpdateCurrentTime = 60;
                lockScreenTime.text = DateTime.Now.ToString("h:mm tt");
            }
        }
    }

    private void InitializeScreen()
    {
        phoneMaterial.EnableKeyword("_EMISSION");
        screenUI.SetActive(true);
        // text1Time gets the current time, text2Time the time five seconds later, and text0Time a
        // time 37 minutes before the grab.
        text1Time.text = DateTime.Now.ToString("h:mm tt");
        StartCoroutine(ActivateTextsCoroutine());
    }

    private IEnumerator ActivateTextsCoroutine()
    {
        yield return new WaitForSeconds(5);
        text2Time.text = DateTime.Now.ToString("h:mm tt");
        vibrateAudioSource.Play();
        // Buzzes only the first hand in GetHeldBy, and only if someone still holds the phone when
        // the five seconds end.
        if(grabbable.IsHeld())
        {
            grabbable.GetHeldBy()[0].PlayHapticVibration(1, 0.5f);
        }
        delayedText2.SetActive(true);
    }

    private string GetDaySuffix(int day)
    {
        // 11, 12 and 13 fall to the default case, giving 11th, 12th and 13th.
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

    // NETWORKED METHODS
    //=================
    private void PlayGrabNetworked()
    {
        // Photon's RpcTarget.All is not buffered, unlike the AllBuffered target, so players
        // joining later are not sent this grab.
        photonView.SendTelegram(nameof(PlayGrab), RpcTarget.All);
    }

    // LOCAL METHODS
    //===========
    private void PlayGrab()
    {
        hasGrabbed = true;
        vibrateAudioSource.Play();
        hasStartedClockUpdateTimer = true;
        // Each client stamps the times with its own clock, so the shown times can differ between
        // clients.
        text0Time.text = DateTime.Now.Subtract(TimeSpan.FromMinutes(37)).ToString("h:mm tt");
        InitializeScreen();
    }

    public void LazyRegister()
    {
        // Registered under nameof(PlayGrab), matching the name that PlayGrabNetworked sends.
        Telegram.Register(nameof(PlayGrab), photonView, PlayGrab);
    }
}
