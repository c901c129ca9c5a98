/*
 * Runs a device identification quiz. Five devices from deviceList sit at five spawn PlacePoints
 * while a prompt names one of them by its translation key. CheckPlacePointDevice compares the
 * device on placePoint with the prompt by name. A correct device is hidden and the next list entry
 * is spawned at lastPlacePoint; a wrong one is sent back there. SpawnDevice sets CorrectObject,
 * and Update consumes it to count an identification and prompt a random device still in
 * SpawnedDevices. CheckComplete ends the quiz once the count reaches deviceList.Length + 1.
 */
using System;
using System.Collections.Generic;
using Autohand;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class HealthScienceAssetQuiz : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI HandMeText;
    [SerializeField] private TextMeshProUGUI DeviceText;
    /// <summary>
    /// Start reads entries 0 to 4, so at least five are required; Grabbable names must be unique
    /// because they are dictionary keys.
    /// </summary>
    [SerializeField] private GrabbableAndTranslation[] deviceList;
    [SerializeField] private PlacePoint placePoint;
    [SerializeField] private GameObject Sphere;
    private AudioSource audioSource;
    [SerializeField] private AudioClip CorrectAudio;
    [SerializeField] private AudioClip WrongAudio;
    [SerializeField] private Material DefaultMat;
    [SerializeField] private Material CorrectMat;
    [SerializeField] private Material WrongMat;
    [SerializeField] private PlacePoint SpawnLoc1;
    [SerializeField] private PlacePoint SpawnLoc2;
    [SerializeField] private PlacePoint SpawnLoc3;
    [SerializeField] private PlacePoint SpawnLoc4;
    [SerializeField] private PlacePoint SpawnLoc5;

    /// <summary>
    /// Set by PlacePointGrab; wrong answers return here and the next device spawns here.
    /// </summary>
    public PlacePoint lastPlacePoint;

    public UnityEvent complete;

    /// <summary>
    /// Five slots of devices still on display; a null slot means that device was identified.
    /// </summary>
    private Grabbable[] SpawnedDevices;
    private Grabbable selectedDevice;
    private int selectedDeviceIndex;
    private int identifiedDevices;
    private int randomIndex;
    private bool CorrectObject;
    /// <summary>
    /// Starts at 4 so the first correct answer spawns deviceList[5].
    /// </summary>
    private int UnidentifiedDevices = 4;

    private Dictionary<string, string> translationDictionary = new Dictionary<string, string>();

    [Serializable]
    public struct GrabbableAndTranslation
    {
        public Grabbable Grabbable;
        public string TranslationKey;
    }

    /// <summary>
    /// Each startup SpawnDevice sets CorrectObject, so the first Update already counts one and
    /// replaces the deviceList[0] prompt with a random one. That count of one is why completion
    /// needs Length + 1.
    /// </summary>
    private void Start()
    {
        foreach (var item in deviceList)
        {
            translationDictionary.Add(item.Grabbable.name, item.TranslationKey);
        }

        SpawnedDevices = new Grabbable[5];
        
        audioSource = GetComponent<AudioSource>();

        AssignDeviceToText(deviceList[0].Grabbable);

        SpawnDevice(SpawnLoc1, 0);
        SpawnDevice(SpawnLoc2, 1);
        SpawnDevice(SpawnLoc3, 2);
        SpawnDevice(SpawnLoc4, 3);
        SpawnDevice(SpawnLoc5, 4);

        for (int i = 0; i < 5; i++)
        {
            SpawnedDevices[i] = deviceList[i].Grabbable;
        }
    }

    private void Update()
    {
        if(CorrectObject)
        {
            identifiedDevices += 1;
            CorrectObject = false;

            // Keeps drawing until a non-null slot is found or the quiz is complete.
            randomIndex = UnityEngine.Random.Range(0, 5); // Might send null sometimes

            while(SpawnedDevices[randomIndex] == null)
            {
                randomIndex = UnityEngine.Random.Range(0, 5);

                if(CheckComplete())
                {
                    break;
                }
            }

            AssignDeviceToText(SpawnedDevices[randomIndex]);
        }
    }

    /// <summary>
    /// Places a device and fills the slot freed by the last correct answer. Past the end of
    /// deviceList, both try blocks swallow the index error, yet CorrectObject is still set so the
    /// prompt moves on.
    /// </summary>
    private void SpawnDevice(PlacePoint placePointLocation, int deviceIndex)
    {
        try {
            placePointLocation.Place(deviceList[deviceIndex].Grabbable);
        }
        catch { }

        try
        {
            SpawnedDevices[randomIndex] = deviceList[deviceIndex].Grabbable;
        }
        catch { }

        CorrectObject = true;

        // Enables the device and turns off gravity so it rests on its spawn point.
        if (deviceIndex < deviceList.Length)
        {
            deviceList[deviceIndex].Grabbable.enabled = true;
            Rigidbody deviceRigidbody = deviceList[deviceIndex].Grabbable.GetComponent<Rigidbody>();
            deviceRigidbody.useGravity = false;
            deviceRigidbody.isKinematic = false;
        }
    }

    private void AssignDeviceToText(Grabbable device)
    {
        VXRLTranslationHandler.Translate(DeviceText, translationDictionary[device.name]);
        selectedDevice = device;
    }

    public void CheckPlacePointDevice()
    {
        PlacePoint Point = placePoint.GetComponent<PlacePoint>();
        Grabbable playerGrab = Point.GetPlacedObject();
        if (playerGrab.name == selectedDevice.name)
        {
            LabReport.Instance.AddWithTimeStamp("Student correctly identified " + playerGrab.name + "\n");
            Sphere.GetComponent<Renderer>().material = CorrectMat;
            audioSource.clip = CorrectAudio;
            audioSource.Play();

            // Clears the identified slot, which SpawnDevice refills with the next device if one
            // remains.
            SpawnedDevices[randomIndex] = null;

            playerGrab.gameObject.SetActive(false);

            Point.Remove(playerGrab);

            // Next device index; once it reaches deviceList.Length, SpawnDevice spawns nothing.
            UnidentifiedDevices += 1;       // For which placePoint to use

            SpawnDevice(lastPlacePoint, UnidentifiedDevices);
            Debug.Log("Spawning " + UnidentifiedDevices);
        }
        else
        {
            LabReport.Instance.AddWithTimeStamp("Student incorrectly identified " + playerGrab.name + " as " + selectedDevice.name + "\n");
            Sphere.GetComponent<Renderer>().material = WrongMat;
            audioSource.clip = WrongAudio;
            audioSource.Play();

            // Wrong devices go back to the spawn point they were last grabbed from.
            lastPlacePoint.Place(playerGrab);   // Return to original spawn location
        }

    }

    /// <summary>
    /// Accepts 1 to 5; any other value leaves lastPlacePoint unchanged.
    /// </summary>
    public void PlacePointGrab(int spawnLocation)   // Grab used to change last placePoint to spawn back to
    {
        switch(spawnLocation)
        {
            case 1:
                lastPlacePoint = SpawnLoc1;
                break;
            case 2:
                lastPlacePoint = SpawnLoc2;
                break;
            case 3:
                lastPlacePoint = SpawnLoc3;
                break;
            case 4:
                lastPlacePoint = SpawnLoc4;
                break;
            case 5:
                lastPlacePoint = SpawnLoc5;
                break;
            default:
                break;
        }
    }

    private bool CheckComplete()
    {
        if (identifiedDevices == deviceList.Length + 1)
        {            
            VXRLTranslationHandler.Translate(HandMeText, "cysavo_healthsci_congratulations");
            VXRLTranslationHandler.Translate(DeviceText, "cysavo_healthsci_lesson_complete_period");
            complete?.Invoke();
            return true;
        }

        return false;
    }
}
