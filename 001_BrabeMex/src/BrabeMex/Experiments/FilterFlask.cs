/*
 * Snaps a flask's hose back to its connected pose whenever the hose is not on a place point. It
 * also keeps the place point the hose was last attached to as ConnectedWater.
 */
using UnityEngine;
using Autohand;

namespace BrabeMex.Experiments
{
    public class FilterFlask : MonoBehaviour, IPlacePointEvents
    {
        [SerializeField] private Transform hoseConnected, hoseGrabbable;
        
        public PlacePoint ConnectedWater;
        private Grabbable _hoseGrabComponent;

        private void Start()
        {
            if (!_hoseGrabComponent)
            {
                _hoseGrabComponent = hoseGrabbable.GetComponent<Grabbable>();
            }
            
            // Start snaps the hose once; SnapBack never reads its hand argument, so null is
            // passed.
            SnapBack(null, _hoseGrabComponent);
        }

        public void SnapBack(Hand h, Grabbable g)
        {
            // A hose sitting on a place point keeps its placed pose.
            if (!g || g.placePoint)
            {
                return;
            }
            
            hoseGrabbable.localPosition = hoseConnected.localPosition;
            // Sets the rotation to 90 degrees about the local z axis.
            hoseGrabbable.localEulerAngles = Vector3.forward * 90f;
        }
        

        public void AttachedToPlacePoint(Grabbable placedObject, PlacePoint placePoint) {
            if (placedObject == _hoseGrabComponent) {
                ConnectedWater = placePoint;
            }
        }

        public void RemovedFromPlacePoint(Grabbable removedObject, PlacePoint placePoint) {
            // Clears the link when any object leaves the stored place point, not only the hose.
            if (placePoint == ConnectedWater) {
                ConnectedWater = null;
            }
        }
    }
}
