using System.Collections.Generic;
using AbxrLib.Runtime.Core;
using AbxrLib.Runtime.Services.Activity;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// This class is the script that goes on each location for placing the organ, this script is meant to serve as a way to
/// check if the correct organ is placed in the correct location on the schematic. There is also a UnityEvent set up
/// so that you the dev can add in functions for each correct location if something needs to happen after a correct place
/// </summary>
public class OrganPlacementCheck : MonoBehaviour
{
    /// <summary>
    /// List of all organs
    /// </summary>
    public List<GameObject> organs;
    /// <summary>
    /// Organ Data of the one you are to place here
    /// </summary>
    public OrganData organData;

    /// <summary>
    /// Holds the first correct organ; once set, later placements are ignored.
    /// </summary>
    private GameObject matchingOrgan;

    public AudioSource correctOrganSound;

    public UnityEvent complete;     //Lesson complete

    private PlacePointNetworked placePoint;

    // Start is called before the first frame update
    void Start()
    {
        placePoint = GetComponent<PlacePointNetworked>();
    }

    /// <summary>
    /// Function that checks every wheter every organ on the list has been plaed yet. This should never be used unless
    /// you specifically need to check if every organ has been placed, else use the individual OrganPlacementChecks.
    /// </summary>
    public void CheckAllOrgansPlaced()
    {
        foreach(GameObject organ in organs)
        {
            if(organ.GetComponent<OrganCardData>().isPlaced == false)
            {
                return;
            }
        }

        complete?.Invoke();
    }

    public void EnterOrgan()
    {
        // Checks by OrganData reference, not by name, so two assets with equal fields still
        // differ.
        if (matchingOrgan == null)
        {
            var organObject = placePoint.GetPlacedObject();
            if (organObject.gameObject.GetComponent<OrganCardData>().data == organData)
            {
                matchingOrgan = organObject.gameObject;
                organObject.gameObject.GetComponent<OrganCardData>().isPlaced = true;

                Debug.Log(matchingOrgan.name);
                LabReport.Instance.AddWithTimeStamp("Student correctly placed " + matchingOrgan.name + "\n");

                correctOrganSound.Play();
            }
        }
    }

    public void FlipOrganNegative()
    {
        // Negative X scale mirrors the placed organ for the opposite side.
        placePoint.GetPlacedObject().gameObject.transform.localScale = new Vector3(-1, 1, 1);
    }

    public void FlipOrganPositive()
    {
        placePoint.GetPlacedObject().gameObject.transform.localScale = new Vector3(1, 1, 1);
    }

    public void ActivateCollidersTrigger()
    {
        var components = placePoint.GetPlacedObject().GetComponents<Collider>();
        foreach (var colliderComp in components)
        {
            // Despite the name, this disables every collider on the placed object.
            colliderComp.enabled = false;

        }
    }
}
