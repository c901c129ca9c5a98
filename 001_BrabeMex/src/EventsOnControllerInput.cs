/*
 * Polls an XR controller every frame and turns trigger and button changes into UnityEvents. Start
 * looks up a device matching the configured characteristics. Update repeats that lookup whenever
 * the stored device is invalid, and skips reading input on that frame. Three flags remember the
 * last state seen, so each event fires once per press rather than every frame. The trigger also
 * fires a release event, while the buttons only clear their flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR;

public class EventsOnControllerInput : MonoBehaviour
{
    public InputDeviceCharacteristics controllerCharacteristics;
    private InputDevice targetDevice;
    public UnityEvent eventsOnTriggerPress;
    public UnityEvent eventsOnTriggerReleased;
    public UnityEvent eventsOnPrimaryButton;
    public UnityEvent eventsOnSecondaryButton;
    
    private bool triggerPressed = false;
    private bool primaryPressed = false;
    private bool secondaryPressed = false;

    void Start()
    {
        TryInitialize();
    }

    void TryInitialize()
    {
        List<InputDevice> devices = new List<InputDevice>();
        // The list is filled with the devices that match the characteristics. Only the first one
        // is kept, and if none match, targetDevice stays invalid until a later frame finds one.
        InputDevices.GetDevicesWithCharacteristics(controllerCharacteristics, devices);

        if (devices.Count > 0)
        {
            targetDevice = devices[0];
        }
    }

    void Update()
    {
        if (!targetDevice.isValid)
        {
            TryInitialize();
            return;
        }

        // Check the trigger button state
        float triggerValue;
        // If the device does not report a trigger value, this block is skipped and the flag keeps
        // its old state.
        if (targetDevice.TryGetFeatureValue(CommonUsages.trigger, out triggerValue))
        {
            // With a threshold of 0.25, a value of 0.6 fires the press event once, and 0.6 again
            // on the next frame does nothing. A value of exactly 0.25 matches neither branch, so
            // the state holds.
            if (triggerValue > 0.25f && !triggerPressed)
            {
                triggerPressed = true;
                eventsOnTriggerPress.Invoke();
            }
            else if (triggerValue < 0.25f && triggerPressed)
            {
                triggerPressed = false;
                eventsOnTriggerReleased.Invoke();
            }
        }

        // Check the primary button state
        bool primaryButtonState;
        if (targetDevice.TryGetFeatureValue(CommonUsages.primaryButton, out primaryButtonState))
        {
            if (primaryButtonState && !primaryPressed)
            {
                primaryPressed = true;
                eventsOnPrimaryButton.Invoke();
            }
            else if (!primaryButtonState && primaryPressed)
            {
                // On release the flag is only cleared so the next press can fire again. Buttons
                // have no release event.
                primaryPressed = false;
            }
        }

        // Check the secondary button state
        bool secondaryButtonState;
        if (targetDevice.TryGetFeatureValue(CommonUsages.secondaryButton, out secondaryButtonState))
        {
            if (secondaryButtonState && !secondaryPressed)
            {
                secondaryPressed = true;
                eventsOnSecondaryButton.Invoke();
            }
            else if (!secondaryButtonState && secondaryPressed)
            {
                secondaryPressed = false;
            }
        }
    }
}
