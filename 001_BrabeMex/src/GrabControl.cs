/*
 * A grabbable control with two modes. While hovered, it steers the avatar's hand toward an
 * override point that is kept facing away from the controller. While selected, it forwards one
 * modifier button's press, release and analog value as its own events. Deselecting unhooks the
 * button and reports it released with value 0.
 */
using UnityEngine;
using UnityEngine.Events;

using static Control;

public class GrabControl : SimpleMachine
{
    [SerializeField] private Transform controllerOverride;

    public Type modifierControl = Type.PrimaryButton;

    public UnityEvent OnSelectEvent;
    public UnityEvent OnDeselectEvent;

    public UnityEvent OnModifyControlBegan;
    public FloatEvent OnModifyControlValueChanged;
    public UnityEvent OnModifyControlEnded;

    public Transform ControllerOverride => controllerOverride;

    internal override void OnHoverBegin(ControllerInfo cInfo)
    {
        cInfo.SendImpulse(0.7f, 0.02f);

        // Clears the constraint's sources first, so the override becomes the only target.
        cInfo.AvatarConstraint.ResetSources();
        cInfo.AvatarConstraint.AddSource(controllerOverride);
        cInfo.FullPositionChanged.AddListener(OnPositionChange);
    }

    internal override void OnHoverEnd(ControllerInfo cInfo)
    {
        cInfo.AvatarConstraint.RemoveSource(ControllerOverride);
        cInfo.FullPositionChanged.RemoveListener(OnPositionChange);
    }

    internal override void OnSelect(ControllerInfo cInfo)
    {
        OnSelectEvent?.Invoke();

        cInfo.ControlInfo(modifierControl).FullTriggerEngagedBegan.AddListener(OnTriggerBegan);
        cInfo.ControlInfo(modifierControl).TriggerValueChanged.AddListener(OnTriggerValueChanged);
        cInfo.ControlInfo(modifierControl).FullTriggerEngagedEnded.AddListener(OnTriggerEnded);
    }

    internal override void OnDeselect(ControllerInfo cInfo)
    {
        cInfo.AvatarConstraint.RemoveSource(ControllerOverride);

        OnDeselectEvent?.Invoke();

        cInfo.ControlInfo(modifierControl).FullTriggerEngagedBegan.RemoveListener(OnTriggerBegan);
        cInfo.ControlInfo(modifierControl).TriggerValueChanged.RemoveListener(OnTriggerValueChanged);
        cInfo.ControlInfo(modifierControl).FullTriggerEngagedEnded.RemoveListener(OnTriggerEnded);

        // Reports the modifier ended and zero after unhooking it, so listeners never stay in a
        // pressed state when the grab is dropped mid-press.
        OnTriggerEnded(cInfo);
        OnTriggerValueChanged(0);
    }

    private void OnPositionChange(InteractorInfo info)
    {
        ControllerInfo cInfo = info.Cast<ControllerInfo>();

        // Horizontal direction from the controller to the override. The vertical part is removed,
        // so the override only yaws, turning to face away from the controller.
        Quaternion rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane((controllerOverride.position - cInfo.Transform.position).normalized, Vector3.up), Vector3.up);

        controllerOverride.rotation = rotation;
    }

    private void OnTriggerBegan(InteractorInfo info)
    {
        OnModifyControlBegan?.Invoke();
    }

    private void OnTriggerEnded(InteractorInfo info)
    {
        OnModifyControlEnded?.Invoke();
    }

    private void OnTriggerValueChanged(float value)
    {
        OnModifyControlValueChanged?.Invoke(value);
    }
}
