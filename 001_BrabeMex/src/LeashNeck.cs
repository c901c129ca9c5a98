/*
 * Attaches a leash to an animal's neck by turning off physics collisions between each animal
 * collider and each leash collider. Removing the leash turns them back on, and bodies without a
 * Leash component are ignored.
 */
using UnityEngine;
using UnityEngine.Events;

public class LeashNeck : MonoBehaviour
{
    [SerializeField]
    private Animal animal;
    
    private Leash leash;

    public void PlaceLeash(Rigidbody body)
    {
        if (!body.TryGetComponent(out Leash l)) return;
        
        foreach (Collider cA in animal.GetColliders)
        {
            foreach (Collider cL in l.GetColliders)
            {
                // IgnoreCollision works per pair, so 10 animal colliders and 4 leash colliders
                // make 40 calls.
                Physics.IgnoreCollision(cA, cL, true);
            }
        }

        leash = l;
    }

    public void RemoveLeash(Rigidbody body)
    {
        if (!body.TryGetComponent(out Leash l)) return;
        
        foreach (Collider cA in animal.GetColliders)
        {
            foreach (Collider cL in l.GetColliders)
            {
                Physics.IgnoreCollision(cA, cL, false);
            }
        }

        leash = null;
    }
}
