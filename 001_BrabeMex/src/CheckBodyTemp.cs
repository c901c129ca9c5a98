/*
 * Shows the patient's body temperature on a placed thermometer's text after it has stayed placed
 * for a set delay; removing it cancels the wait and rewinds the timer.
 */
using Autohand;
using TMPro;
using UnityEngine;

public class CheckBodyTemp : MonoBehaviour
{
    public PatientCondition patientCondition;
    public float timerCountDown = 5.0f;
    
    private bool isThermometerPlaced;
    private float timerStart;
    private TextMeshPro textbox;
    private PlacePointNetworked placePoint;
    
    // Start is called before the first frame update
    void Start()
    {
        timerStart = timerCountDown;
        placePoint = GetComponent<PlacePointNetworked>();
    }

    // Update is called once per frame
    void Update()
    {
        if (isThermometerPlaced)
        {
            timerCountDown -= Time.deltaTime;
            if (timerCountDown <= 0)
            {
                textbox.text = patientCondition.data.BodyTemperature;
                // The timer is not rewound here; RemoveThermometer does that before the next
                // reading.
                isThermometerPlaced = false;
            }
        }
    }
    
    public void CheckTemp()
    {
        isThermometerPlaced = true;
        Grabbable g = placePoint.GetPlacedObject();
        // The text is looked up on the placed object, so an object must already be placed when
        // CheckTemp runs.
        textbox = g.GetComponentInChildren<TextMeshPro>();
    }

    public void RemoveThermometer()
    {
        isThermometerPlaced = false;
        timerCountDown = timerStart;
    }
}
