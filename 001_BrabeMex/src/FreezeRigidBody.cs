/*
 * Awake gathers the rigidbodies on this object and its children, replacing any inspector list; the
 * methods turn gravity off or on for each.
 */
using UnityEngine;

public class FreezeRigidBody : MonoBehaviour
{
    [SerializeField]
    Rigidbody[] RBArray;

    private void Awake()
    {
        RBArray = GetComponentsInChildren<Rigidbody>();
    }

    public void FreezeAll()
    {
        for (int i = 0; i < RBArray.Length; i++)
        {
            RBArray[i].useGravity = false;
        }
    }

    public void UnFreezeAll()
    {
        for (int i = 0; i < RBArray.Length; i++)
        {
            RBArray[i].useGravity = true;
        }
    }
}
