/*
 * Simulates a manual blood pressure reading: while measuring, a gauge value counts down from its
 * start value. The heartbeat sound starts when the value passes the patient's systolic pressure
 * and stops when it passes the diastolic pressure, at which point the patient's reading is
 * recorded. ResetBloodPressure restores the start state for another attempt.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.VXRLTranslationSystem;

public class CheckBloodPressure : MonoBehaviour
{
    public float timerCountDown = 180;
    public PatientCondition patientCondition;
    public TextMeshProUGUI text;
    public GameObject canvas;
    public float countdownSpeed = 2f;
    public float countDownEnd = 60;
    private bool isColliding = false;
    private bool systolicRecorded = false;

    private bool diastolicRecorded = false;
    private float timerStart;
    private AudioSource heartbeat;

    // Start is called before the first frame update
    void Start()
    {
        timerStart = timerCountDown;
        text.text = timerCountDown.ToString();
        heartbeat = this.GetComponent<AudioSource>();
    }
    

    // Update is called once per frame
    void Update()
    {

        if (isColliding)
        {
            // At the default speed of 2 the value falls 2 units per second, so from 180 it reaches
            // a systolic of 120 after 30 s.
            timerCountDown -= Time.deltaTime * countdownSpeed;
            text.text = timerCountDown.ToString("n2");


            // The branches are checked in order: stop only after both pressures were recorded,
            // then diastolic, which needs systolic first, then systolic.
            if (timerCountDown <= countDownEnd && systolicRecorded && diastolicRecorded)
            {
                Debug.Log("Time up");
                // Clamped to the end value so the display does not show the last frame's overshoot
                // below it.
                timerCountDown = countDownEnd;
                text.text = timerCountDown.ToString("n2");
                isColliding = false;
            }
            else if (timerCountDown <= patientCondition.data.DiastolicArterialPressure && heartbeat.isPlaying && systolicRecorded)
            {
                heartbeat.Stop();
                heartbeat.loop = false;
                Debug.Log("Bottom: " + patientCondition.data.DiastolicArterialPressure.ToString());
                diastolicRecorded = true;
                patientCondition.MeasureBloodPressure();

                Debug.Log(patientCondition.data.BloodPressure);
            }
            else if (timerCountDown <= patientCondition.data.SystolicArterialPressure && !heartbeat.isPlaying && !systolicRecorded)
            {
                heartbeat.loop = true;
                heartbeat.Play();
                Debug.Log("Top: " + patientCondition.data.SystolicArterialPressure.ToString());

                systolicRecorded = true;
            }
        }
        
        
    }

    public void ResetBloodPressure()
    {
        Debug.Log("Reset");
            isColliding = false;
            timerCountDown = timerStart;
            canvas.SetActive(false);
            heartbeat.Stop();
            heartbeat.loop = false;
            systolicRecorded = false;
            diastolicRecorded = false;
    }

    public void StartMeasureBloodPressure()
    {
        isColliding = true;
        canvas.SetActive(true);
    }
}
