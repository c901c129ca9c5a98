// Stands in for Autohand's XR controller links (Autohand.Demo): no controller is connected here, so no button is
// pressed and every axis reads zero.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace Autohand.Demo
{
    public class OpenXRHandControllerLink : HandControllerLink { }

    public class XRHandControllerLink : HandControllerLink
    {
        public CommonButton grabButton = CommonButton.triggerButton;
        public CommonButton squeezeButton = CommonButton.gripButton;

        public bool ButtonPressed(CommonButton button) => false;

        public float GetAxis(CommonAxis axis) => 0f;

        public Vector2 GetAxis2D(Common2DAxis axis) => Vector2.zero;

        // The XR devices at this hand's node (none are connected here).
        public List<InputDevice> Devices()
        {
            var devices = new List<InputDevice>();
            InputDevices.GetDevicesAtXRNode(hand != null && hand.left ? XRNode.LeftHand : XRNode.RightHand, devices);
            return devices;
        }

        public static InputFeatureUsage<bool> GetCommonButton(CommonButton button) => new InputFeatureUsage<bool>(Usage(button.ToString()));

        public static InputFeatureUsage<float> GetCommonAxis(CommonAxis axis) => new InputFeatureUsage<float>(Usage(axis.ToString()));

        public static InputFeatureUsage<Vector2> GetCommon2DAxis(Common2DAxis axis) => new InputFeatureUsage<Vector2>(Usage(axis.ToString()));

        // The XR usage name of a common input: gripButton is "GripButton", primaryAxis is "Primary2DAxis".
        static string Usage(string name)
        {
            if (name.EndsWith("Axis") && !name.Contains("2D")) name = name.Replace("Axis", "2DAxis");
            return char.ToUpperInvariant(name[0]) + name.Substring(1);
        }
    }

    public class XRHandPlayerControllerLink : MonoBehaviour
    {
        public XRHandControllerLink moveController, turnController;
        public Common2DAxis moveAxis = Common2DAxis.primaryAxis;
        public Common2DAxis turnAxis = Common2DAxis.primaryAxis;
    }

    public class XRHandPointGrabLink : MonoBehaviour
    {
        public XRHandControllerLink link;
    }

    public class Smasher : MonoBehaviour { }

    public class Smash : MonoBehaviour { }
}
