/*
 * When a collider on one of the chosen layers hits this object, it lifts that object's
 * GrabbableNetworkController by upTP along local Y. It then zeroes the grabbable body's linear
 * velocity, so the object does not keep falling.
 */
using System;
using UnityEngine;
using Unity.XR.CoreUtils;

public class GroundCatcher : MonoBehaviour
{
    [SerializeField] private float upTP = 0.5f;
    [SerializeField] private LayerMask layerMask;
    private void OnCollisionEnter(Collision collision)
    {
        if (!LayerMaskExtensions.Contains(layerMask, collision.collider.gameObject.layer)) return;
        GrabbableNetworkController gnc = collision.transform.GetComponentInParent<GrabbableNetworkController>();
        if (gnc)
        {
            Vector3 tp = gnc.transform.localPosition + new Vector3(0,upTP,0);
            // The lift is applied in the parent's space. For example, with upTP 0.5 a local
            // position of (1, 0, 2) becomes (1, 0.5, 2).
            gnc.transform.localPosition = tp;
            gnc.GetGrabbable.body.linearVelocity = Vector3.zero;
        }
    }
}
