// Stands in for UnityEngine.InputSystem.XR's XR devices (XRController, XRControllerWithRumble): no hand controller until a host adds one (InputSystem.AddDevice).
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.XR
{
    public class XRController : InputDevice
    {
        public XRController()
        {
            new ButtonControl("gripPressed", this);
            new AxisControl("grip", this);
        }
        // Stand-in: a host sets which added controller is which hand.
        public static XRController leftHand { get; set; }
        public static XRController rightHand { get; set; }
        protected internal override void OnRemoved() { if (leftHand == this) leftHand = null; if (rightHand == this) rightHand = null; }
    }

    public class XRControllerWithRumble : XRController
    {
        public float lastImpulseAmplitude { get; private set; }
        public float lastImpulseDuration { get; private set; }
        public void SendImpulse(float amplitude, float duration) { lastImpulseAmplitude = amplitude; lastImpulseDuration = duration; }
    }
}
