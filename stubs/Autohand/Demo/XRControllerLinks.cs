// Stands in for Autohand's XR controller links (Autohand.Demo): no controller is connected here, so no button is
// pressed and every axis reads zero.
using UnityEngine;

namespace Autohand.Demo
{
    public class XRHandControllerLink : HandControllerLink
    {
        public CommonButton grabButton = CommonButton.triggerButton;
        public CommonButton squeezeButton = CommonButton.gripButton;

        public bool ButtonPressed(CommonButton button) => false;

        public float GetAxis(CommonAxis axis) => 0f;

        public Vector2 GetAxis2D(Common2DAxis axis) => Vector2.zero;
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
