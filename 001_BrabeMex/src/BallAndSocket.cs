/*
 * Rotates this transform about settings.axis1 to follow a grabbing controller. It keeps a running
 * total of the angle turned, so it can pass a full turn, and clamps that total between MinAngle
 * and MaxAngle. Hovering pulses haptics and adds controllerOverride as a source on the avatar
 * constraint. Selecting subscribes OnOperate to the controller's position changes; each change
 * measures the controller's angle, rotates by the difference and sends a normalized output.
 * Deselecting unsubscribes and removes the constraint source.
 */
using SolreTix;
using UnityEngine;
using UnityEngine.Events;

public class BallAndSocket : SimpleMachine
{
    [SerializeField]
    private Transform controllerOverride;
    public Transform ControllerOverride => controllerOverride;
    public FloatEvent OnChanged;
    public BallAndSocketSettings settings;

    float restAngle1;
    private float normal;
    private float totalAngle1;

    internal override void Awake()
    {
        base.Awake();
        // restAngle1 is the starting angle between this object's reference direction and its
        // parent's, measured around the axis. Later controller angles are compared against it.
        restAngle1 = Vector3.SignedAngle(transform.ReferenceDirection(settings.axis1), transform.parent.ReferenceDirection(settings.axis1), transform.AxisDirection(settings.axis1));
    }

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
        cInfo.FullPositionChanged.AddListener(OnOperate);
        CalculateDeltaAndRotate(cInfo);
    }

    internal override void OnDeselect(ControllerInfo cInfo)
    {
        cInfo.FullPositionChanged.RemoveListener(OnOperate);
        cInfo.AvatarConstraint.RemoveSource(ControllerOverride);
    }

    /// <summary>
    /// If the new total would leave the range, the step shrinks to exactly what reaches the limit.
    /// For example, with a total of 530, a step of 20 and a max of 540, the total becomes 540 and
    /// only 10 degrees are applied.
    /// </summary>
    private void IncrementTotalAngle(float deltaAngle, float angleBetween)
    {
        float totalValue = totalAngle1 + deltaAngle;
        if (IsOutsideRange(totalValue))
        {
            ClampValue(ref totalValue);
            deltaAngle = totalValue - totalAngle1;
        }
        else if(IsOutsideRange(restAngle1 - angleBetween))
        {
            ClampValue(ref totalValue);
            deltaAngle = 0;
        }
        totalAngle1 = totalValue;
        // The step is divided by the number of active interactors, so with two hands each call
        // applies half.
        transform.rotation = Quaternion.AngleAxis(deltaAngle / activeInteractors.Count, transform.AxisDirection(settings.axis1)) * transform.rotation;
    }

    private void OnOperate(InteractorInfo info)
    {
        ControllerInfo cInfo = InteractionExtensions.Cast<ControllerInfo>(info);

        CalculateDeltaAndRotate(cInfo);
    }

    private void CalculateDeltaAndRotate(ControllerInfo cInfo)
    {
        CalculateAngle(out float angle);
        // DeltaAngle gives the shortest signed difference, from -180 to 180, between the
        // controller's angle and the current rotation (expressed as -total - rest). This stops
        // crossing ±180 from causing a 360-degree jump.
        float deltaAngle = Mathf.DeltaAngle(angle, -totalAngle1 - restAngle1);
        IncrementTotalAngle(deltaAngle, angle);
        normal = MathExtensions.NormalizeBetween(totalAngle1, settings.MinAngle, settings.MaxAngle);
        SendOutput(normal);

        void CalculateAngle(out float angle)
        {
            // The controller offset is projected onto the plane perpendicular to the axis, so only
            // motion around the axis counts.
            Vector3 direction = Vector3.ProjectOnPlane(cInfo.Transform.position - transform.position, transform.AxisDirection(settings.axis1));

           
            angle = Vector3.SignedAngle(direction, transform.parent.ReferenceDirection(settings.axis1), transform.AxisDirection(settings.axis1));
        }
    }



    private void ClampValue(ref float value)
    {
        value = Mathf.Clamp(value, settings.MinAngle, settings.MaxAngle);
    }

    private bool IsOutsideRange(float value)
    {
        return value < settings.MinAngle || value > settings.MaxAngle;
    }

    /// <summary>
    /// Optionally inverts the value, then optionally remaps 0..1 to -1..1. For example, 0.25
    /// inverted is 0.75, which becomes 0.5 as axis output. The haptic amplitude is the absolute
    /// value, so the centre of an axis output gives no pulse.
    /// </summary>
    public void SendOutput(float normal)
    {
        float value = normal;
        if (settings.InvertControl)
        {
            value = 1f - value;
        }
        if (settings.AxisOutput)
        {
            value = value * 2f - 1f;
        }

        if (settings.OutputHaptics)
        {
            foreach (InteractorInfo info in activeInteractors)
            {
                ControllerInfo cInfo = InteractionExtensions.Cast<ControllerInfo>(info);
                if (cInfo != null)
                {
                    cInfo.SendImpulse(Mathf.Abs(value), 0.04f);
                }
            }
        }

        OnChanged?.Invoke(value);
    }

}
