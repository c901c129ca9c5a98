/*
 * Gives code that receives an interactor's info access to a Controller's controls, avatar, pose
 * hooks and selection flags. Each member reads or writes through the stored Controller on every
 * access instead of keeping copies. The avatar pose calls forward to ControllerAvatar's
 * key-guarded methods.
 */
using System.Collections;
using UnityEngine;

public class ControllerInfo : TrackedDeviceInfo
{
    internal Controller interactor;

    /// <summary>
    /// Both the local field and the base field refer to the same object, cast with as, so an
    /// interactor that is not a Controller leaves the local field null.
    /// </summary>
    public ControllerInfo(Interactor interactor) : base (interactor)
    {
        this.interactor = interactor as Controller;
        base.interactor = interactor as TrackedDevice;
    }


    public ControllerConstraint AvatarConstraint => interactor.Avatar.constraint;

    public bool SetAvatarPose(AvatarPose pose, Object key) {
        return interactor.Avatar.SetAvatarPose(pose, key);
    }

    public bool ResetAvatarPose(Object key) {
        return interactor.Avatar.SafeResetAvatarPose(key);
    }

    public ControlInfo Trigger => interactor.Trigger.info;
    public ControlInfo Grip => interactor.Grip.info;
    public ControlInfo PrimaryButton => interactor.PrimaryButton.info;
    public ControlInfo SecondaryButton => interactor.SecondaryButton.info;
    public ControlInfo JoystickClick => interactor.JoystickClick.info;
    public ControlInfo VerticalJoystick => interactor.VerticalJoystick.info;
    public ControlInfo HorizontalJoystick => interactor.HorizontalJoystick.info;

    public void StartCouroutine(IEnumerator enumerator)
    {
        interactor.StartCoroutine(enumerator);
    }

    public void StartCouroutine(Coroutine routine)
    {
        interactor.StopCoroutine(routine);
    }

    /// <summary>
    /// Any unknown type falls through to null.
    /// </summary>
    public ControlInfo ControlInfo(Control.Type type)
    {
        switch (type) {
            case (Control.Type.Trigger):
                return Trigger;
            case  (Control.Type.Grip):
                return Grip;
            case  (Control.Type.PrimaryButton):
                return PrimaryButton;
            case  (Control.Type.SecondaryButton):
                return SecondaryButton;
            case  (Control.Type.HorizontalJoystick):
                return HorizontalJoystick;
            case  (Control.Type.VerticalJoystick):
                return VerticalJoystick;
            case  (Control.Type.JoystickClick):
                return JoystickClick;
            default:
                return null;
        }
    }

    /// <summary>
    /// Looks up the Rigidbody again on every access.
    /// </summary>
    public Rigidbody RB
    {
        get
        {
            return interactor.gameObject.GetComponent<Rigidbody>();
        }
    }
    /// <summary>
    /// True only when the joystick and both face buttons are all in Standby, meaning the thumb
    /// rests on none of them.
    /// </summary>
    public bool IsThumbsUp => (JoystickClick.State == Control.Status.Standby && PrimaryButton.State == Control.Status.Standby && SecondaryButton.State == Control.Status.Standby);
    public bool IsPointing => (Trigger.State == Control.Status.Standby);

    public void SendImpulse(float amplitude, float duration){
        // Does nothing while the controller has captured no rumble device.
        interactor.Device?.SendImpulse(amplitude, duration);
    }

    public bool Selecting
    {
        get
        {
            return interactor.Selecting;
        }
        // Registers or unregisters the controller as a UI select blocker, using the Capabilities
        // copied in SetRegister, before storing the flag.
        set{
            if (value) {
                interactor.Capabilities.UISelect.RegisterBlocker(interactor);
            }
            else
            {
                interactor.Capabilities.UISelect.UnregisterBlocker(interactor);
            }
            interactor.Selecting = value;
        }
    }

    public bool SelectingPreventsMovement{
        set => interactor.SelectingPreventsMovement = value;
        get => interactor.SelectingPreventsMovement;
    }

    public VRInputDeviceType DeviceType => interactor.DeviceType;
    public PlayerRig PlayerRig => interactor.playerRig;

    public AudioSource AudioSrc => interactor.audioSource;
}
