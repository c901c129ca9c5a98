/*
 * Turns a hinged wheel with VR controllers. While a controller hovers, a child transform placed
 * overrideLength from the hub in the wheel's plane is added as a source of the controller's
 * AvatarConstraint. Selecting subscribes OnOperate to the controller's position changes. Each
 * change then turns the wheel by the angle the controller swept around the axis, split across
 * active interactors and held within ±MaxAngle, and publishes a value through OnOperateWheel. With
 * no active interactor, OnDrive eases that value back toward zero.
 */
using System.Collections.Generic;
using System.Linq;
using SolreTix;
using UnityEngine;
using UnityEngine.Events;
using Vector3 = UnityEngine.Vector3;

[RequireComponent(typeof(HingeJoint))]
public class Wheel : SimpleMachine
{
    public MathAxis axis;
    private HingeJoint hinge;
    public FloatEvent OnOperateWheel;
    public float sensitivity;
    public bool InvertControl;
    private float normal;
    public float velocityLimit = float.PositiveInfinity;
    public float angularVelocityLimit = float.PositiveInfinity;
    public float MaxAngle = 540f;
    
    /// <summary>
    /// Last angle of each selecting controller around the axis; OnOperate turns the wheel by the
    /// change from this value.
    /// </summary>
    Dictionary<InteractorInfo, float> StoredAngles = new Dictionary<InteractorInfo, float>();
    /// <summary>
    /// One override transform per controller, created on first hover and reused afterwards.
    /// </summary>
    private Dictionary<InteractorInfo, Transform> StoredTransforms = new Dictionary<InteractorInfo, Transform>();
    private float startingValue;
    private float wheelCorrection = 0.2f;

    private float hapticpoint;
    private float restAngle;
    private float totalAngle;
    private float prevTick;
    private float prevDist;
    private Vector3 prevProjection;

    public float overrideLength = 0.2f;
    public LineRenderer debugLine;
    public LineRenderer debugLine2;
    public LineRenderer debugLine3;
    internal override void Awake()
    {
        base.Awake();
        hinge = GetComponent<HingeJoint>();
        restAngle = Vector3.Scale(transform.localEulerAngles, hinge.axis).magnitude;
        hoverCycle.ContinousEvent.AddListener(OnHoverContinue);
    }

    /// <summary>
    /// Selecting controllers are skipped, so only the override transforms of controllers that are
    /// just hovering are re-aimed each frame.
    /// </summary>
    private void OnHoverContinue(MachineInfo info)
    {
        foreach (var wheelInteractor in interactors)
        {
            if (activeInteractors.Contains(wheelInteractor))
            {
                continue;
            }
            ControllerInfo cInfo = wheelInteractor.Cast<ControllerInfo>();
            if (cInfo == null)
            {
                continue;
            }

            if (!StoredTransforms.ContainsKey(wheelInteractor))
            {
                continue;
            }
            
            var cInfoInWheelSpace = Vector3.ProjectOnPlane(cInfo.Transform.position-transform.position , transform.AxisDirection(axis));
            var override_t = StoredTransforms[cInfo];
            override_t.position = transform.position + cInfoInWheelSpace.normalized * overrideLength;
            override_t.position = new Vector3(override_t.position.x, override_t.position.y - 0.05f ,override_t.position.z);
            override_t.rotation = Quaternion.LookRotation(-transform.parent.up,
                cInfo.DeviceType == VRInputDeviceType.Right ? Vector3.Cross(cInfoInWheelSpace, (transform.parent.up)) : -Vector3.Cross(cInfoInWheelSpace, (transform.parent.up)));
        }
    }

    internal override void OnHoverBegin(ControllerInfo cInfo)
    {
        cInfo.SendImpulse(0.7f, 0.02f);
        Vector3 controllerPos = Vector3.ProjectOnPlane(cInfo.Transform.position-transform.position, transform.AxisDirection(axis));
        if (!StoredTransforms.ContainsKey(cInfo))
        {
            GameObject newTransform = new GameObject("ControllerOverride");
            Transform t = newTransform.transform;
            t.parent = transform;
            StoredTransforms.Add(cInfo,t);
        }
        Transform override_t = StoredTransforms[cInfo];
        override_t.position = transform.position + controllerPos.normalized * overrideLength;
        
        Debug.DrawLine(override_t.position,transform.position,Color.red,5f);
        cInfo.AvatarConstraint.AddSource(override_t);
        cInfo.AvatarConstraint.rotateLeft = true;
    }

    internal override void OnHoverEnd(ControllerInfo info)
    {
        ControllerInfo cInfo = info.Cast<ControllerInfo>();
        if (cInfo!=null &&  StoredTransforms.TryGetValue(info, out Transform t))
        {
            cInfo.AvatarConstraint.RemoveSource(t);
        }
        cInfo.AvatarConstraint.rotateLeft = false;
    }

    internal override void OnSelect(ControllerInfo cInfo)
    {
        cInfo.FullPositionChanged.AddListener(OnOperate);
        // The starting angle is stored so the first OnOperate measures only movement made after
        // selection.
        float firstPosition = Vector3.SignedAngle(Vector3.ProjectOnPlane(cInfo.Transform.position-transform.position,transform.AxisDirection(axis)), transform.parent.ReferenceDirection(axis),transform.AxisDirection(axis));
        if (!StoredAngles.ContainsKey( cInfo))
        {
            StoredAngles.Add( cInfo, firstPosition);
        }
        else
        {
            StoredAngles[cInfo] = firstPosition;
        }
    }
    

    public float TotalAngle
    {
        get => totalAngle;
    }

    internal override void OnDeselect(ControllerInfo cInfo)
    {
        cInfo.FullPositionChanged.RemoveListener(OnOperate);
        if (StoredTransforms.TryGetValue(cInfo, out Transform t))
        {
            Transform ovT = StoredTransforms[cInfo];
            // The override source stays while the controller still hovers; OnHoverEnd removes it
            // later.
            if (!interactors.Contains(cInfo))
            {
                cInfo.AvatarConstraint.RemoveSource(ovT);
            }
        }

        // Releasing pushes the rigidbody at the controller's position with 500 times the
        // controller velocity.
        GetComponent<Rigidbody>().AddForceAtPosition(cInfo.Velocity*500f,cInfo.Transform.position);
        cInfo.AvatarConstraint.rotateLeft = false;
    }

    //Every update for each Selection we have
    void OnOperate(InteractorInfo info)
    {
        ControllerInfo cInfo = info.Cast<ControllerInfo>();
        Vector3 projection = Vector3.ProjectOnPlane(cInfo.Transform.position - transform.position,
            transform.AxisDirection(axis));
        float currentAngle =
            Vector3.SignedAngle(
                projection,
                transform.parent.ReferenceDirection(axis),
                transform.AxisDirection(axis));
       
        // Mathf.DeltaAngle gives the stored angle minus the current one, wrapped to ±180, so
        // crossing the seam adds no jump. Example: stored 170 and current -170 give -20, not 340.
        float deltaAngle = Mathf.DeltaAngle(currentAngle, StoredAngles[info]); 
        float newAngle = totalAngle + deltaAngle;
        // At the limit only the remainder up to MaxAngle is applied. Example: MaxAngle 540,
        // totalAngle 530 and delta 20 give newAngle 540 and an applied delta of 10.
        if (Mathf.Abs(newAngle) > MaxAngle)
        {
            newAngle = Mathf.Clamp(newAngle, -MaxAngle, MaxAngle);
            StoredTransforms[info].RotateAround(transform.position, transform.AxisDirection(axis),
                deltaAngle / activeInteractors.Count);
            deltaAngle = newAngle - totalAngle;
        }

        totalAngle = newAngle;
        // Each controller's call applies its delta divided by the number of active interactors.
        transform.rotation =
            Quaternion.AngleAxis(deltaAngle / activeInteractors.Count, transform.AxisDirection(axis)) * transform.rotation;  //wheel moves
        StoredAngles[info] = currentAngle;
        
        // A haptic pulse fires each time the total moves more than 15 degrees from the last pulse.
        if (Mathf.Abs(prevTick - totalAngle) > 15)
        {
            cInfo.SendImpulse(1f, 0.02f);
            prevTick = totalAngle;
        }
        
        // Example: if NormalizeBetween returns 0.75, the published value is 0.5. Resetting
        // absolute and t makes OnDrive start its return from this value.
        normal = totalAngle.NormalizeBetween(MaxAngle) * 2 - 1;
        OnOperateWheel?.Invoke(normal);
        absolute = normal;
        t = 0f;

        prevProjection = projection;
    }

    private float absolute = 0;
    private float t = 0f;

    /// <summary>
    /// Runs only while nobody holds the wheel and t has not passed 1.
    /// </summary>
    public void OnDrive(float driveValue)
    {
        if (activeInteractors.Count > 0 || t > 1f)
        {
            return;
        }

        float result = Mathf.Lerp(absolute, 0, t);

        totalAngle = result * MaxAngle;
        transform.localEulerAngles = totalAngle * hinge.axis;
        OnOperateWheel?.Invoke(result);
        // Example: driveValue 1 at 0.02 s frames adds 0.004 per call, so about 250 calls reach 1.
        // A driveValue of 0 holds the wheel in place.
        t = Mathf.Abs(driveValue) * wheelCorrection * Time.deltaTime + t;
    }
    
    /// <summary>
    /// Sets the angle from an external value, restarts the return with t at 0, and publishes the
    /// value as given.
    /// </summary>
    public void SetSteerValueAngle(float value)
    {
        totalAngle = value.NormalizeBetween(-MaxAngle, MaxAngle);
        transform.localEulerAngles = totalAngle * hinge.axis;
        absolute = value.Sheer();
        t = 0f;
        OnOperateWheel?.Invoke(value);
        
    }

}
