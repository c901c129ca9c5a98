using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Counts how long soaped hands stay in the sink trigger and raises onTriggerHandsWashed once 20
/// seconds are reached.
/// </summary>
public class SinkHapticsOld : MonoBehaviour
{ 
    [SerializeField] private TextMeshProUGUI timerText;
    private float timerFloat;
    private int timerInt;

    private bool handsInWater;
    private bool handsWashed;
    public bool hasSoap = false;

    public event EventHandler onTriggerHandsWashed;

    void Update()
    {
        if (handsInWater)
        {
            // 1. Timer starts as soon as hands start washing
            timerFloat += Time.deltaTime;
        }

        // 2. Timer resets when hands stop washing
        if (!handsInWater)
        {
            // Leaving the water restarts the count from zero, so the 20 seconds must be
            // continuous.
            timerFloat = 0;
        }

        // Timer
        timerInt = (int)(timerFloat % 60);
        timerText.text = ":" + timerInt; // Display timer
        
        // 3. Wait 20 seconds when hands are washing to trigger the hands washed event
        if (timerInt >= 20 && !handsWashed)
        {
            handsWashed = true;
            TriggerWashedHands();
        }
    }

    /// <summary>
    /// Called when soap is infront of the sink
    /// </summary>
    public void SetHasSoap()
    {
        hasSoap = true;

    }

    /// <summary>
    /// Called from the hands trigger when hands stay in trigger
    /// </summary>
    /// <param name="other"></param>
    private void OnTriggerStay(Collider other)
    {
        // Soap must be set first; hands in water without soap never start the timer.
        if (other.tag == "Hand" && hasSoap == true)
        {
            handsInWater = true;
        }
    }

    /// <summary>
    /// Called from the hands trigger when hands exit trigger
    /// </summary>
    /// <param name="other"></param>
    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Hand")
        {
            handsInWater = false;
        }
    }

    /// <summary>
    /// Event for hand wash trigger
    /// </summary>
    private void TriggerWashedHands()
    {
        onTriggerHandsWashed?.Invoke(this, EventArgs.Empty);
    }

}
