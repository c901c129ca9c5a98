/*
 * A three-position lever whose state runs -1, 0, 1 and back, one step per completed grab. While it
 * is hovered, the controller's trigger tilts the lever partway toward its middle through
 * FloatValue. Leaving or releasing starts a coroutine that eases that tilt back to zero. Each step
 * raises the event for the new position and OnChanged with the state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using static Control;
using SolreTix;

/// <summary>
/// UnityEvent carrying a bool, marked serializable so it can be set up in the inspector.
/// </summary>
[System.Serializable]
public class BoolEvent : UnityEvent<bool> { }

public class GrabToggle : SimpleMachine
{
    [SerializeField] private Transform controllerOverride;
    /// <summary>
    /// Step added on the next toggle; it is flipped at 1 and -1 so the state bounces between the
    /// ends.
    /// </summary>
    int direction = 1;
    [SerializeField] private float minAngle;
    [SerializeField] private float maxAngle;
    float angleScale = 0;
    int value = 0;

    public IntEvent OnChanged;

    public UnityEvent OnEvent;
    public UnityEvent MidEvent;
    public UnityEvent OffEvent;

    public FloatEvent OnChangedFloat;

    public MathAxis axis;

    /// <summary>
    /// At -1 the lever rests at maxAngle, at 1 it rests at minAngle, and at 0 it is always at the
    /// midpoint. A trigger value of 1 moves an end position halfway to the midpoint: with minAngle
    /// 0 and maxAngle 40 at state 1, the angle is 0 at rest and 20 fully pulled.
    /// </summary>
    public float FloatValue { get { return angleScale; } set { angleScale = value; if (this.value == -1) { var angle = Mathf.Lerp(minAngle, maxAngle, (1 - (angleScale * .5f))); transform.localEulerAngles = MathExtensions.EulersAngles(axis) * angle; } else if (this.value == 0) { var angle = Mathf.Lerp(maxAngle, minAngle, .5f); transform.localEulerAngles = MathExtensions.EulersAngles(axis) * angle; } else { var angle = Mathf.Lerp(maxAngle, minAngle, (1 - (angleScale * .5f))); transform.localEulerAngles = MathExtensions.EulersAngles(axis) * angle; } } }

    public Transform ControllerOverride => controllerOverride;

    Coroutine equilibrateRoutine;

    internal override void OnHoverBegin(ControllerInfo cInfo)
    {
        cInfo.SendImpulse(0.7f, 0.02f);
        cInfo.ControlInfo(controlType).TriggerValueChanged.AddListener(ValueChanged);
        cInfo.AvatarConstraint.AddSource(controllerOverride);
    }

    internal override void OnHoverEnd(ControllerInfo cInfo)
    {
        cInfo.AvatarConstraint.RemoveSource(ControllerOverride);
        cInfo.ControlInfo(controlType).TriggerValueChanged.RemoveListener(ValueChanged);
        BeginEqualibrate();
    }

    internal override void OnSelect(ControllerInfo cInfo)
    {
        cInfo.SendImpulse(0.7f, 0.02f);
        cInfo.ControlInfo(controlType).TriggerValueChanged.RemoveListener(ValueChanged);
    }

    internal override void OnDeselect(ControllerInfo cInfo)
    {
        cInfo.AvatarConstraint.RemoveSource(ControllerOverride);
        // Toggles only if the controller is still hovering when released, so letting go away from
        // the lever changes nothing.
        if (isHover)
            ToggleValue(cInfo);

        BeginEqualibrate();
    }

    /// <summary>
    /// Starting from 0 with direction 1, successive toggles give 1 (OnEvent), 0 (MidEvent), -1
    /// (OffEvent), then 0 and 1 again.
    /// </summary>
    public void ToggleValue(ControllerInfo cInfo)
    {
        value += direction;
        cInfo.SendImpulse(0.7f, 0.02f);

        if (value == 1)
        {
            OnEvent?.Invoke();
            direction = -1;
        }
        else if (value == 0)
        {
            MidEvent?.Invoke();
        }
        else if (value == -1)
        {
            OffEvent?.Invoke();
            direction = 1;
        }

        OnChanged?.Invoke(value);
    }

    public void ValueChanged(float v)
    {
        FloatValue = v;
    }

    public void HardSetValue(int value)
    {
        // Direction is only updated at the ends; from the middle the next toggle continues in the old
        // direction.
        this.value = value;
        if (value == 1)
            direction = -1;
        else if (value == -1)
            direction = 1;
        ValueChanged(0);
    }

    private void BeginEqualibrate()
    {
        if (equilibrateRoutine != null)
            StopCoroutine(equilibrateRoutine);

        equilibrateRoutine = StartCoroutine(Equilibrate());
    }

    private IEnumerator Equilibrate()
    {
        // Drops 0.1 per frame, clamped at 0, so a full tilt of 1 settles in about ten frames.
        while (FloatValue > 0)
        {
            FloatValue = Mathf.Clamp01(FloatValue - .1f);
            yield return null;
        }
    }
}
