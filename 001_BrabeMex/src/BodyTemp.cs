using UnityEngine;
using TMPro;

// this is gonna work similarly to the pulse ox.

public class BodyTemp : MonoBehaviour
{
    public PatientHealth patientHealth;
    
    public float timerCountDown = 5f;

    // display patient body temperature
    private bool isThermometerPlaced = false;
    private float timerStart;
    
    // access texmesh through parent
    private TextMeshPro textbox;
    
    private PlacePointNetworked placePoint;
    

    void Start()
    {
        timerStart = timerCountDown;
        
        placePoint = GetComponent<PlacePointNetworked>();

    }

    void Update()
    {
        // start timer when the thermometer is placed
        if (isThermometerPlaced)
        {
            timerCountDown -= Time.deltaTime;
            
            // stop timer
            if(timerCountDown <= 0)
            {
                textbox.text = patientHealth.data.BodyTemperatureF;
                isThermometerPlaced = false;
            }

        }        

       
    }

    // if something is detected on the thermometer, start the timer.
    public void CheckTemp()
    {
        // The placed object's text is used, so the reading follows whichever thermometer is on the
        // point.
        isThermometerPlaced = true;

        // access the text mesh inside of the grabbable object
        Autohand.Grabbable grabbable = placePoint.GetPlacedObject();
        textbox = grabbable.GetComponentInChildren<TextMeshPro>();

    }

    // if something got removed on the thermometer, stop the timer.
    public void RemoveThermometer()
    {
        // Removing before time is up resets the wait, so a later placement starts the full count
        // again.
        isThermometerPlaced = false;
        timerCountDown = timerStart;
    }

}
