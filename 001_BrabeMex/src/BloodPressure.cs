using TMPro;
using UnityEngine;

/// <summary>
/// Models a falling cuff gauge: the countdown drops at countdownSpeed, the heartbeat sound starts
/// at the systolic value and stops at the diastolic value.
/// </summary>
public class BloodPressure : MonoBehaviour
{
    public PatientHealth patientHealth;
    public TextMeshProUGUI text;
    
    public float timerCountDown = 180f;
    public float countdownSpeed = 2f;
    public float countDownEnd = 60f;
    
    private bool isColliding = false;
    private bool systolicRecorded = false;
    private bool diastolicRecorded = false;
    private float timerStart;

    private AudioSource heartbeat;

    void Start()
    {
        timerStart = timerCountDown;
        text.text = timerCountDown.ToString();

        heartbeat = GetComponent<AudioSource>();
    }

    public void CheckBloodPressure()
    {
        isColliding = true;
    }

    void Update()
    {
        if (isColliding)
        {
            // With the defaults of 180 and 2, the gauge reaches a systolic of 120 after 30
            // seconds.
            timerCountDown -= Time.deltaTime * countdownSpeed;
            text.text = timerCountDown.ToString("n2");
            // The end value only stops the count once both readings are taken, so a diastolic
            // below countDownEnd is still reached.
            if (timerCountDown <= countDownEnd && systolicRecorded && diastolicRecorded) // stop once both values are recorded and the end time is reached
            {
                Debug.Log("Time up");
                timerCountDown = countDownEnd;
                text.text = timerCountDown.ToString("n2");
                isColliding = false;
            }
            // stop the heartbeat once the countdown reaches the diastolic pressure
            else if (timerCountDown <= patientHealth.data.DiastolicArterialPressure && heartbeat.isPlaying && systolicRecorded)
            {
                heartbeat.Stop();
                heartbeat.loop = false;
                Debug.Log("Bottom: " + patientHealth.data.DiastolicArterialPressure); //Diastolic record
                diastolicRecorded = true;
                Debug.Log(patientHealth.data.BloodPressure); // display the blood pressure rate after diastolic value has been recorded.
            }
            // setting the max volume limit. Determining when the heartbeat should start beating
            else if (timerCountDown <= patientHealth.data.SystolicArterialPressure && !heartbeat.isPlaying && !systolicRecorded)
            {
                heartbeat.loop = true;
                heartbeat.Play(); // play the heartbeat sound
                Debug.Log("Top: " + patientHealth.data.SystolicArterialPressure); //Systolic record
                systolicRecorded = true;
            }
        }
    }

    public void ResetBloodPressure()
    {
        Debug.Log("Reset");
        isColliding = false;
        timerCountDown = timerStart;
        heartbeat.Stop();
        heartbeat.loop = false;
        systolicRecorded = false;
        diastolicRecorded = false;
    }
}
