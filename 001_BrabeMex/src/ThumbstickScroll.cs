/*
 * Scrolls a UI scrollbar with the vertical axis of one hand's thumbstick, chosen by
 * thumbstickSide. Update calls CheckForScroll every frame. On frames without scrolling it also
 * saves the player's turn settings. The right-stick branch zeroes turning while it scrolls and
 * puts the saved values back once the stick returns inside the dead zone.
 */
using UnityEngine;
using UnityEngine.UI;
using Autohand;
using Autohand.Demo;
using UnityEngine.XR;

public class ThumbstickScroll : MonoBehaviour
{
    [SerializeField] ThumbstickSide thumbstickSide;
    [SerializeField] Scrollbar scrollBar;
    [SerializeField] AutoHandPlayer player;
    public XRHandControllerLink rightHandControllerLink;
    public XRHandControllerLink leftHandControllerLink;


    /// <summary>
    /// Last axis reading, which the left branch compares against to decide whether to scroll.
    /// </summary>
    float currentThumbstickValue;
    float prePlayerSmoothTurnSpeed;
    float prePlayerSnapTurnAngle;
    bool isScrolling;

    /// <summary>
    /// The turn settings are sampled after CheckForScroll, only on frames without scrolling, so a
    /// zeroed value written while scrolling is never what gets restored.
    /// </summary>
    void Update()
    {
        CheckForScroll();
        if (!isScrolling)
        {
            prePlayerSmoothTurnSpeed = player.smoothTurnSpeed;
            prePlayerSnapTurnAngle = player.snapTurnAngle;
        }
    }

    void CheckForScroll()
    {
        if (thumbstickSide == ThumbstickSide.Right)
        {
            if (rightHandControllerLink.Devices().Count > 0)
            {
                // Only the first device the link reports is read; with no device, nothing happens
                // that frame.
                rightHandControllerLink.Devices()[0].TryGetFeatureValue(XRHandControllerLink.GetCommon2DAxis(Common2DAxis.primaryAxis), out Vector2 axisValue);


                // Any push beyond 0.4 in either direction always scrolls.
                if (axisValue.y > 0.4f || axisValue.y < -0.4f)
                {
                    isScrolling = true;
                    player.snapTurnAngle = 0;
                    player.smoothTurnSpeed = 0;
                    // The rate scales with frame time: a y of 0.5 at a deltaTime of 0.02 adds 0.01
                    // to the value.
                    scrollBar.value += axisValue.y * Time.deltaTime;
                }
                else
                {
                    // Restores the turn values saved from the last frame without scrolling.
                    isScrolling = false;
                    player.snapTurnAngle = prePlayerSnapTurnAngle;
                    player.smoothTurnSpeed = prePlayerSmoothTurnSpeed;
                }

                currentThumbstickValue = axisValue.y;
            }
        }
        else if (leftHandControllerLink.Devices().Count > 0)
        {
            leftHandControllerLink.Devices()[0].TryGetFeatureValue(XRHandControllerLink.GetCommon2DAxis(Common2DAxis.primaryAxis), out Vector2 axisValue);

            // The left stick has no dead zone and leaves turning alone; it scrolls only on frames
            // whose reading differs from the previous frame's.
            if (axisValue.y != currentThumbstickValue)
            {
                scrollBar.value += axisValue.y * Time.deltaTime;
            }

            currentThumbstickValue = axisValue.y;

        }
    }
}
