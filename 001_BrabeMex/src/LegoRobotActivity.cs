/*
 * Steps a brick building activity and its slideshow forward. IncrementFirstBuild takes the object
 * placed on the starting place point as the current robot, disables and hides that point, and
 * turns on the robot's place point child. Each IncrementBuild advances the slideshow and, given a
 * next object, swaps the current robot for it. CompletePuzzle shows the remote controller and
 * advances once more.
 */
using UnityEngine;
using Autohand;
using RTLTMPro;

public class LegoRobotActivity : MonoBehaviour
{
    [SerializeField]
    PlacePoint originalPlacepoint;

    [SerializeField]
    SlideshowUI slideshowUI;

    [SerializeField]
    GameObject remoteController;

    /// <summary>
    /// Counts builds shown so far; it is 0 until IncrementFirstBuild runs.
    /// </summary>
    private int buildIndex = 0;
    [SerializeField]
    Breadboard motorBreadboard;

    private GameObject currentRobotPrefab;

    public void IncrementFirstBuild()
    {
        // Something must already be placed on the starting place point when this runs.
        currentRobotPrefab = originalPlacepoint.GetPlacedObject().gameObject;
        
        buildIndex += 1;
       originalPlacepoint.enabled = false;
       originalPlacepoint.GetComponent<MeshRenderer>().enabled = false;
        slideshowUI.IncrementIndex(true);
        ActivateFirstBrickPlacepoint();
        
    }

    public void IncrementBuild(GameObject nextObj)
    {
        // buildIndex is 1 only right after the first build, so the starting place point object is
        // deactivated on the next step.
        if(buildIndex == 1)
        {
            originalPlacepoint.gameObject.SetActive(false);
        }

        slideshowUI.IncrementIndex(true);

        // A null nextObj still advances the slideshow but leaves the robot and buildIndex
        // unchanged.
        if(nextObj != null)
        {
            if(currentRobotPrefab)
            {
                currentRobotPrefab.SetActive(false);
            }
            nextObj.SetActive(true);
            currentRobotPrefab = nextObj;
            buildIndex += 1;
        }
        

    }

    public void ActivateFirstBrickPlacepoint()
    {
        // Every direct child named exactly Placepoint is activated, not just the first.
        for(int i = 0; i <= currentRobotPrefab.transform.childCount - 1; i++)
        {
            if(currentRobotPrefab.transform.GetChild(i).name == "Placepoint")
            {
                currentRobotPrefab.transform.GetChild(i).gameObject.SetActive(true);
            } 
        }

    }
    //finishes the puzzle and needs to enable the remote control
    public void CompletePuzzle()
    {
        remoteController.SetActive(true);
        slideshowUI.IncrementIndex(true);
        
    }
}
