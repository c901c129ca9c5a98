// Stands in for Autohand's OpenXR hand tracking (OpenXRAutoHandTracking, its grabber), the controller link base and
// AutoHandVRIK: no tracked hands here, so tracking stays inactive unless set (or, while enabled, the platform tracks the
// hand of the XRHandTrackingEvents beside it).
using UnityEngine;
using UnityEngine.XR.Hands;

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
        XRHandTrackingEvents events;

        void OnEnable()
        {
            events = GetComponent<XRHandTrackingEvents>();
            if (events == null) return;
            events.trackingChanged.AddListener(SetTracked);
            handTrackingActive = events.handIsTracked;
        }

        void OnDisable()
        {
            if (events == null) return;
            events.trackingChanged.RemoveListener(SetTracked);
            handTrackingActive = false;
        }

        void SetTracked(bool tracked) => handTrackingActive = tracked;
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
