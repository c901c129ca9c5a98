/*
 * Simulates a distance sensor on a trigger collider, and Toggle flips ready. While ready, an
 * entering object is recorded, its distance measured, the green LED lit and turnedOn set. While
 * something is detected, Update refreshes the distance and the display text each frame. An exit
 * clears the detection, shows OFF, and lights the red LED if turnedOn is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;

public class UltrasonicSensor : MonoBehaviour
{
    private GameObject gameObjectDetected;
    [SerializeField] private float objectDistance;
    public bool ready = false;
    public bool turnedOn = false;
    [SerializeField] private bool objectDetected = false;
    [SerializeField] private Text displayText;
    [SerializeField] private Renderer greenLED;
    [SerializeField] private Renderer redLED;
    [SerializeField] private Material green;
    [SerializeField] private Material red;
    [SerializeField] private Material clear;

    public void Toggle()
    {
        ready = (ready) ? false : true;
    }



    // Update is called once per frame
    void Update()
    {
        if (objectDetected)
        {
            SetDistance();
            SetLCD();
        }
    }

    void SetDistance()
    {
        float distance = Vector3.Distance(transform.position, gameObjectDetected.transform.position);
        // Truncates the distance to three decimals: 1.23456 becomes Floor(1234.56) / 1000 = 1.234.
        objectDistance = Mathf.Floor(distance * 1000) / 1000;
    }

    void SetLCD()
    {
        displayText.text = objectDistance.ToString();
    }
    void LEDon() 
    {
        greenLED.material = green;
        redLED.material = clear;
    }
    void LEDoff()
    {
        greenLED.material = clear;
        redLED.material = red;
    }

    /// <summary>
    /// Only the latest entering object is tracked; a new entry replaces the previous one.
    /// </summary>
    public void OnTriggerEnter(Collider other)
    {
        if (ready)
        {
            objectDetected = true;
            gameObjectDetected = other.gameObject;
            objectDistance = Vector3.Distance(transform.position, gameObjectDetected.transform.position);
            LEDon();
            Debug.Log("Object detected within sensor range : " + gameObjectDetected.name);
            turnedOn = true;
        }
    }

    /// <summary>
    /// Takes no collider, so any object leaving clears the detection, and it runs even when ready
    /// is false.
    /// </summary>
    public void OnTriggerExit()
    {
        objectDetected = false;
        objectDistance = 0;
        gameObjectDetected = null;
        displayText.text = "OFF";
        if (turnedOn)
        {
            LEDoff();
        }
    }
}
