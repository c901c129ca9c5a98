/*
 * Each LateUpdate, turns the forward axis straight away from the main camera, mirroring its
 * position through the object.
 */
using UnityEngine;

public class BillboardSimple : MonoBehaviour
{
    private Camera cachedCamera;
    private void Start()
    {
        cachedCamera = Camera.main;
    }

    private void LateUpdate()
    {
        if(cachedCamera != null)
        transform.LookAt(2 * transform.position - cachedCamera.transform.position);
    }
}
