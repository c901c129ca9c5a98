/*
 * Spins the object every frame, in edit mode too, about a local-space axis through a pivot shifted
 * by offset from its position.
 */
using UnityEngine;

[ExecuteAlways]
public class RotationAnimation : MonoBehaviour
{
    public float degreesPerSecond;
    public Vector3 axis;

    public Vector3 offset;

    private void OnEnable()
    {
        // Enabling clears any accumulated spin, so each enable starts from the unrotated local
        // pose.
        transform.localRotation = Quaternion.identity;
    }

    private void Update()
    {
        transform.RotateAround(transform.position + offset, transform.TransformDirection(axis), degreesPerSecond * Time.deltaTime);
    }

}
