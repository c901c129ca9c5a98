/*
 * Enables or disables every collider in the colliders array together.
 */
using UnityEngine;

public class TractorCollisionHandler : MonoBehaviour
{
    public Collider[] colliders;

    public void ToggleColliders(bool val) 
    {
        foreach(Collider collider in colliders) 
        {
            collider.enabled = val;
        }
    }
}
