/*
 * Runs a 60-second breathing exercise: inhale and exhale clips play back to back in a loop while a
 * circle grows and shrinks and its label switches between translated breathe-in and breathe-out
 * prompts. When time runs out it records the patient's respiration rate and stops the sounds.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.VXRLTranslationSystem;


public class CheckBreathing : MonoBehaviour
{
    public float timerCountDown = 60;
    public PatientCondition patientCondition;
    public TextMeshProUGUI text;
    public GameObject canvas;
    public AudioSource inhale;
    public AudioSource exhale;
    public GameObject circle;
    public TextMeshProUGUI circleText;
    private bool isBreathing;
    private float inhaleLength;
    private float exhaleLength;

    // Start is called before the first frame update
    void Start()
    {
        text.text = timerCountDown.ToString();
        inhaleLength = inhale.clip.length;
        exhaleLength = exhale.clip.length;
        Debug.Log("Inhale length: " + inhaleLength.ToString());
        Debug.Log("Exhale length: " + exhaleLength.ToString());
        isBreathing = false;
        canvas.SetActive(false);
        circle.SetActive(false);

    }

    // Update is called once per frame
    void Update()
    {
        if (isBreathing)
        {
            timerCountDown -= Time.deltaTime;
            text.text = timerCountDown.ToString("n2");

            if (!inhale.isPlaying && !exhale.isPlaying)
            {
                inhale.Play();
                // Exhale is scheduled to start when inhale ends, so a new pair starts only once
                // both have finished.
                exhale.PlayDelayed(inhaleLength);
            }

            
            if (inhale.isPlaying)
            {
                // Scale grows from 1 to 2 over the inhale, e.g. halfway through a 4 s clip gives
                // 1.5.
                circle.transform.localScale = new Vector3(1f + inhale.time / inhaleLength, 1f + inhale.time / inhaleLength, 1);
                VXRLTranslationHandler.Translate(circleText, "cysavo_healthsci_breath_in");
                
            }
            else if (exhale.isPlaying)
            {
                // Shrinks from 2 back to 1 over the exhale, mirroring the inhale.
                circle.transform.localScale = new Vector3(2f -(exhale.time / exhaleLength), 2f - (exhale.time / exhaleLength), 1);
                VXRLTranslationHandler.Translate(circleText, "cysavo_healthsci_breath_out");
            }


            if (timerCountDown <= 0)
            {
                patientCondition.MeasureRespirationRate();
                Debug.Log("Time up");
                isBreathing = false;
                timerCountDown = 0;
                text.text = timerCountDown.ToString("n2");
                
                inhale.Stop();
                exhale.Stop();
            }
        }
    }

    public void Breath()
    {
        isBreathing = true;
        // Each call restarts the full 60 seconds regardless of the field's current value.
        timerCountDown = 60;
        canvas.SetActive(true);
        circle.SetActive(true);
    }
}
