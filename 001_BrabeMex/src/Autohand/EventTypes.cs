/*
 * Delegate signatures for hand and player events such as grabs, collisions, trigger areas and
 * place points, each passing the objects involved.
 */
using UnityEngine;


namespace Autohand {
    public delegate void HandGrabEvent(Hand hand, Grabbable grabbable);
    public delegate void CollisionEvent(GameObject from);
    public delegate void HandEvent(Hand hand);
    public delegate void HandAreaEvent(Hand hand, HandTriggerAreaEvents area);
    public delegate void HandGameObjectEvent(Hand hand, GameObject other);
    public delegate void PlacePointEvent(PlacePoint point, Grabbable grabbable);
    public delegate void AutoHandPlayerEvent(AutoHandPlayer player);
}
