using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

//this script controls the spirometry machine in the respiratory system lesson
public class SpirometryTest : MonoBehaviour
{
    //Moving objects
    public GameObject piston;               //Piston       
    /// <summary>
    /// Moves toward the indicatorPoints entry matching the current test, then back to point 0.
    /// </summary>
    public GameObject indicator;            //Pressure Meter       
    /// <summary>
    /// Only ever moves toward markerPoints[1], so it keeps its furthest position between tests.
    /// </summary>
    public GameObject marker;              //Indicator
    
    //Lists containing piston movement markers
    public List<GameObject> pistonPoints;       //Vertical movement markers
    /// <summary>
    /// Must have the same count as pistonPoints, because both are indexed by currentTest.
    /// </summary>
    public List<GameObject> indicatorPoints;    //Pressure meter markers
    public List<GameObject> markerPoints;       //Marker movement markers

    //System Events
    public UnityEvent firstInhale;
    public UnityEvent firstExhale;
   
    //voice acting
    public AudioSource inhaleSource;
    public AudioSource exhaleSource;

    //Hold SpirometryTest count
    public TextMeshProUGUI testText;

    //Movement speed parameters
    public float speed = 0.1f;
    public float indicatorSpeed = 1f;
    
    //Hold Coordinate postion
    private GameObject pistonTarget;
    private GameObject indicatorTarget;

    //Hold whether or not a test is currently being performed
    private bool testing;
    //Hold whether or not the test is being returned
    private bool testReturn;
    //Determine if the user is do to lesson testing or if this is their first time with the lesson
    public bool firstTest;
    
    //Tracker for which step in the process the test is at
    private int currentTest;
    
    // Start is called before the first frame update
    void Start()
    {
        testing = false;
        testReturn = false;
    }

    //Move the marker and the meter closer to peak flow rate
    void Update()
    {
        //Only run when a user is performing a SpirometryTest
        if (testing)
        {
            //if target point has been reached and return has not been triggered
            if (Vector3.Distance(piston.transform.position, pistonTarget.transform.position) < 0.001f && !testReturn)
            {
                //start return to point 0
                pistonTarget = pistonPoints[0];
                // Once the piston reaches its peak, the piston and indicator head back to point 0.
                // The 0.001 distance stands in for exact equality, which float positions rarely
                // reach.
                indicatorTarget = indicatorPoints[0];
                testReturn = true;
            }
            //if target point has been reached and return has been triggered
            else if (Vector3.Distance(piston.transform.position, pistonTarget.transform.position) < 0.001f && testReturn)
            {
                //the test has been done so we can stop testing
                testing = false;
            }

            //Move the piston, indicator, and maker towards their intended target
            piston.transform.position = Vector3.MoveTowards(piston.transform.position, pistonTarget.transform.position, Time.deltaTime * speed);
            // The indicator has its own speed, so it can arrive before or after the piston.
            indicator.transform.position = Vector3.MoveTowards(indicator.transform.position, indicatorTarget.transform.position, Time.deltaTime * indicatorSpeed);
            // The marker is reset to point 0 only on test 1, so later tests carry on from where it
            // stopped.
            marker.transform.position = Vector3.MoveTowards(marker.transform.position, markerPoints[1].transform.position, Time.deltaTime * speed);
        }

    }

    //when the spiromentry testing button is pressed
    public void SpirometryTesting()
    {
        //if the total projected tests wont be exceeded inccrement currentTest || Else restart testing
        if(currentTest + 1 < pistonPoints.Count)
        {
            // Index 0 is the rest position, so tests run from 1 to Count-1. With 4 piston points
            // that is tests 1, 2 and 3, then back to 1.
            currentTest += 1;
        }
        else
        {
            currentTest = 1;
        }
        
        //Reset the piston and indicator to 0
        piston.transform.position = pistonPoints[0].transform.position;
        // Resets to rest before new targets are chosen, so each test starts from point 0 even if
        // the previous one was still moving.
        indicator.transform.position = indicatorPoints[0].transform.position;
        //Reset metter to peak expiratory flow point
        if(currentTest == 1)
        {
            marker.transform.position = markerPoints[0].transform.position; 
        }

        //Determine targets for the piston and indicator based on test number
        pistonTarget = pistonPoints[currentTest];
        // currentTest is always between 1 and Count-1 here, so these indexes stay in range as long
        // as both lists have the same length.
        indicatorTarget = indicatorPoints[currentTest];

        //Waits 2 seconds waits to start test, allows for inhale exhale voice acting
        StartCoroutine(Wait2Seconds());
    }

    //Delay testing for voice over
    public IEnumerator Wait2Seconds()
    {
        //update the test amount
        testText.text = "Test " + currentTest + "/" + (pistonPoints.Count - 1);
        //if first time invoke the inhale event
        if(currentTest == 1 && firstTest)
        {
            // The guided inhale and exhale events fire only on test 1 while firstTest is still
            // set.
            firstInhale.Invoke();
        }

        //is plataying the inhale audio
        inhaleSource.Play();

        //weight for 2 seconds
        yield return new WaitForSeconds(2f);
        
        //after the wait, play the exhale audio
        if(currentTest == 1 && firstTest)
        {
            firstExhale.Invoke();
            // Cleared after the exhale event, so the guided events play only once per session.
            firstTest = false;
        }
        
        exhaleSource.Play();

        //activate testing with inhale and exhale
        testing = true;
        // Clearing testReturn here makes the next Update run the outward leg first.
        testReturn = false;
    }
}
