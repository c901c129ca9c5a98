using UnityEngine;
using TMPro;

/// <summary>
/// Flashes a light, plays a sound and gives a haptic pulse at the patient's pulse rate while a hand
/// stays in the trigger.
/// </summary>
public class PulseRate : MonoBehaviour
{

    public PatientHealth patientHealth;
    
    public TextMeshProUGUI text;
    
    public GameObject canvas;

    public float timerCountDown = 10f; // maximum time for how long this thing will take to read the Heart Rate.
    public float hapticDuration = 0.2f; 
    public float hapticForce = 0.2f;
    
    private float pulseSpeed; 
    
    private float pulseTimer; 
    
    private bool isColliding = false;

    private float timerStart;
    
    private float pulseRate; // beats in 10 seconds
   
    private Light pulseLight;
    
    private AudioSource heartbeat;
    

    void Start()
    {
        timerStart = timerCountDown;
        text.text = timerCountDown.ToString();
        
        // Converts beats per minute to beats in ten seconds, for example 72 / 6 = 12.
        pulseRate = patientHealth.data.PulseRate / 6; // divide the pulse rate by 6 to get the beats in 10 seconds.

        pulseSpeed = timerCountDown / pulseRate; // pulse speed will be the seconds between beats: 10 divided by the beats in 10 seconds;

        pulseLight = GetComponent<Light>();

        heartbeat = GetComponent<AudioSource>();
    }

    void OnTriggerEnter(Collider other)
    {
        
        if(other.tag == "Hand")
        {
            isColliding = true;
            canvas.SetActive(true);
        }

    }

    // make delay between the light and the heartbeat
    void OnTriggerStay(Collider other)
    {
        
        if (isColliding == true && other.tag == "Hand")
        {
            pulseTimer += Time.deltaTime;
            
            // play the audio source and set the light to false 0.2 seconds BEFORE the timer resets. This way, the pressure
            // plays out before the light comes back on.

            if (pulseTimer > pulseSpeed - 0.2f)
            {
                pulseLight.enabled = false;
                if (!heartbeat.isPlaying)
                {
                    heartbeat.Play();
                }
            }

            if (pulseTimer > pulseSpeed) 
            {
                pulseTimer = 0;
                // The light was switched off just above, so this toggle turns it back on.
                pulseLight.enabled = !pulseLight.enabled;
                if(other.tag == "Hand") 
                {
                    other.GetComponent<Autohand.Hand>().PlayHapticVibration(hapticDuration, hapticForce); // the pressure is the end of the heartbeat.
                }
            }
            
            timerCountDown -= Time.deltaTime;
            text.text = timerCountDown.ToString("n2"); // got it to put in into 2 decimal places.

            if(timerCountDown <= 0) // time up when the countdown reaches 0
            {
                Debug.Log("Time up");
                Debug.Log(pulseRate);
                // Time up stops the pulse until the hand leaves and enters again, which also
                // resets the count.
                isColliding = false;
            }

        }
    }

    void OnTriggerExit(Collider other)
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
