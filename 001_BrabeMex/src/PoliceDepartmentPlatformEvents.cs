/*
 * Shows the camera focus UI that suits the platform the detector recognizes. PC VR and standalone
 * VR both show the XR version, a desktop detection shows the desktop version, and each handler
 * hides the other so only one is active.
 */
using UnityEngine;
using UnityEngine.Events;

public class PoliceDepartmentPlatformEvents : MonoBehaviour {

    [SerializeField]
    private GameObject cameraDesktopFocusUI;
    [SerializeField]
    private GameObject cameraXRFocusUI;
    
    [SerializeField]
    private UniversalPlatformDetector platformDetector;
   

    private void Start() {

        platformDetector.GenericPCVRDetector.AddListener(OnVRPlatformRecognized);
        platformDetector.GenericStandaloneVRDetector.AddListener(OnVRPlatformRecognized);
        platformDetector.NoVRDesktopDetector.AddListener(OnDesktopPlatformRecognized);
    }

    private void OnDesktopPlatformRecognized() {
        this.cameraXRFocusUI.SetActive(false);
        this.cameraDesktopFocusUI.SetActive(true);
    }
    
    private void OnVRPlatformRecognized() {
        this.cameraXRFocusUI.SetActive(true);
        this.cameraDesktopFocusUI.SetActive(false);            
    }
}
