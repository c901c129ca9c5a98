/*
 * Runs a timed guided breathing exercise. Breath starts a 60-second countdown and shows the canvas
 * and circle. While it runs, the inhale and exhale clips play back to back, and the circle grows
 * during inhale and shrinks during exhale until the timer reaches zero. Whenever the exercise is
 * not running, Update keeps the canvas and circle hidden and the start button shown.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class RespiratoryRate : MonoBehaviour
{
    /// <summary>
    /// Only the initial text uses the inspector value. Breath always restarts the countdown from
    /// 60.
    /// </summary>
    public float timerCountDown = 60;
    public TextMeshProUGUI text;
    public GameObject canvas;
    public AudioSource inhale;
    public AudioSource exhale;
    public float circleScale = 100;
    public GameObject circle;
    public TextMeshProUGUI circleText;
    public GameObject startButton;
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
        startButton.SetActive(true);
    }


    // Update is called once per frame
    void Update()
    {
        if (isBreathing)
        {
            timerCountDown -= Time.deltaTime;
            // "n2" shows two decimals, for example 59.98.
            text.text = timerCountDown.ToString("n2");
            // When neither clip is playing, starts the inhale and schedules the exhale to begin
            // after the inhale's full length.
            if (!inhale.isPlaying && !exhale.isPlaying)
            {
                inhale.Play();
                exhale.PlayDelayed(inhaleLength);
            }

            if (inhale.isPlaying)
            {
                // The scale grows from 1x to 2x circleScale over the inhale. Halfway through, with
                // circleScale 100, it is 150.
                circle.transform.localScale = new Vector3(1 + inhale.time / inhaleLength, 1 + inhale.time / inhaleLength, 1) * circleScale;
                circleText.text = "Breath In";

            }
            else if (exhale.isPlaying) {
                // Shrinks from 2x back to 1x circleScale over the exhale, mirroring the inhale.
                circle.transform.localScale = new Vector3(2 - exhale.time / exhaleLength, 2 - exhale.time / exhaleLength, 1) * circleScale;
                circleText.text = "Breath Out";

            }

            // On time up, the display is clamped to 0.00 and both sounds stop. The next frame's
            // else branch restores the start button.
            if (timerCountDown <= 0)
            {
                Debug.Log("Time up");
                //stop timer
                isBreathing = false;
                timerCountDown = 0;
                text.text = timerCountDown.ToString("n2");
                inhale.Stop();
                exhale.Stop();
            }
        }
        else
        {

            canvas.SetActive(false);
            circle.SetActive(false);
            startButton.SetActive(true);

        }
    }

    public void Breath()
    {
        //reset the timer
        isBreathing = true;
        timerCountDown = 60;
        canvas.SetActive(true);
        circle.SetActive(true);
        startButton.SetActive(false);

    }
}
