/*
 * Turns this object every frame so that its forward axis points at the main camera cached in
 * Start.
 */
using UnityEngine;

public class TransformFaceCamera : MonoBehaviour
{
    private Camera cachedCamera;
    
    private void Start()
    {
        cachedCamera = Camera.main;
    }

    private void Update()
    {
        transform.LookAt(cachedCamera.transform.position);
    }
}
