// Stands in for Autohand's OpenXR hand tracking (OpenXRAutoHandTracking, its grabber), the controller link base and
// AutoHandVRIK: no tracked hands here, so tracking stays inactive unless set.
using UnityEngine;

namespace Autohand
{
    public class HandControllerLink : MonoBehaviour
    {
        public Hand hand;
    }

    // The OpenXR controller link of a hand (no controller is connected here).
    public class OpenXRHandControllerLink : HandControllerLink
    {
    }

    public class OpenXRAutoHandTracking : MonoBehaviour
    {
        public Hand hand;
        public HandControllerLink controllerLink;
        public bool handTrackingActive;
    }

    public class OpenXRAutoHandTrackingGrabber : MonoBehaviour
    {
        public OpenXRAutoHandTracking handTracker;
    }

    public class AutoHandVRIK : MonoBehaviour
    {
        public Hand leftHand, rightHand;
        public Transform leftTrackedController, rightTrackedController;
    }
}
