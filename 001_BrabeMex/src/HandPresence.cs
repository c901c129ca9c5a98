/*
 * Finds the first XR input device matching the configured characteristics. It then spawns a hand
 * model as a child of this object, plus a controller prefab if one is named like the device.
 * Update retries initialization every frame while the device is invalid. Once the device is valid,
 * it shows either the controller or the hand, and for the hand it feeds trigger and grip values
 * into the hand's Animator.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

public class HandPresence : MonoBehaviour
{
    public bool showController = false;
    public InputDeviceCharacteristics controllerCharacteristics;
    public List<GameObject> controllerPrefabs;
    public GameObject handModelPrefab;

    private InputDevice targetDevice;
    private GameObject spawnedController;
    private GameObject spawnedHandModel;
    private Animator handAnimator;

    // Start is called before the first frame update
    void Start()
    {
        TryInitialize();
    }

    void TryInitialize()
    {
        List<InputDevice> devices = new List<InputDevice>();

        InputDevices.GetDevicesWithCharacteristics(controllerCharacteristics, devices);

        // With no match nothing changes, and Update tries again next frame.
        if (devices.Count > 0)
        {
            targetDevice = devices[0];
            // Earlier spawns are destroyed first, so re-initializing after a lost device does not
            // stack copies.
            if (spawnedController) { Destroy(spawnedController); spawnedController = null; }
            if (spawnedHandModel) { Destroy(spawnedHandModel); }
            // Null when no prefab name equals the device name; then only the hand model is
            // spawned.
            GameObject prefab = controllerPrefabs.Find(controller => controller.name == targetDevice.name);

            if (prefab)
            {
                spawnedController = Instantiate(prefab, transform);
            }

            spawnedHandModel = Instantiate(handModelPrefab, transform);
            handAnimator = spawnedHandModel.GetComponent<Animator>();
        }
    }

    void UpdateHandAnimation()
    {
        // A missing feature value resets the parameter to 0 instead of keeping the last value.
        if (targetDevice.TryGetFeatureValue(CommonUsages.trigger, out float triggerValue))
        {
            handAnimator.SetFloat("Trigger", triggerValue);
        }
        else
        {
            handAnimator.SetFloat("Trigger", 0);
        }

        if (targetDevice.TryGetFeatureValue(CommonUsages.grip, out float gripValue))
        {
            handAnimator.SetFloat("Grip", gripValue);
        }
        else 
        {
            handAnimator.SetFloat("Grip", 0);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!targetDevice.isValid)
        {
            TryInitialize();
        }
        else
        {
            if (showController)
            {
                if (spawnedHandModel) { spawnedHandModel.SetActive(false); }
                if (spawnedController) { spawnedController.SetActive(true); }
            }
            else
            {
                if (spawnedHandModel) { spawnedHandModel.SetActive(true); }
                if (spawnedController) { spawnedController.SetActive(false); }

                // Animation is only driven while the hand is shown; handModelPrefab must carry an
                // Animator.
                UpdateHandAnimation();
            }
        }
    }
}
