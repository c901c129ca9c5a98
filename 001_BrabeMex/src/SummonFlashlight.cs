using Autohand;
using UnityEngine;

/// <summary>
/// Moves the flashlight in front of the view when it is summoned.
/// </summary>
public class SummonFlashlight : MonoBehaviour
{
    [SerializeField] private float summonDistance = 1f; // Distance in front of the camera
    [SerializeField] private GameObject flashLight; // The flashlight to summon
    private Camera cachedCamera; // Cached reference to the main camera

    void Start()
    {
        // Cache the main camera for efficiency
        cachedCamera = Camera.main;
    }

    public void SummonTheFlashlight()
    {  
        // Calculate the position the distance in front of the camera
        Transform cameraTransform = cachedCamera.transform;
        // With summonDistance 1 and the camera at (0,1.6,0) facing +z, the flashlight lands at
        // (0,1.6,1).
        Vector3 summonPosition = cameraTransform.position + cameraTransform.forward * summonDistance;

        // Set the flashlight's position
        flashLight.transform.position = summonPosition;
    }
}
