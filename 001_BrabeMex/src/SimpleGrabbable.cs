/*
 * While a controller hovers, adds an optional controller override to the avatar constraint. On
 * each controller movement it turns the override so it faces away from the controller on the
 * horizontal plane. Select and deselect only invoke their UnityEvents, and deselect and hover end
 * each remove the override.
 */
using UnityEngine;
using UnityEngine.Events;

public class SimpleGrabbable : SimpleMachine
{
    [SerializeField] private Transform controllerOverride;
    public Transform ControllerOverride => controllerOverride;

    internal override void OnHoverBegin(ControllerInfo cInfo)
    {
        cInfo.SendImpulse(0.7f, 0.02f);
        if (controllerOverride)
        {
            cInfo.AvatarConstraint.AddSource(controllerOverride);
        }
        // Position tracking is tied to hover, not selection, so it starts on hover and stops at
        // hover end.
        cInfo.FullPositionChanged.AddListener(OnPositionChange);
    }

    internal override void OnHoverEnd(ControllerInfo cInfo)
    {
        if (controllerOverride)
        {
            cInfo.AvatarConstraint.RemoveSource(ControllerOverride);
        }
        cInfo.FullPositionChanged.RemoveListener(OnPositionChange);
    }

    internal override void OnSelect(ControllerInfo cInfo)
    {
        OnSelectEvent?.Invoke();
    }

    internal override void OnDeselect(ControllerInfo cInfo)
    {
        if (controllerOverride)
        {
            cInfo.AvatarConstraint.RemoveSource(ControllerOverride);
        }

        OnDeselectEvent?.Invoke();
    }

    public UnityEvent OnSelectEvent;
    public UnityEvent OnDeselectEvent;

    private void OnPositionChange(InteractorInfo info)
    {
        if (controllerOverride)
        {
            var cInfo = info.Cast<ControllerInfo>();
            Quaternion rotation = Quaternion.LookRotation(
                Vector3.ProjectOnPlane((controllerOverride.position - cInfo.Transform.position).normalized, Vector3.up),
                Vector3.up
            );

            controllerOverride.rotation = rotation;
        }
    }
}
