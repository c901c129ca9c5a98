/*
 * On Start, copies this object's position and rotation to the main camera; GetInstance falls back
 * to a scene search when the static field is null.
 */
using UnityEngine;

public class CameraLocation : MonoBehaviour
{
    private static CameraLocation Instance;

    public static CameraLocation GetInstance()
    {
        if (Instance == null)
            return FindAnyObjectByType(typeof(CameraLocation)) as CameraLocation;
        return Instance;
    }
    void Start()
    {
        Camera.main.transform.position = transform.position;
        Camera.main.transform.rotation = transform.rotation;
    }
}
