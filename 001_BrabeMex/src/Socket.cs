/*
 * While selected, rotates this object from the controller's angular velocity on every position
 * update and fires OnOperateHinge with 1.
 */
using UnityEngine;


public class Socket : SimpleMachine
{
    public FloatEvent OnOperateHinge;

    public float sensitivity;
    public bool InvertControl;

    internal override void Awake()
    {
        base.Awake();
    }

    internal override void OnHoverBegin(ControllerInfo cInfo)
    {
        cInfo.SendImpulse(.7f, 0.02f);
    }

    internal override void OnSelect(ControllerInfo cInfo)
    {
        // Added on select and removed on deselect, so rotation only follows a grabbing controller.
        cInfo.FullPositionChanged.AddListener(OnOperate);
    }

    internal override void OnDeselect(ControllerInfo cInfo)
    {
        cInfo.FullPositionChanged.RemoveListener(OnOperate);
    }

    void OnOperate(InteractorInfo info)
    {
        var cInfo = info.Cast<ControllerInfo>();
        var angularVelocity = new Vector3(cInfo.AngularVelocity.x, cInfo.AngularVelocity.y, 0);

        // Scales the turn with distance; a controller 0.5 m away gives 1.5.
        var distanceFactor = 1 + (cInfo.Transform.position - transform.position).magnitude;

        angularVelocity *= distanceFactor;

        // Adds the scaled x and y to the local Euler angles, then also rotates in world space by
        // the unscaled x and y.
        transform.localEulerAngles += angularVelocity;
        transform.Rotate(Vector3.right, cInfo.AngularVelocity.x, Space.World);
        transform.Rotate(Vector3.up, cInfo.AngularVelocity.y, Space.World);

        OnOperateHinge?.Invoke(1);
    }
}
