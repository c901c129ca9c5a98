/*
 * Reads the "OculusQuest" action map into one ActionRegister per hand, gives each register to its
 * controller and forces a floor-level tracking origin. After that, each frame drives UISettings
 * according to whether the EventSystem reports a pointer over UI. UISettings keeps one
 * XRRayInteractor active at a time. While over UI it places and scales a cursor at that ray's UI
 * hit, plays hover and click feedback and shows tooltips. Otherwise it hides the cursor and
 * switches to the other hand's ray. Awake must initialize the registers before UISettings.Init,
 * which subscribes to their PrimaryButton actions.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XR;
using UnityEngine.XR.Interaction.Toolkit.UI;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.InputSystem.UI;
using UnityEngine.XR.Management;
using UnityEngine.UI;

using TMPro;

using VXR;
using VXR.UI.Subtitles;


public class VREventDispatcher : MonoBehaviour
{
    #region Serialized Fields
    [SerializeField]
    InputActionAsset inputActions;

    public EventSystem eventSystem;

    [HideInInspector]
    public XRRayInteractor currentRayInteractor;

    public Controller controllerLeft;
    public Controller controllerRight;

    public XRGeneralSettings generalSettings;

    public UISettings uiSettings = new UISettings();

    #region Action Register Dictionaries
    ActionRegister leftActions      = new ActionRegister();
    ActionRegister rightActions     = new ActionRegister();

    [HideInInspector]
    public PlayerCapabilities capabilities = new PlayerCapabilities();
    #endregion
    #endregion

    protected void Awake()
    {
        // Both hands share one map; ActionRegister tells them apart by appending the side to each
        // action name.
        var map = inputActions.FindActionMap("OculusQuest");
        leftActions.Init(map, VRInputDeviceType.Left, capabilities);
        rightActions.Init(map, VRInputDeviceType.Right, capabilities);

        // uiSettings.Init below subscribes through each controller's register, so it has to run
        // after these calls.
        controllerLeft.SetRegister(leftActions);
        controllerRight.SetRegister(rightActions);

        // Force tracking origin to place camera at floor level
        generalSettings.Manager.activeLoader.GetLoadedSubsystem<XRInputSubsystem>().TrySetTrackingOriginMode(TrackingOriginModeFlags.Floor);

        uiSettings.Init(this);
    }

    /// <summary>
    /// On a miss the cursor is hidden and the other controller's ray takes over; on a hit the
    /// cursor follows the active ray.
    /// </summary>
    protected void Update()
    {
        if (!eventSystem.IsPointerOverGameObject())
            uiSettings.ProcessPointerMiss();
        else
            uiSettings.ProcessPointerHit();
    }

    [Serializable]
    public class UISettings
    {
        /// <summary>
        /// Assigned in Init; CurrentController and the miss handler read the ray state through it.
        /// </summary>
        VREventDispatcher dispatcher;
        public GameObject uiCursor;
        public GameObject TooltipCanvas;
        public TextMeshProUGUI TooltipText;
        internal Transform cursorTransform;

        List<TrackedDeviceRaycaster>    raycasters;

        public AudioSource  basicAudioSource;
        public AudioClip    hoverClip;
        public AudioClip    buttonDownClip;
        public AudioClip    buttonUpClip;

        List<RaycastResult> raycastResults = new List<RaycastResult>();
        [HideInInspector]
        public GameObject hoveredSelectable;

        List<BaseInputModule> inputModules = new List<BaseInputModule>();

        bool initialized;
        bool uiHovering;

        /// <summary>
        /// Maps the active ray back to its controller by list position: xrRays[0] is the left ray
        /// and xrRays[1] the right, in the order Init adds them. A ray matching neither gives null.
        /// </summary>
        public Controller CurrentController
        {
            get
            {
                Controller result = null;

                if (dispatcher.currentRayInteractor == xrRays[0])
                    result = dispatcher.controllerLeft;
                else if (dispatcher.currentRayInteractor == xrRays[1])
                    result = dispatcher.controllerRight;
                
                return result;
            }
        }

        public float hapticAmplitude = 0.7f;
        public float hapticLength = 0.1f;
        /// <summary>
        /// Set on every miss frame and cleared after the first hit effects, so the hover sound and
        /// haptic play once each time the pointer enters UI, not every frame.
        /// </summary>
        bool hitEffectsReady;
        List<XRRayInteractor> xrRays = new List<XRRayInteractor>();

        /// <summary>
        /// Runs once; later calls return false and change nothing. The left ray is added before the
        /// right, which fixes the indices CurrentController relies on, and the left ray starts as
        /// the active one.
        /// </summary>
        public bool Init(VREventDispatcher dispatcher)
        {
            if (initialized)
                return false;

            xrRays.Add(dispatcher.controllerLeft  .GetComponent<XRRayInteractor>());
            xrRays.Add(dispatcher.controllerRight.GetComponent<XRRayInteractor>());

            dispatcher.currentRayInteractor = xrRays[0];
            
            // Includes inactive raycasters, so ones in hidden canvases are collected too.
            raycasters = new List<TrackedDeviceRaycaster>(FindObjectsByType<TrackedDeviceRaycaster>(FindObjectsInactive.Include, FindObjectsSortMode.None));
            
            this.dispatcher = dispatcher;

            // Fills the list in place with the input modules on the dispatcher's own GameObject.
            dispatcher.GetComponents<BaseInputModule>(inputModules);

            // A single cursor instance is created from the prefab, then only moved and toggled
            // afterwards.
            cursorTransform = Instantiate(uiCursor).transform;

            // These handlers play the down and up sounds only while uiHovering was true on the
            // last hit frame.
            dispatcher.controllerLeft .register.PrimaryButton.performed  += OnLeftClick;
            dispatcher.controllerLeft .register.PrimaryButton.canceled   += OnLeftCancel;
            dispatcher.controllerRight.register.PrimaryButton.performed += OnRightClick;
            dispatcher.controllerRight.register.PrimaryButton.canceled  += OnRightCancel;

            initialized = true;
            return true;
        }

        public void ProcessPointerHit()
        {
            Controller controller = CurrentController;
            
            cursorTransform.gameObject.SetActive(true);

            RaycastResult hit;
            int           index;
            // uiHovering is refreshed on each hit frame, and the button callbacks read it.
            uiHovering = controller.GetComponent<XRRayInteractor>().TryGetCurrentUIRaycastResult(out hit, out index);
            // The EventSystem can report a pointer over UI while this ray has no UI hit; the
            // cursor is then hidden for this frame.
            if (!uiHovering || hit.gameObject == null)
            {
                cursorTransform.gameObject.SetActive(false);
                return;
            }
            cursorTransform.position = hit.worldPosition;
            // Turns the cursor to face the controller that owns the ray.
            cursorTransform.LookAt(controller.transform.position);
            // Scale grows with distance from the player at 0.6 per metre and is clamped to at
            // least 1 on each axis: 5 m gives 3, while 1 m gives 0.6, which becomes 1.
            cursorTransform.localScale = Vector3.Max
            (
                    Vector3.one * 
                    (((controller.playerRig.player).transform.position - cursorTransform.position).magnitude) * 0.6f, 
                    Vector3.one
            );
            
            if (hitEffectsReady)
            {
                controller.Device.SendImpulse(hapticAmplitude, hapticLength);
                // Objects tagged "Mute" still get the haptic pulse but no hover sound.
                if (hit.gameObject.tag != "Mute")
                    basicAudioSource.PlayOneShot(hoverClip);
                hitEffectsReady = false;
            }

            // triggered is true only in the frame the action was performed, so this fires once per
            // press.
            if (controller.register.PrimaryButton.triggered)
            {
                basicAudioSource.PlayOneShot(buttonDownClip);
                controller.Device.SendImpulse(hapticAmplitude, hapticLength);
            }

            // The tooltip is moved under the cursor's first child and reset to its origin, so it
            // follows the cursor; DelayedEnable's StartDelayedActivate is then called on it.
            Tooltip tooltip = hit.gameObject.GetComponent<Tooltip>();
            if (tooltip != null)
            {
                TooltipText.text = tooltip.Text;
                TooltipCanvas.SetActive(true);
                TooltipCanvas.transform.parent = cursorTransform.GetChild(0);
                TooltipCanvas.transform.localPosition = new Vector3(0, 0, 0);

                TooltipCanvas.GetComponent<DelayedEnable>().StartDelayedActivate();
            }
        }

        public bool RaycastUI(Vector3 worldPos, Quaternion worldOrientation, out RaycastResult hit)
        {
            hit = new RaycastResult();
            return false;
        }

        /// <summary>
        /// Disables the active ray and makes the first other ray in xrRays active. With two rays
        /// this swaps left and right on every miss frame. For example, if left is active, left is
        /// disabled and the loop moves on; right is then enabled and made current.
        /// </summary>
        public void ProcessPointerMiss()
        {
            cursorTransform.gameObject.SetActive(false);

            foreach (var ray in xrRays)
            {
                if (ray == dispatcher.currentRayInteractor)
                    ray.enabled = false;
                else
                {
                    dispatcher.currentRayInteractor.enabled = false;
                    ray.enabled = true;
                    dispatcher.currentRayInteractor = ray;
                    break;
                }
            }

            // Rearms the one-shot hover effects for the next time the pointer enters UI.
            hitEffectsReady = true;
        }

        void OnLeftClick (InputAction.CallbackContext context)
        {
            if (uiHovering) 
            {
                basicAudioSource.PlayOneShot(buttonDownClip);
                dispatcher.controllerLeft.Device.SendImpulse(hapticAmplitude, hapticLength);
            }
        }
        void OnLeftCancel (InputAction.CallbackContext context)
        {
            if (uiHovering) 
            {
                basicAudioSource.PlayOneShot(buttonUpClip);
                dispatcher.controllerLeft.Device.SendImpulse(hapticAmplitude, hapticLength);
            }
        }
        void OnRightClick(InputAction.CallbackContext context)
        {
            if (uiHovering)
            {
                basicAudioSource.PlayOneShot(buttonDownClip);
                dispatcher.controllerRight.Device.SendImpulse(hapticAmplitude, hapticLength);
            }
        }
        void OnRightCancel(InputAction.CallbackContext context)
        {
            if (uiHovering)
            {
                basicAudioSource.PlayOneShot(buttonUpClip);
                dispatcher.controllerRight.Device.SendImpulse(hapticAmplitude, hapticLength);
            }
        }

        bool UIClickIsValid(XRUIInputModule module, out Selectable selectable)
        {
            selectable = null;
            return true;
        }
    }
}

#region Action Register Declaration
/// <summary>
/// Holds one hand's input actions, each found by a base name plus the side: for example, "Select"
/// with Left becomes "SelectLeft".
/// </summary>
public class ActionRegister
{
    bool initialized = false;
    #region Action Fields
    private InputAction select;
    private InputAction triggerChanged;
    private InputAction isTracked;
    private InputAction angularVelocity;
    private InputAction velocity;
    private InputAction grip;
    private InputAction gripChanged;
    private InputAction primaryButton;
    private InputAction primaryButtonTouched;
    private InputAction secondaryButton;
    private InputAction secondaryButtonTouched;
    private InputAction joystick;
    private InputAction joystickTouched;
    private InputAction joystickClick;

    private VRInputDeviceType deviceType;
    #endregion

    #region Action Properties
    public InputAction Select => select;
    public InputAction TriggerChanged => triggerChanged;
    public InputAction IsTracked => isTracked;
    public InputAction AngularVelocity => angularVelocity;
    public InputAction Velocity => velocity;
    public InputAction Grip => grip;
    public InputAction GripChanged => gripChanged;
    public InputAction PrimaryButton => primaryButton;
    public InputAction PrimaryButtonTouched => primaryButtonTouched;
    public InputAction SecondaryButton => secondaryButton;
    public InputAction SecondaryButtonTouched => secondaryButtonTouched;
    public InputAction Joystick => joystick;
    public InputAction JoystickTouched => joystickTouched;
    public InputAction JoystickClick => joystickClick;
    public VRInputDeviceType DeviceType => deviceType;

    public PlayerCapabilities Capabilities;
    #endregion

    public bool Init(InputActionMap inputActionMap, VRInputDeviceType type, PlayerCapabilities capabilities)
    {
        // Only the first call has any effect; later calls return false.
        if (initialized)
            return false;

        deviceType = type;

        // With throwIfNotFound set to true, any missing action makes Init throw before initialized
        // is set.
        select =                    inputActionMap.FindAction(GetActionName("Select"                ), true);
        triggerChanged =            inputActionMap.FindAction(GetActionName("TriggerChanged"        ), true);
        isTracked =                 inputActionMap.FindAction(GetActionName("IsTracked"             ), true);
        velocity =                  inputActionMap.FindAction(GetActionName("Velocity"              ), true);
        angularVelocity =           inputActionMap.FindAction(GetActionName("AngularVelocity"       ), true);
        grip =                      inputActionMap.FindAction(GetActionName("Grip"                  ), true);
        gripChanged =               inputActionMap.FindAction(GetActionName("GripChanged"           ), true);
        primaryButton =             inputActionMap.FindAction(GetActionName("PrimaryButton"         ), true);
        primaryButtonTouched =      inputActionMap.FindAction(GetActionName("PrimaryButtonTouched"  ), true); // Oculus Controllers only
        secondaryButton =           inputActionMap.FindAction(GetActionName("SecondaryButton"       ), true);
        secondaryButtonTouched =    inputActionMap.FindAction(GetActionName("SecondaryButtonTouched"), true); // Oculus Controllers only
        joystick =                  inputActionMap.FindAction(GetActionName("Joystick"              ), true);
        joystickClick =             inputActionMap.FindAction(GetActionName("JoystickClick"         ), true);
        joystickTouched =           inputActionMap.FindAction(GetActionName("JoystickTouched"       ), true);

        // Awake passes the same PlayerCapabilities instance to both registers, so the two hands
        // share it.
        Capabilities = capabilities;

        initialized = true;
        return true;
    }

    string GetActionName(string name) { return name + deviceType.ToString(); }
}
#endregion
