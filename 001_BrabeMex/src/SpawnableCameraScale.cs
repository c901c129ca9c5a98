/*
 * Widens the camera's field of view and moves its near clip plane outward as the object's x scale
 * grows.
 */
using UnityEngine;

public class SpawnableCameraScale : MonoBehaviour
{
    [SerializeField] private Camera camRef;

    private void Update()
    {
        if (camRef == null)
        {
            return;
        }
        var scale = transform.localScale.x;
        // For example, scale 1 gives a 53 degree field of view and a near plane of 0.111; the
        // field of view is clamped to 0–140.
        camRef.fieldOfView = Mathf.Clamp((27.1f * scale) + 25.9f, 0, 140);
        camRef.nearClipPlane =  (0.111f * Mathf.Pow(scale, 1.06f));
    }
}
