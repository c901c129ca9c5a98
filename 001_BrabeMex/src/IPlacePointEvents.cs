/*
 * Callbacks for a Grabbable being attached to or removed from a PlacePoint.
 */
using Autohand;

public interface IPlacePointEvents
{
    public void AttachedToPlacePoint(Grabbable placedObj, PlacePoint placePoint);
    public void RemovedFromPlacePoint(Grabbable removedObj, PlacePoint placePoint);
}
