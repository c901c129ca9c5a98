using Autohand;
using Autohand.Demo;
using UnityEngine;

/// <summary>
/// The rig's short-form distance grab, driven by a hand's controller: holding the point button
/// aims the distance grabber, pressing the select button while aiming grabs what it points at,
/// and letting go of the point button stops aiming.
/// </summary>
public class XRHandPointGrabLinkModified : MonoBehaviour
{
    public HandDistanceGrabber pointGrab;
    public XRHandControllerLink link;
    public CommonButton pointInput = CommonButton.primaryTouch;
    public CommonButton selectInput = CommonButton.triggerButton;

    private bool pointing, selecting;

    private void Update()
    {
        if (pointGrab == null || link == null)
            return;

        bool point = link.ButtonPressed(pointInput);
        if (point && !pointing)
            pointGrab.StartPointing();
        else if (!point && pointing)
            pointGrab.StopPointing();
        pointing = point;

        bool select = link.ButtonPressed(selectInput);
        if (select && !selecting && pointing)
            pointGrab.SelectTarget();
        selecting = select;
    }

    private void OnDisable()
    {
        if (pointing && pointGrab != null)
            pointGrab.StopPointing();
        pointing = selecting = false;
    }
}
