/*
 * Each frame, copies the camera's rotation with its x and z quaternion components zeroed, leaving
 * a rotation about the vertical axis.
 */
using UnityEngine;

public class XRCameraOrientationTracker : MonoBehaviour
{
    public Transform CameraReference;

    private void Update()
    {
        Quaternion temp = CameraReference.rotation;
        temp.x = 0f;
        temp.z = 0f;

        transform.rotation = temp;
    }
}
