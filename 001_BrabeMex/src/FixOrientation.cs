/*
 * Records the local pose at Start; whenever the local rotation differs, restores both rotation and
 * position, so position drift alone stays.
 */
using UnityEngine;

public class FixOrientation : MonoBehaviour
{
    Vector3 OriginalGrabPos;
    Quaternion OriginalRot;

    private void Start()
    {
        OriginalGrabPos = transform.localPosition;
        OriginalRot = transform.localRotation;
    }
    private void Update()
    {
        if (transform.localRotation != OriginalRot)
        {
            transform.localRotation = OriginalRot;
            transform.localPosition = OriginalGrabPos;

        }
    }
}
