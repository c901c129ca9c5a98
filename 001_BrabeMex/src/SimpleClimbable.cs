/*
 * Moves the player rig opposite to the motion of a grabbing controller. On select it records the
 * controller's world position. On each position change it takes the previous position minus the
 * current one, masks that per component by Axis, scales it by this object's lossy scale and adds
 * the result to the rig position. For example, a hand moving 0.1 down with Axis (0,1,0) and unit
 * scale moves the rig 0.1 up. The controller override joins the avatar constraint on hover and
 * leaves it on hover end or release.
 */
using UnityEngine;
using UnityEngine.Events;

public class SimpleClimbable : SimpleMachine
{
    [SerializeField] private Transform controllerOverride;
    public Transform ControllerOverride => controllerOverride;
    public Vector3 Axis = Vector3.one;

    internal override void OnHoverBegin(ControllerInfo cInfo)
    {
        cInfo.SendImpulse(0.7f, 0.02f);
        cInfo.AvatarConstraint.AddSource(controllerOverride);
    }

    internal override void OnHoverEnd(ControllerInfo cInfo)
    {
        cInfo.AvatarConstraint.RemoveSource(ControllerOverride);
    }

    internal override void OnSelect(ControllerInfo cInfo)
    {
        cInfo.FullPositionChanged.AddListener(OnPositionChange);
        prevPos = LocalToLocal(cInfo.Transform);
        OnSelectEvent?.Invoke();
    }

    internal override void OnDeselect(ControllerInfo cInfo)
    {
        cInfo.AvatarConstraint.RemoveSource(ControllerOverride);
        cInfo.FullPositionChanged.RemoveListener(OnPositionChange);
        OnDeselectEvent?.Invoke();
    }

    public UnityEvent OnSelectEvent;
    public UnityEvent OnDeselectEvent;

    private Vector3 prevPos;

    private void OnPositionChange(InteractorInfo info)
    {
        var cInfo = info.Cast<ControllerInfo>();
        var y = LocalToLocal(cInfo.Transform);
        // Both branches negate y, so right and left hands move the rig alike.
        var distanceMoved = 
            Vector3.Scale(Vector3.Scale(prevPos +
                                        (cInfo.DeviceType == VRInputDeviceType.Right
                                            ? -y :
                                            -y), Axis), transform.lossyScale);
        var initPos = cInfo.PlayerRig.rig.position + distanceMoved;
        // The move is skipped when any component of the new position is NaN.
        if (!float.IsNaN(initPos.x) && !float.IsNaN(initPos.y)&&!float.IsNaN(initPos.z))
            cInfo.PlayerRig.rig.position = initPos;
        prevPos = LocalToLocal(cInfo.Transform);
    }

    private Vector3 LocalToLocal(Transform target) => target.transform.position;
}
