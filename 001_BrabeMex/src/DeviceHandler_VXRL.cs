/*
 * Turns the pen's front cluster button into one draw event per press and one undraw event per
 * release. When a device whose lowercased name matches connects, it also pins this object under
 * the avatar's seated offset.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR;

public class DeviceHandler_VXRL : DeviceHandler
{
    public UnityEvent DrawOccured;
    public UnityEvent UnDrawOccured;
    /// <summary>
    /// Holds the last reported state, so a held or idle button does not re-fire events on later
    /// calls.
    /// </summary>
    bool shouldDraw = false;
    [SerializeField] private Vector3 penOffset = Vector3.zero;
    void DrawChecker(MxInkHandler mxHandler)
    {
        if (mxHandler.CurrentState.cluster_front_value)
        {
            if (!shouldDraw)
            {
                DrawOccured.Invoke();
                shouldDraw = !shouldDraw;
            }
        }
        else
        {
            if (shouldDraw)
            {
                UnDrawOccured.Invoke();
                shouldDraw = !shouldDraw;
            }
        }
    }


    public override void DeviceConnected(InputDevice device)
    {
        base.DeviceConnected(device);
        if (device.name.ToLower().Contains("logitech"))
        {
            transform.parent = LocalPlayerManager.GetInstance.avatarController.seatedOffset;
            // penOffset starts at zero, so unless it is set the pen sits exactly at the seated
            // offset.
            transform.localPosition = penOffset;
            transform.localRotation = Quaternion.identity;
        }
    }
}
