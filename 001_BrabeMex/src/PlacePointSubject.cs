using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on a placeable object: the DalmebexPlacePoints it belongs on, and the one that holds it now
/// (set by the place point when it places or lets go of this object).
/// </summary>
public class PlacePointSubject : MonoBehaviour
{
    public List<DalmebexPlacePoint> acceptedPlaces = new List<DalmebexPlacePoint>();

    public DalmebexPlacePoint currentPlace;
}
