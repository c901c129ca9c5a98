/*
 * Copies a reference transform's local rotation onto another object when RotateObject is called.
 */
using UnityEngine;

public class RotateToTransform : MonoBehaviour
{
    public Transform rotation;
    public GameObject objectToRotate;

    public void RotateObject()
    {
        objectToRotate.transform.localRotation = rotation.localRotation;
    }
}
