/*
 * Turns a held controller button, or an alternate input action, into a teleport. The input must be
 * held longer than PressTime before the teleporter starts aiming, and releasing both inputs fires
 * the teleport coroutine. Init caches the teleporter on the same object and must run before
 * FixedUpdate. The alternate action's callbacks and SetTeleport write one shared flag that
 * FixedUpdate reads alongside the device button.
 */
using UnityEngine;
using UnityEngine.XR;
using BrabeMex;
using BrabeMex.Startup;
using Autohand;
using Autohand.Demo;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using NaughtyAttributes;
using InputDevice = UnityEngine.XR.InputDevice;

public class XRTeleporterLinkModified : MonoBehaviour
{
    public MovementTeleporterModified teleporter { get; private set; }
    bool teleporting;
    InputDevice device;
    List<InputDevice> devices;
    float CurrentPressTime;
    [HideInInspector]
    public bool TeleportHeld;

    [Header("How long does it take to activate? Helps with miss-clicks")]
    [SerializeField] float PressTime = 0.25f;

    // Alternate Input Action
    [SerializeField] bool UseAltAction = false;
    [ShowIf(nameof(UseAltAction))] public InputAction AlternateAction;
    bool AltteleportButton = false;

    public XRNode role;
    public CommonButton button;

    bool initialized;

    void Start()
    {
        Init();
    }

    void OnEnable()
    {
        AlternateAction.Enable();
        AlternateAction.performed += AlternateAction_performed;
        AlternateAction.canceled += AlternateAction_canceled;
    }

    private void AlternateAction_canceled(InputAction.CallbackContext obj)
    {
        AltteleportButton = false;
    }

    private void AlternateAction_performed(InputAction.CallbackContext obj)
    {
        AltteleportButton = true;
    }
    public void SetTeleport(bool toggle)
    {
        AltteleportButton = toggle;
    }

    public void CancelTeleport()
    {
        // Also resets the hold timer, so a still-held button must wait the full PressTime again.
        teleporter.CancelTeleport();
        teleporting = false;
        CurrentPressTime = 0f;
    }

    public void Init()
    {
        // Guarded so repeated calls from Start or other code fetch the teleporter and create the
        // device list only once.
        if (initialized)
            return;
        teleporter = GetComponent<MovementTeleporterModified>();
        devices = new List<InputDevice>();
        initialized = true;
    }

    void FixedUpdate()
    {
        InputDevices.GetDevicesAtXRNode(role, devices);
        // The first device at the node is kept; if none is found, the previously stored device
        // stays in use.
        if (devices.Count > 0)
            device = devices[0];
        if (!device.isValid && !UseAltAction) return;
        
        bool teleportButton;
        // With the alternate action enabled, a missing device or failed read does not end the
        // step; teleportButton is then false and only the alternate flag counts.
        if (!device.TryGetFeatureValue(XRHandControllerLink.GetCommonButton(button), out teleportButton) && !UseAltAction) return;

        if (teleportButton || AltteleportButton)
        {
            // Inside FixedUpdate, Time.deltaTime is the fixed step; at 0.02 s the 0.25 s default
            // is exceeded on the 13th held step (0.26).
            CurrentPressTime += Time.deltaTime;
        }
        else
        {
            CurrentPressTime = 0f;
        }

        // Releasing both inputs after aiming began fires the teleport and clears the timer.
        if (teleporting && !teleportButton && !AltteleportButton)
        {
            StartCoroutine(teleporter.Teleport());
            teleporting = false;
            CurrentPressTime = 0;
        }
        else
        {
            //START CHECK
            if (!teleporting)
            {
                if (teleportButton || AltteleportButton)
                {
                    // If StartTeleport returns false, teleporting stays false and the check
                    // repeats on each further held step.
                    if (CurrentPressTime > PressTime && teleporter.StartTeleport())
                    {
                        teleporting = true;
                    }
                }
            }
        }
    }
}
