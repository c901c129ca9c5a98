/*
 * Ties a video manager to a tutorial object and to the local settings. The tutorial is moved up
 * 1000 units when a video starts and back down when it ends. Non-master clients get the obstructor
 * instead of video controls on joining, and video volume follows the settings.
 */
using Photon.Pun;
using UnityEngine;
using VXR_Logger;
using BrabeMex.Startup;

public class LabsVersionOfGTT : VXRLCallbacks
{
    public VideoManagerVTT videoManager;
    public GameObject uiObstructor;
    public GameObject videoControls;
    
    private BrabeMexTutorial tutorial;

    private void Start()
    {
        videoManager.eventsOnVideoStart.AddListener(SendUpwards);
        videoManager.eventsOnVideoEnd.AddListener(SendDownwards);
    }
    
    public override void OnModuleJoinedAndEntered(VXRLModuleInfo module)
    {
        if (PhotonNetwork.IsMasterClient) return;
        
        uiObstructor.SetActive(true);
        videoControls.SetActive(false);
    }

    private void Update()
    {
        if (tutorial == null)
        {
            // Searched for every frame until found, because the tutorial may appear after Start;
            // SendUpwards and SendDownwards do nothing while it is null.
            tutorial = FindFirstObjectByType<BrabeMexTutorial>();
        }
    }

    void SendDownwards()
    {
        if (tutorial)
        {
            tutorial.gameObject.transform.position -= (Vector3.up * 1000f);
            
            DebugLogAdditionalInfo.AddAdditionalInfo("Tutorial Shown","GlobalTraveler");
        }
    }

    void SendUpwards()
    {
        if (tutorial)
        {
            tutorial.gameObject.transform.position += (Vector3.up * 1000f);
            
            DebugLogAdditionalInfo.AddAdditionalInfo("Tutorial Hidden", "GlobalTraveler");
        }
    }

    public override void OnLocalSettingsUpdated()
    {
        // Both settings are percentages, e.g. misc 50 and master 80 give 0.5 × 0.8 = 0.4.
        videoManager.videoPlayer.AudioVolume = 
            (VXRSettingsManager.Instance.MiscVolume / 100f) * (VXRSettingsManager.Instance.MasterVolume / 100f);
    }
}
