/*
 * When an object is placed on this object's PlacePoint and carries a Nail component, calls its
 * ForceEnterWall with 0.1; other placed objects are ignored.
 */
using Autohand;
using UnityEngine;
using BrabeMex.CYSAVO.Carpentry;

public class CarpentryNailOnPlace : MonoBehaviour
{
    private PlacePoint placePoint;

    [SerializeField] private System.Action<Nail> onPlace;
    
    
    
    private void Awake()
    {
        placePoint = GetComponent<PlacePoint>();
    }

    private void OnEnable()
    {
        placePoint.OnPlaceEvent += NailOnPlace;
    }

    private void NailOnPlace(PlacePoint placePoint, Grabbable grabbable)
    {
        if (!grabbable.TryGetComponent<Nail>(out Nail nail)) return;
        nail.ForceEnterWall(0.1f);
    }
}
