/*
 * Lets a hand feel a simulated pulse: while a collider tagged Hand stays in the trigger, a light
 * and heartbeat sound mark each beat at the patient's rate and the hand gets a haptic pulse, while
 * a countdown runs. At zero the patient's pulse is recorded; leaving the trigger resets the
 * countdown, light and beat timer.
 */
using Autohand;
using NaughtyAttributes;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CheckPulse : MonoBehaviour
{
    public float timerCountDown = 10.0f;
    public float hapticDuration = 0.2f;
    public float hapticForce = 0.2f;
    public PatientCondition patientCondition;
    public TextMeshProUGUI text;
    public GameObject canvas;
    
    private float pulseSpeed;
    private float pulseTimer;
    private bool isColliding = false;
    private float timerStart;
    private float pulseRate;
    private Light pulseLight;
    private AudioSource heartbeat;

    // Start is called before the first frame update
    void Start()
    {
        timerStart = timerCountDown;
        text.text = timerCountDown.ToString();
        // Beats in a 10 second window: 72 bpm / 6 gives 12 beats, and 10 / 12 gives a pulseSpeed
        // of 0.83.
        pulseRate = patientCondition.data.PulseRate / 6f;
        pulseSpeed = timerCountDown / pulseRate;
        pulseLight = GetComponent<Light>();
        heartbeat = this.GetComponent<AudioSource>();
    }

    /// <summary>
    /// Only entry starts measuring; a hand still inside after the measurement ends must leave and
    /// re-enter.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Hand")
        {
            isColliding = true;
            canvas.SetActive(true);
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (isColliding)
        {
            if(other.tag == "Hand")
            {
                pulseTimer += Time.deltaTime;
                
                // In the last 0.2 seconds before a beat, the light goes off and the heartbeat
                // plays once, not again on every frame of that window.
                if (pulseTimer > pulseSpeed - 0.2f)
                {
                    pulseLight.enabled = false;
                    if (!heartbeat.isPlaying)
                    {
                        heartbeat.Play();
                    }
                }
    
                // Each beat resets the beat timer and toggles the light, which the window above
                // switched off, so it comes back on.
                if (pulseTimer > pulseSpeed)
                {
                    pulseTimer = 0;
                    pulseLight.enabled = !pulseLight.enabled;
                    if (other.tag == "Hand")
                    {
                        other.GetComponent<Hand>().PlayHapticVibration(
                        hapticDuration, 
                        hapticForce
                    );
                    }

                }

                // Counts down only during trigger stay; leaving restarts it from the start value.
                timerCountDown -= Time.deltaTime;
                text.text = timerCountDown.ToString("n2");

                // The measurement fires once, since clearing isColliding stops further stay
                // updates until re-entry.
                if (timerCountDown <= 0)
                {
                    patientCondition.MeasurePulse();
                    Debug.Log("Time up");
                    Debug.Log(pulseRate);
                    isColliding = false;
                }
            }
            
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if(other.tag == "Hand")
        {
            isColliding = false;
            timerCountDown = timerStart;
            pulseLight.enabled = true;
            pulseTimer = 0;
            canvas.SetActive(false);
        }
        
    }
}
