// Stands in for Autohand's serializable UnityEvents (hand + grabbable, place point + grabbable).
using UnityEngine.Events;

namespace Autohand
{
    [System.Serializable] public class UnityHandGrabEvent : UnityEvent<Hand, Grabbable> { }
    [System.Serializable] public class UnityPlacePointEvent : UnityEvent<PlacePoint, Grabbable> { }
}
