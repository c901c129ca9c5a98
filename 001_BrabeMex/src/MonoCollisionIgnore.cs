/*
 * Turns physics collision on or off between this component's listed colliders and another object's
 * colliders, either a single given collider or every collider on a Rigidbody's GameObject and its
 * children. It calls Physics.IgnoreCollision once for each pair.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MonoCollisionIgnore : MonoBehaviour
{
    [SerializeField]
    private List<Collider> colliders;

    public void EnableCollision(Collider col)
    {
        foreach (Collider myCol in colliders)
        {
            Physics.IgnoreCollision(myCol, col, false);
        }
    }

    public void DisableCollision(Collider col)
    {
        foreach (Collider myCol in colliders)
        {
            Physics.IgnoreCollision(myCol, col, true);
        }
    }

    public void EnableCollision(Rigidbody rb)
    {
        // GetComponentsInChildren also returns colliders on the Rigidbody's own GameObject, and
        // the loops set each pair. With 2 listed and 3 found colliders, this makes 6 calls.
        Collider[] cols = rb.GetComponentsInChildren<Collider>();

        foreach (Collider theirCol in cols)
        {
            foreach (Collider myCol in colliders)
            {
                Physics.IgnoreCollision(myCol, theirCol, false);
            }
        }
    }

    public void DisableCollision(Rigidbody rb)
    {
        Collider[] cols = rb.GetComponentsInChildren<Collider>();

        foreach (Collider theirCol in cols)
        {
            foreach (Collider myCol in colliders)
            {
                Physics.IgnoreCollision(myCol, theirCol, true);
            }
        }
    }
}
