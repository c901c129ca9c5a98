using UnityEngine;


/// <summary>
/// Connects the scene main camera (if exists) as the event camera of the canvas component.
/// </summary>
public class ConnectEventCameraToCanvas : MonoBehaviour
{
    private Canvas canvas;

    void OnEnable()
    {
        if(!canvas) canvas = GetComponent<Canvas>();

        // A camera that is already set is kept. Camera.main is null when no camera is tagged
        // MainCamera.
        if (canvas && !canvas.worldCamera) canvas.worldCamera = Camera.main;
    }
}
