/*
 * Attaches a trigger capsule to the main camera, at the camera's origin and facing its forward.
 * The last instance to run Awake is exposed through the static field.
 */
using UnityEngine;

[RequireComponent(typeof(CapsuleCollider))]
public class HeadsetLook : MonoBehaviour
{
    public static HeadsetLook instance;
    CapsuleCollider capsuleCollider;

    void Awake()
    {
        instance = this;
        capsuleCollider = GetComponent<CapsuleCollider>();
    }

    private void Start()
    {
        Camera mainCam = Camera.main;

        transform.SetParent(mainCam.transform);
        transform.localPosition = Vector3.zero;
        transform.forward = mainCam.transform.forward;

        capsuleCollider.isTrigger = true;
    }
}
