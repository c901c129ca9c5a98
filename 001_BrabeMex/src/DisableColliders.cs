using UnityEngine;
using MyBox;
using VXR;
using VXR.Event;
using VXR.Utilities;

public class DisableColliders : MonoBehaviour
{

    /* 
     * Function calculates contact point of collision collider and the collider it collides with
     * Raycast from point on the collider and the direction the hull is colliding on
     * Check if collided item has the colliders to disable
     * Disable the BoxCollider and MeshCollider
     */
    private void OnCollisionEnter(Collision collision)
    {
        foreach (ContactPoint contact in collision.contacts)
        {
            // The ray goes back along the contact normal into the hit surface to find which
            // collider was struck.
            if (Physics.Raycast(contact.point, -contact.normal, out RaycastHit hit))
            {
                BoxCollider _boxCollider = hit.collider.GetComponent<BoxCollider>();
                MeshCollider _meshCollider = hit.collider.GetComponent<MeshCollider>();
                
                // Only box and mesh colliders count, and the collider is turned off on every
                // contact.
                if (_boxCollider != null || _meshCollider != null)
                {
                    hit.collider.enabled = false;
                }
            }
        }
    }

}
