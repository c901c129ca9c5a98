/*
 * Links an Autohand PlacePoint to WearableGoggles. Listeners are added on enable and removed on
 * disable. A placed grabbable that has WearableGoggles is told to Wear this point and remembered;
 * on removal, the goggles are released only if they match the ones remembered.
 */
using Autohand;
using UnityEngine;

public class WearableGogglesPlacePoint : MonoBehaviour
{
    private PlacePoint placePoint;
    private WearableGoggles goggles;

    private void Awake()
    {
        placePoint = GetComponent<PlacePoint>();
    }

    private void OnEnable()
    {
        placePoint = GetComponent<PlacePoint>();
        placePoint.OnPlace.AddListener(Place);
        placePoint.OnRemove.AddListener(Remove);
    }

    private void OnDisable()
    {
        placePoint.OnPlace.RemoveListener(Place);
        placePoint.OnRemove.RemoveListener(Remove);
    }

    private void Place(PlacePoint placePoint, Grabbable grabbable)
    {
        if (!grabbable.TryGetComponent(out WearableGoggles wearableGoggles))
        {
            return;
        }
        
        wearableGoggles.Wear(this);
        // Recorded even when Wear ignores the call because the goggles are already on another
        // point; the later Remove(this) is then ignored by the goggles as well.
        goggles = wearableGoggles;
    }
    
    private void Remove(PlacePoint placePoint, Grabbable grabbable)
    {
        if (goggles == null)
        {
            return;
        }
        
        if (!grabbable.TryGetComponent(out WearableGoggles wearableGoggles))
        {
            return;
        }

        // A different pair of goggles leaving this point must not clear the pair recorded here.
        if (goggles != wearableGoggles)
        {
            return;
        }
        
        wearableGoggles.Remove(this);
        goggles = null;
    }
}
