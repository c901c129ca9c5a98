/*
 * Turns this object toward the main camera every frame, then applies an optional Euler rotation
 * offset on top.
 */
using UnityEngine;

public class LookAtLocalPlayer : MonoBehaviour
{
    Camera localCamera;
    public float xAxisRotationOffset;
    public float yAxisRotationOffset;
    public float zAxisRotationOffset;


    private void Awake()
    {
        localCamera = Camera.main;
    }

    private void Update()
    {
        transform.LookAt(localCamera.transform);
        if (xAxisRotationOffset + yAxisRotationOffset + zAxisRotationOffset != 0)
        {
            // The offset is multiplied on the right, so it rotates about the object's own axes
            // after LookAt.
            transform.rotation *= Quaternion.Euler(xAxisRotationOffset, yAxisRotationOffset, zAxisRotationOffset);
        }
    }
}
