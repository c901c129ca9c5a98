/*
 * Checks the object placed on this Autohand place point. A name matching this GameObject's marks
 * it correct and tints its child image green, otherwise red. It then asks the timeline tracker to
 * recheck all points.
 */
using UnityEngine;

public class GrabbableTracker : MonoBehaviour
{
    [SerializeField] private WatergateTimelineTracker tracker;
    private Autohand.PlacePoint placepoint;
    public bool correct;

    private void Start()
    {
        placepoint = GetComponent<Autohand.PlacePoint>();
    }

    public void TrackGrabbable()
    {
        if(placepoint.placedObject.name == gameObject.name)
        {
            placepoint.placedObject.gameObject.GetComponentInChildren<UnityEngine.UI.Image>().color = Color.green;
            correct = true;
        }
        else
        {
            placepoint.placedObject.gameObject.GetComponentInChildren<UnityEngine.UI.Image>().color = Color.red;
            correct = false;
        }

        tracker.CheckAllPlacepoints();
    }
}
