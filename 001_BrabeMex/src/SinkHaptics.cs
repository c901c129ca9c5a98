using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Times how long soaped hands stay in the sink. Once 20 s is reached, touching the paper towels
/// advances the lesson step.
/// </summary>
public class SinkHaptics : MonoBehaviour
{
    [SerializeField] private PaperTowels_TriggerEvent paperTowels_TriggerEvent;
    [SerializeField] private TextMeshProUGUI timerText;
    [SerializeField] private LessonSystem lessonSystem;
    [SerializeField] private int stepTriggerID;

    private float timerFloat;
    private int timerInt;
    private bool handsInWater; 
    private bool hasSoap;
    private bool timerHit;

    void Start()
    {
        paperTowels_TriggerEvent.onTriggerHandsDry += PaperTowels_onTriggerHandsDry;
    }
    
    void Update()
    {
        //Start the timer if the hands are in the water
        if(handsInWater){
            timerFloat += Time.deltaTime;
        }

        //If the hands are not in the water, reset the timer
        if(!handsInWater){
            // Taking the hands out resets to zero, so the 20 s must be continuous.
            timerFloat = 0f;
        }

        //Convert the timer to int
        timerInt = (int)(timerFloat % 60);
        timerText.text = ":" + timerInt.ToString();

        //If the time is 20 seconds or more, set the timerHit to true
        if(timerInt >= 20){
            // Latched and never cleared, so hands may leave the water after 20 s.
            timerHit = true;
        }
    }

    public void SetHasSoap()
    {
        hasSoap = true;
    }

    private void OnTriggerStay(Collider other)
    {
        // Only counts once hasSoap is set; Stay raises the flag again each physics step.
        if(other.tag == "Hand" && hasSoap)
        {
            handsInWater = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if(other.tag == "Hand")
        {
            // Any hand leaving clears the flag, even if the other hand is still inside.
            handsInWater = false;
        }
    }

    private void TriggerWashedHands()
    {
        lessonSystem.IncrementLessonStep(stepTriggerID);
    }

    public void DryHands()
    {
        // Drying before 20 s does nothing; a later towel touch is needed.
        if(timerHit)
        {
            TriggerWashedHands();
        }
    }

    private void PaperTowels_onTriggerHandsDry(object sender, EventArgs e)
    {
        DryHands();
    }
}
