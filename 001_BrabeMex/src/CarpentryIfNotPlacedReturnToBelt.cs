/*
 * Sends a grabbable back to a tool-belt place point when it is released away from any place point.
 * Nearby points are tracked two ways: highlight events from the grabbable, and trigger contacts
 * with colliders that carry a place point component. On release, the object is placed on
 * toolBeltPlace only if both lists are empty.
 */
using System.Collections.Generic;
using Autohand;
using UnityEngine;

public class CarpentryIfNotPlacedReturnToBelt : MonoBehaviour
{
    private Grabbable mainGrab;
    [SerializeField] private DalmebexPlacePoint toolBeltPlace;
    private List<DalmebexPlacePoint> dalmebexPlacePoints = new List<DalmebexPlacePoint>();
    /// <summary>
    /// The same PlacePoint can be added once by a highlight and once by a trigger; each matching
    /// removal drops one entry, so the list stays non-empty until both have ended.
    /// </summary>
    private List<PlacePoint> placePoints = new List<PlacePoint>();


    private void Awake()
    {
        mainGrab = GetComponent<Grabbable>();
    }
    
    private void OnEnable()
    {
        mainGrab.OnReleaseEvent += OnGrabReleased;
        mainGrab.OnPlacePointHighlightEvent += OnPlacePointHighlight;
        mainGrab.OnPlacePointUnhighlightEvent += OnPlacePointUnhighlight;
    }
    
    private void OnDisable()
    {
        mainGrab.OnReleaseEvent -= OnGrabReleased;
        mainGrab.OnPlacePointHighlightEvent -= OnPlacePointHighlight;
        mainGrab.OnPlacePointUnhighlightEvent -= OnPlacePointUnhighlight;
    }

    private void OnPlacePointHighlight(PlacePoint place, Grabbable grab)
    {
        placePoints.Add(place);
    }

    private void OnPlacePointUnhighlight(PlacePoint place, Grabbable grab)
    {
        placePoints.Remove(place);
    }

    private void OnGrabReleased(Hand hand, Grabbable grab)
    {
        // If the object is released while any point is highlighted or touched, it is left for that
        // point to take.
        if (dalmebexPlacePoints.Count == 0 && placePoints.Count == 0)
        {
            toolBeltPlace.Place(mainGrab);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.TryGetComponent<DalmebexPlacePoint>(out DalmebexPlacePoint jpp))
        {
            dalmebexPlacePoints.Add(jpp);
        }
        

        if (other.TryGetComponent<PlacePoint>(out PlacePoint pp))
        {
            placePoints.Add(pp);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.TryGetComponent<DalmebexPlacePoint>(out DalmebexPlacePoint jpp))
        {
            dalmebexPlacePoints.Remove(jpp);
        }
        
        if (other.TryGetComponent<PlacePoint>(out PlacePoint pp))
        {
            placePoints.Remove(pp);
        }
    }
}
