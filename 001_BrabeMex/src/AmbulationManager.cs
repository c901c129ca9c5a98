/*
 * Activates a completion object and logs the finished lesson once every segment in the list
 * reports correct; segments call in through the static instance set in Start.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class AmbulationManager : MonoBehaviour
{
    public static AmbulationManager instance;

    public List<AmbulationSegment> segments;

    public GameObject activateOnComplete;

    // Start is called before the first frame update
    void Start()
    {
        instance = this;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void CheckAllSegments()
    {
        // Any incorrect segment ends the check early; an empty list completes at once.
        foreach(AmbulationSegment segment in segments)
        {
            if(!segment.correct)
            {
                return;
            }
        }

        activateOnComplete.SetActive(true);
        
        LabReport.Instance.AddWithTimeStamp("Student completed the Wheelchair & Ambulation Devices Lesson!\n");
    }
}
