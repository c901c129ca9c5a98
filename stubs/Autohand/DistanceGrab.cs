// Stands in for Autohand's distance grabbing (HandDistanceGrabber, DistanceGrabbable): no rays are cast here, so
// pointing selects nothing by itself.
using UnityEngine;

namespace Autohand
{
    public class HandDistanceGrabber : MonoBehaviour
    {
        public Hand primaryHand, secondaryHand;
        public LayerMask layers;
        public float maxRange = 5f;
        public bool pointing { get; private set; }

        public void StartPointing() => pointing = true;

        public void StopPointing() => pointing = false;

        public void SelectTarget() { }
    }

    public class DistanceGrabbable : MonoBehaviour
    {
        public bool instantPull;
        public DistanceGrabType grabType = DistanceGrabType.Velocity;
        public UnityHandGrabEvent StartSelecting = new UnityHandGrabEvent();
    }
}
