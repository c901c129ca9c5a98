/*
 * Mirrors the AR camera background texture onto a renderer so that the object acts as a
 * passthrough window. SetUpWindow must run first. It takes the renderer's material, finds an
 * ARCameraBackground if none is assigned, and enables it. Update then copies that background's
 * texture every frame while both are present.
 */
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;
using static UnityEngine.XR.ARSubsystems.XRCameraSubsystem;

public class VXRL_MR_Passthrough_Window : MonoBehaviour
{
    public Renderer PassthroughRenderer;
    public ARCameraBackground arCameraBackground;
    private Material passthroughMaterial;

    void Start()
    {
    }

    void OnEnable()
    {
    }

    public void SetUpWindow() { 

        Debug.Log("PASSTHROUGH SETUP 1");

        // Ensure the renderer and material are assigned
        if (PassthroughRenderer != null)
        {
            // Renderer.material gives this renderer its own material instance, so writing its
            // texture leaves other objects that share the asset unchanged.
            passthroughMaterial = PassthroughRenderer.material;

            Debug.Log("PASSTHROUGH SETUP 2");

            // Ensure the ARCameraBackground is assigned
            if (arCameraBackground == null)
            {
                arCameraBackground = Camera.main.GetComponent<ARCameraBackground>();

                Debug.Log("PASSTHROUGH SETUP 3");
            }

            // Enable the ARCameraBackground (if disabled) to capture the passthrough texture
            if (arCameraBackground != null)
            {
                Debug.Log("PASSTHROUGH SETUP 4");
                arCameraBackground.enabled = true;
            }
        }
    }

    void Update()
    {
        // Ensure the ARCameraBackground is assigned
        if (arCameraBackground != null && passthroughMaterial != null)
        {
            // Update copies the texture on every frame rather than once, so the window keeps
            // showing whatever texture the background material currently holds.
            passthroughMaterial.mainTexture = arCameraBackground.material.mainTexture;

            Debug.Log("PASSTHROUGH GOING");
        }
    }
}
