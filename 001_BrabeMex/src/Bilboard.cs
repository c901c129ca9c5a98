/*
 * Turns the object each frame to face the camera, or away from it when invert is set, rotating
 * around the vertical only. Uses the main camera when none is assigned.
 */
using UnityEngine;

public class Bilboard : MonoBehaviour
{
    [SerializeField]
    private Transform cam;
    public bool invert;
    private void Start()
    {
        if (cam == null)
        {
            cam = Camera.main.transform;
        }
    }
    private void Update()
    {
        Quaternion toRotation = Quaternion.LookRotation(Vector3.ProjectOnPlane((invert) ? (transform.position - cam.position).normalized : (cam.position - transform.position).normalized, Vector3.up), Vector3.up);
        // RotateTowards turns at most 5 degrees per frame, so the object eases toward the camera
        // at a rate that depends on frame rate.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, toRotation, 5);
    }
}
