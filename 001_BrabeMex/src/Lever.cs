/*
 * A hinged lever for the SolreTix SimpleMachine interaction. Hover adds the lever's controller
 * override as a source on the avatar constraint and sends a short haptic pulse. Select joins the
 * controller's rigidbody to the lever with a HingeJoint and listens to its position updates. Each
 * update reads the lever's angle about the hinge axis, rescales it between the hinge limits,
 * drives haptics from it, and raises OnOperateHinge. Deselect removes the listener, the joint and
 * the constraint source.
 */
using SolreTix;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(HingeJoint))]
public class Lever : SimpleMachine
{
    [SerializeField]
    private Transform controllerOverride;
    public Transform ControllerOverride {get { return controllerOverride; } }
    private HingeJoint hinge;
    public FloatEvent OnOperateHinge;
    public float sensitivity;
    public bool InvertControl;
    private float prevNormal;
    private float normal;
    private float restAngle;
    private float lastValid;
    internal override void Awake()
    {
        base.Awake();
        hinge = GetComponent<HingeJoint>();
        // Euler angles masked by the hinge axis components, then taken as a magnitude, so the
        // result is never negative: axis (1,0,0) with local x at 30 gives 30.
        restAngle = new Vector3(transform.localEulerAngles.x * hinge.axis.x, transform.localEulerAngles.y * hinge.axis.y, transform.localEulerAngles.z * hinge.axis.z).magnitude;    
    }
    internal override void OnHoverBegin(ControllerInfo cInfo)
    {
        cInfo.AvatarConstraint.AddSource(ControllerOverride);
        cInfo.SendImpulse(0.7f,0.02f);
    }
    internal override void OnSelect(ControllerInfo cInfo)
    {
        cInfo.FullPositionChanged.AddListener(OnOperate);
        HingeJoint hj = cInfo.RB.gameObject.AddComponent<HingeJoint>();
        hj.axis = Vector3.one;
        hj.breakForce = float.PositiveInfinity;
        hj.breakTorque = float.PositiveInfinity;
        hj.connectedBody = this.GetComponent<Rigidbody>();
    }
    internal override void OnDeselect(ControllerInfo cInfo)
    {
        cInfo.FullPositionChanged.RemoveListener(OnOperate);
        HingeJoint hj = cInfo.RB.gameObject.GetComponent<HingeJoint>();
        if(hj)
        {
            hj.connectedBody = null;
            Destroy(hj);
        }
        cInfo.AvatarConstraint.RemoveSource(ControllerOverride);
    }
    internal override void OnHoverEnd(ControllerInfo cInfo)
    {
        cInfo.AvatarConstraint.RemoveSource(ControllerOverride);
    }
    private void OnOperate(InteractorInfo info)
    {
        ControllerInfo cInfo = info.Cast<ControllerInfo>();
        float rawEulerLever = new Vector3(transform.localEulerAngles.x * hinge.axis.x, transform.localEulerAngles.y * hinge.axis.y, transform.localEulerAngles.z * hinge.axis.z).magnitude;
        // Signed shortest difference from the rest angle, in -180 to 180.
        float deltaEuler = Mathf.DeltaAngle(restAngle, rawEulerLever);
        prevNormal = normal;
        // The *2-1 maps 0 to -1, 0.5 to 0 and 1 to 1.
        normal = MathExtensions.NormalizeBetween(deltaEuler, hinge.limits.min, hinge.limits.max) * 2f - 1f;
        // Vibration grows with distance from the middle, up to 0.5 at either end.
        cInfo.SendImpulse(Mathf.Clamp01(Mathf.Abs(normal)) * 0.5f,0.02f);

        float change = Mathf.Abs(normal - prevNormal);
        // Only a change above zero and below sensitivity is passed on, so an unmoved lever or a
        // large jump in one update raises no event. The value is negated unless InvertControl is
        // set.
        if(sensitivity > change && change >0)
        {
            OnOperateHinge?.Invoke(InvertControl ? normal: -normal);
            lastValid = normal;
        }

        if(sensitivity > change  && change > 0)
        OnOperateHinge?.Invoke(InvertControl ? lastValid : -lastValid);
    }
}
