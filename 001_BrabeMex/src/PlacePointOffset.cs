/*
 * Each time an object is placed on the linked PlacePoint, this lowers it 0.14 units in world
 * space.
 */
using Autohand;
using UnityEngine;

public class PlacePointOffset : MonoBehaviour
{
    public PlacePoint placePoint;

    /// <summary>
    /// Removing the handler in OnDisable keeps it from being attached twice when the component is
    /// enabled again.
    /// </summary>
    private void OnEnable()
    {
        placePoint.OnPlaceEvent += OnPlace;
    }
    private void OnDisable()
    {
        placePoint.OnPlaceEvent -= OnPlace;
    }

    public void OnPlace(PlacePoint point, Grabbable grab)
    {
        // For example, a placed object at y 1.00 moves to y 0.86.
        grab.transform.position = grab.transform.position - new Vector3(0, .14f, 0);
    }
}
