/*
 * Turns one XR hand controller's Input System actions into per-control state and pose data for
 * interactions. SetRegister binds an ActionRegister once and follows its IsTracked action, which
 * turns the component's enabled flag on and off. OnEnable and OnDisable then attach or detach
 * every action handler, so handlers are live only while the component is enabled and a register
 * exists. The handlers move each Control through Standby, Primed and Engaged, store analog values
 * and call ProcessData, while the pose and velocity callbacks feed the TrackedDevice base. One
 * lazily created ControllerInfo is shared by the controls, the avatar and any Interactable that
 * the collider touches.
 */
using UnityEngine.InputSystem.XR;
using UnityEngine;
using UnityEngine.InputSystem;
using System;
using UnityEngine.XR;
using Omi.VXR;
using InputDevice = UnityEngine.XR.InputDevice;

public class Controller : TrackedDevice
{
    /// <summary>
    /// Seven Control objects, one per physical input, each given the shared ControllerInfo in
    /// Awake; the input handlers below write their State and Value.
    /// </summary>
    [SerializeField]
    private Control trigger = new Control();
    [SerializeField]
    private Control grip = new Control();
    [SerializeField]
    private Control primaryButton = new Control();
    [SerializeField]
    private Control secondaryButton = new Control();
    [SerializeField]
    private Control joystickClick = new Control();
    [SerializeField]
    private Control horizontalJoystick = new Control();
    [SerializeField]
    private Control verticalJoystick = new Control();
    public Control Trigger => trigger;
    public Control Grip => grip;
    public Control PrimaryButton => primaryButton;
    public Control SecondaryButton => secondaryButton;
    public Control JoystickClick => joystickClick;
    public Control HorizontalJoystick => horizontalJoystick;
    public Control VerticalJoystick => verticalJoystick;
    public VREventDispatcher eventDispatcher;
    public AudioSource audioSource;
    /// <summary>
    /// Set through ControllerInfo.Selecting, which also registers or unregisters this controller as
    /// a UI select blocker before storing the flag.
    /// </summary>
    public bool Selecting = false;
    public bool SelectingPreventsMovement = true;
    private Vector3 velocity;
    /// <summary>
    /// Resolved in Start from the register's hand; a register type other than Left or Right leaves
    /// it at its default.
    /// </summary>
    private InputDevice ControllerDevice;
    public ActionRegister register;
    private TrackedPoseDriver driver;
    private VRInputDeviceType deviceType;
    /// <summary>
    /// Assigned only when the tracked device is an XRControllerWithRumble, so a later device of
    /// another type keeps the previous value; while it is null, ControllerInfo.SendImpulse does
    /// nothing.
    /// </summary>
    public XRControllerWithRumble Device { get; private set;}
    private ControllerInfo info;
    public ControllerInfo GetControllerInfo { get { return info; } }
    /// <summary>
    /// Builds the info on first access and caches it through GetInfo, and Awake checks info for
    /// null, so whichever runs first creates the single shared instance.
    /// </summary>
    public override InteractorInfo Info
    {
        get
        {
            if (GetInfo != null) {
                return GetInfo();
            }

            info = new ControllerInfo(this);
            GetInfo = () => info;
            return info;
        }
    }

    public VRInputDeviceType DeviceType { get{ return deviceType;} }
    public PlayerCapabilities Capabilities;
    /// <summary>
    /// Non-null once info exists; both creation paths set it to return the cached instance.
    /// </summary>
    private Func<ControllerInfo> GetInfo;

    [SerializeField]
    ControllerAvatar avatar;
    public ControllerAvatar Avatar { get { return avatar;}}

    [HideInInspector]
    public PlayerRig playerRig;

    internal override void Awake()
    {
        base.Awake();
        // The Info getter may already have built info, and reusing it keeps every holder on one
        // instance.
        if (info == null){
            info = new ControllerInfo(this);
            UnityEngine.Debug.Log("Getting Controller Info: " +info);
            GetInfo = () => info;
        }
        playerRig = GetComponentInParent<PlayerRig>();
        audioSource = GetComponent<AudioSource>();
        // Every control gets the same info before the avatar is initialized, because avatar.Init
        // reaches cInfo.Grip and cInfo.Trigger through these controls.
        trigger.Init(info);
        Grip.Init(info);
        PrimaryButton.Init(info);
        SecondaryButton.Init(info);
        JoystickClick.Init(info);
        HorizontalJoystick.Init(info);
        VerticalJoystick.Init(info);


        avatar.Init(this.transform, info);
        // avatar.Init creates avatar.constraint, so the grip listener that drives its weights can
        // only be added after that call.
        Grip.TriggerValueChanged.AddListener(avatar.constraint.SetWeights);
        // Subscribe reads positionAction and rotationAction from this driver.
        driver = GetComponent<TrackedPoseDriver>();
        eventDispatcher = GetComponentInParent<VREventDispatcher>();
    }

    void Start(){
        // Reads register, so SetRegister must have run before Start.
        if (register.DeviceType == VRInputDeviceType.Left){
            ControllerDevice = InputDevices.GetDeviceAtXRNode(XRNode.LeftHand);
        }
        else if (register.DeviceType == VRInputDeviceType.Right){
            ControllerDevice = InputDevices.GetDeviceAtXRNode(XRNode.RightHand);
        }
    }
    void FixedUpdate() {
        // Polls the hand node's velocity on every physics step; Velocity_performed also writes
        // Velocity, so whichever runs last sets the value.
        ControllerDevice.TryGetFeatureValue(CommonUsages.deviceVelocity, out velocity);
        Velocity = velocity;
    }

    public bool SetRegister(ActionRegister register)
    {
        // A register can be bound only once; later calls return false and change nothing.
        if(this.register != null) return false;
        this.register = register;
        deviceType = register.DeviceType;
        Register(deviceType);
        // Both performed and canceled go to OnIsTracked, so gaining tracking and losing it each
        // toggle the component.
        register.IsTracked.performed += OnIsTracked;
        register.IsTracked.canceled += OnIsTracked;
        // If the action already has a bound control, the component is enabled at once with that
        // control's device instead of waiting for the next tracking change; with register now set,
        // the resulting OnEnable can subscribe.
        if (register.IsTracked.controls.Count != 0) {
            EnableController(register.IsTracked.controls[0].device, true);
        }
        Capabilities = register.Capabilities;

        return true;
    }

    /// <summary>
    /// Setting enabled makes Unity run OnEnable or OnDisable when the flag actually changes, and
    /// those subscribe or unsubscribe the handlers.
    /// </summary>
    private void EnableController(UnityEngine.InputSystem.InputDevice device, bool enable)
    {
        if (enable && isActiveAndEnabled) {
            // Already enabled, so OnEnable will not rerun; refresh the handlers without doubling them.
            TryUnsubscribe();
            TrySubscribe();
        }
        enabled = enable;
        if (device is XRControllerWithRumble) {
            Device = device as XRControllerWithRumble;
        }
    }


    /// <summary>
    /// Convert.ToBoolean on a float is true for any nonzero value, so a reading of 1 enables the
    /// component and a reading of 0 disables it.
    /// </summary>
    private void OnIsTracked(InputAction.CallbackContext obj) {
        float value = obj.ReadValue<float>();
        EnableController(obj.control.device, Convert.ToBoolean(value));
    }

    /// <summary>
    /// Must remove exactly the handlers Subscribe adds; a handler missing here would be added again
    /// on every re-enable.
    /// </summary>
    private void Unsubscribe() {
        register.Select.performed -= Select_performed;
        register.Select.canceled -= Select_canceled;
        register.TriggerChanged.performed -= TriggerChanged_performed;
        register.TriggerChanged.started -= TriggerChanged_started;
        register.TriggerChanged.canceled -= TriggerChanged_canceled;
        register.AngularVelocity.performed -= AngularVelocity_performed;
        register.Velocity.performed -= Velocity_performed;
        driver.positionAction.performed -= PositionAction_performed;
        driver.rotationAction.performed -= RotationAction_performed;
        register.PrimaryButton.performed -= PrimaryButton_performed;
        register.PrimaryButton.started -= PrimaryButton_started;
        register.PrimaryButton.canceled -= PrimaryButton_canceled;
        register.PrimaryButtonTouched.started -= PrimaryButtonTouched_started;
        register.PrimaryButtonTouched.canceled -= PrimaryButtonTouched_canceled;
        register.SecondaryButton.performed -= SecondaryButton_performed;
        register.SecondaryButton.started -= SecondaryButton_started;
        register.SecondaryButton.canceled -= SecondaryButton_canceled;
        register.SecondaryButtonTouched.started -= SecondaryButtonTouched_started;
        register.SecondaryButtonTouched.canceled -= SecondaryButtonTouched_canceled;
        register.JoystickClick.performed -= JoystickClick_performed;
        register.JoystickClick.started -= JoystickClick_started;
        register.JoystickClick.canceled -= JoystickClick_canceled;
        register.Joystick.performed -= Joystick_performed;
        register.Joystick.canceled -= Joystick_canceled;
        register.JoystickTouched.started -= JoystickTouched_started;
        register.JoystickTouched.canceled -= JoystickTouched_canceled;
        register.Grip.performed -= Grip_performed;
        register.Grip.canceled -= Grip_canceled;
        register.GripChanged.performed -= GripChanged_performed;
        register.GripChanged.started -= GripChanged_started;
        register.GripChanged.canceled -= GripChanged_canceled;
    }

    /// <summary>
    /// Reached only through TrySubscribe, which has already checked register.
    /// </summary>
    private void Subscribe() {
        register.Select.performed += Select_performed;
        register.Select.canceled += Select_canceled;
        register.TriggerChanged.performed += TriggerChanged_performed;
        register.TriggerChanged.started += TriggerChanged_started;
        register.TriggerChanged.canceled += TriggerChanged_canceled;
        register.AngularVelocity.performed += AngularVelocity_performed;
        driver.positionAction.performed += PositionAction_performed;
        driver.rotationAction.performed += RotationAction_performed;
        register.Velocity.performed += Velocity_performed;
        register.PrimaryButton.performed += PrimaryButton_performed;
        register.PrimaryButton.started += PrimaryButton_started;
        register.PrimaryButton.canceled += PrimaryButton_canceled;
        register.PrimaryButtonTouched.started += PrimaryButtonTouched_started;
        register.PrimaryButtonTouched.canceled += PrimaryButtonTouched_canceled;
        register.SecondaryButton.performed += SecondaryButton_performed;
        register.SecondaryButton.started += SecondaryButton_started;
        register.SecondaryButton.canceled += SecondaryButton_canceled;
        register.SecondaryButtonTouched.started += SecondaryButtonTouched_started;
        register.SecondaryButtonTouched.canceled += SecondaryButtonTouched_canceled;
        register.JoystickClick.performed += JoystickClick_performed;
        register.JoystickClick.started += JoystickClick_started;
        register.JoystickClick.canceled += JoystickClick_canceled;
        register.Joystick.performed += Joystick_performed;
        register.Joystick.canceled += Joystick_canceled;
        register.JoystickTouched.started += JoystickTouched_started;
        register.JoystickTouched.canceled += JoystickTouched_canceled;
        register.Grip.performed += Grip_performed;
        register.Grip.canceled += Grip_canceled;
        register.GripChanged.performed += GripChanged_performed;
        register.GripChanged.started += GripChanged_started;
        register.GripChanged.canceled += GripChanged_canceled;
    }

    /// <summary>
    /// The pose and velocity callbacks write the TrackedDevice base properties directly and do not
    /// call ProcessData.
    /// </summary>
    private void RotationAction_performed(InputAction.CallbackContext obj)
    {
        Rotation = obj.ReadValue<Quaternion>();
    }

    private void PositionAction_performed(InputAction.CallbackContext obj)
    {
        Position = obj.ReadValue<Vector3>();
    }

    private void Velocity_performed(InputAction.CallbackContext obj)
    {
        Velocity = obj.ReadValue<Vector3>();
    }

    private void AngularVelocity_performed(InputAction.CallbackContext obj)
    {
        AngularVelocity = obj.ReadValue<Vector3>();
    }

    /// <summary>
    /// The trigger moves from Standby to Primed on TriggerChanged start, from Primed to Engaged on
    /// Select, and back to Primed on Select release; callbacks outside these states are ignored, so
    /// repeats don't call ProcessData again.
    /// </summary>
    private void Select_performed(InputAction.CallbackContext obj)
    {
        if (Trigger.State == Control.Status.Primed) {
            Trigger.State = Control.Status.Engaged;
            ProcessData();
        }
    }
    private void Select_canceled(InputAction.CallbackContext obj)
    {
        if (Trigger.State == Control.Status.Engaged) {
            Trigger.State = Control.Status.Primed;
            ProcessData();
        }
    }
    private void TriggerChanged_started(InputAction.CallbackContext obj)
    {
        if (Trigger.State == Control.Status.Standby) {
            Trigger.State = Control.Status.Primed;
            ProcessData();
        }
    }
    /// <summary>
    /// Stores the analog value and calls ProcessData on every change, whatever the current state.
    /// </summary>
    private void TriggerChanged_performed(InputAction.CallbackContext obj)
    {
        float value = obj.ReadValue<float>();
        Trigger.Value = value;
        ProcessData();
    }
    /// <summary>
    /// Returns the trigger to Standby from any state, Engaged included, and stores the final
    /// reading.
    /// </summary>
    private void TriggerChanged_canceled(InputAction.CallbackContext obj)
    {
        float value = obj.ReadValue<float>();
        Trigger.State = Control.Status.Standby;
        Trigger.Value = value;
        ProcessData();
    }

    /// <summary>
    /// Grip uses the same state steps as the trigger, with Grip and GripChanged in place of Select
    /// and TriggerChanged.
    /// </summary>
    private void Grip_performed(InputAction.CallbackContext obj)
    {
        if (Grip.State == Control.Status.Primed) {
            Grip.State = Control.Status.Engaged;
            ProcessData();
        }
    }
    private void Grip_canceled(InputAction.CallbackContext obj)
    {
        if (Grip.State == Control.Status.Engaged) {
            Grip.State = Control.Status.Primed;
            ProcessData();
        }
    }
    private void GripChanged_started(InputAction.CallbackContext obj)
    {
        if (Grip.State == Control.Status.Standby) {
            Grip.State = Control.Status.Primed;
            ProcessData();
        }
    }
    private void GripChanged_performed(InputAction.CallbackContext obj)
    {
        float value = obj.ReadValue<float>();
        Grip.Value = value;
        ProcessData();
        // Tints the avatar by grip depth: 0 gives colorO, the base color captured in avatar.Init,
        // 1 gives colorS, and 0.25 gives a point a quarter of the way between them.
        var color = Color.Lerp(avatar.colorO, avatar.colorS, value);
        avatar.mat.SetColor("_BaseColor", color);
    }
    private void GripChanged_canceled(InputAction.CallbackContext obj)
    {
        float value = obj.ReadValue<float>();
        Grip.State = Control.Status.Standby;
        Grip.Value = value;
        ProcessData();
        var color = Color.Lerp(avatar.colorO, avatar.colorS, value);
        avatar.mat.SetColor("_BaseColor", color);
    }

    /// <summary>
    /// Unlike the secondary button, this also engages from Standby, so a press with no earlier
    /// start or touch still counts.
    /// </summary>
    private void PrimaryButton_performed(InputAction.CallbackContext obj)
    {
        if (PrimaryButton.State == Control.Status.Primed || PrimaryButton.State == Control.Status.Standby) {
            PrimaryButton.State = Control.Status.Engaged;
            ProcessData();
        }
    }

    private void PrimaryButton_canceled(InputAction.CallbackContext obj)
    {
        if (PrimaryButton.State == Control.Status.Engaged) {
            PrimaryButton.State = Control.Status.Primed;
            ProcessData();
        }
    }

    private void PrimaryButton_started(InputAction.CallbackContext obj)
    {
        if (PrimaryButton.State == Control.Status.Standby) {
            PrimaryButton.State = Control.Status.Primed;
            ProcessData();
        }
    }

    /// <summary>
    /// Touch changes the state only and does not call ProcessData.
    /// </summary>
    private void PrimaryButtonTouched_started(InputAction.CallbackContext obj)
    {
        if (PrimaryButton.State == Control.Status.Standby) {
            PrimaryButton.State = Control.Status.Primed;
        }
    }

    /// <summary>
    /// Lifting the thumb returns the button to Standby from any state, even while pressed.
    /// </summary>
    private void PrimaryButtonTouched_canceled(InputAction.CallbackContext obj)
    {
        if (PrimaryButton.State != Control.Status.Standby) {
            PrimaryButton.State = Control.Status.Standby;
        }
    }

    private void SecondaryButton_performed(InputAction.CallbackContext obj)
    {
        if (SecondaryButton.State == Control.Status.Primed) {
            SecondaryButton.State = Control.Status.Engaged;
            ProcessData();
        }
    }

    private void SecondaryButton_canceled(InputAction.CallbackContext obj)
    {
        if (SecondaryButton.State == Control.Status.Engaged) {
            SecondaryButton.State = Control.Status.Primed;
            ProcessData();
        }
    }

    private void SecondaryButton_started(InputAction.CallbackContext obj)
    {
        if (SecondaryButton.State == Control.Status.Standby) {
            SecondaryButton.State = Control.Status.Primed;
            ProcessData();
        }
    }

    private void SecondaryButtonTouched_started(InputAction.CallbackContext obj)
    {
        if (SecondaryButton.State == Control.Status.Standby) {
            SecondaryButton.State = Control.Status.Primed;
        }
    }

    private void SecondaryButtonTouched_canceled(InputAction.CallbackContext obj)
    {
        if (SecondaryButton.State != Control.Status.Standby) {
            SecondaryButton.State = Control.Status.Standby;
        }
    }

    /// <summary>
    /// Engages from Standby or Primed alike, so no earlier touch is needed.
    /// </summary>
    private void JoystickClick_performed(InputAction.CallbackContext obj)
    {
        if (JoystickClick.State != Control.Status.Engaged) {
            JoystickClick.State = Control.Status.Engaged;
            ProcessData();
        }
    }

    private void JoystickClick_canceled(InputAction.CallbackContext obj)
    {
        if (JoystickClick.State == Control.Status.Engaged) {
            JoystickClick.State = Control.Status.Primed;
            ProcessData();
        }
    }

    private void JoystickClick_started(InputAction.CallbackContext obj)
    {
        if (JoystickClick.State == Control.Status.Standby) {
            JoystickClick.State = Control.Status.Primed;
            ProcessData();
        }
    }

    /// <summary>
    /// Splits the stick into the two axis controls; for example, (0.3, -0.8) sets the horizontal
    /// value to 0.3 and the vertical value to -0.8.
    /// </summary>
    private void Joystick_performed(InputAction.CallbackContext obj)
    {
        var value = obj.ReadValue<Vector2>();
        HorizontalJoystick.Value = value.x;
        VerticalJoystick.Value = value.y;
        ProcessData();
    }

    /// <summary>
    /// Stores the release reading without calling ProcessData.
    /// </summary>
    private void Joystick_canceled(InputAction.CallbackContext obj)
    {
        var value = obj.ReadValue<Vector2>();
        HorizontalJoystick.Value = value.x;
        VerticalJoystick.Value = value.y;
    }

    /// <summary>
    /// Joystick touch drives the JoystickClick state, which ControllerInfo.IsThumbsUp reads.
    /// </summary>
    private void JoystickTouched_started(InputAction.CallbackContext obj)
    {
        if (JoystickClick.State == Control.Status.Standby) {
            JoystickClick.State = Control.Status.Primed;
        }
    }

    private void JoystickTouched_canceled(InputAction.CallbackContext obj)
    {
        if (JoystickClick.State != Control.Status.Standby) {
            JoystickClick.State = Control.Status.Standby;
        }
    }

    private void OnEnable()
    {
        //This script gets disabled for a second if the controllers aren't initially seen as on and tracking
        TrySubscribe();
    }

    void OnDisable()
    {
        // Removes the handlers while disabled so that input arriving during a tracking loss
        // changes no state.
        TryUnsubscribe();
    }

    /// <summary>
    /// Runs for trigger colliders; any Interactable it touches is handed the shared info, which is
    /// built here if nothing has built it yet.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        var interactable = other.GetComponent<Interactable>();
        if (interactable) {
            interactable.InteractorEnter(Info);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        var interactable = other.GetComponent<Interactable>();
        if (interactable) {
            interactable.InteractorExit(Info);
        }
    }

    private bool TrySubscribe()
    {
        // OnEnable can run before SetRegister has assigned register, so nothing is attached until
        // a register exists.
        if (register == null) return false;
        Subscribe();
        return true;
    }

    private bool TryUnsubscribe()
    {
        if (register == null) return false;
        Unsubscribe();
        return true;
    }
}
