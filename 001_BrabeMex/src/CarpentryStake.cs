/*
 * Moves a stake down into the ground once and can later free it for pulling. NailIn lowers it by
 * nailedDepth and is guarded by nailedIn. SetPullable clears that guard, enables grabbing and
 * locks x and z, so only vertical movement is left.
 */
using Autohand;
using NaughtyAttributes;
using UnityEngine;

public class CarpentryStake : MonoBehaviour
{
    [SerializeField] private float nailedDepth = 0.25f;

    private Grabbable grabbable;
    private Rigidbody rb;

    private bool nailedIn;
    
    private void Awake()
    {
        nailedIn = false;
        grabbable = GetComponent<Grabbable>();
        rb = GetComponent<Rigidbody>();
    }

    [Button]
    public void NailIn()
    {
        if (nailedIn) return;
        transform.position -= new Vector3(0, nailedDepth, 0);
        nailedIn = true;
    }
    
    [Button]
    public void SetPullable() 
    {
        nailedIn = false;
        grabbable.enabled = true;
        rb.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
    }

    [Button]
    public void UnsetPullable()
    {
        // Removes all constraints but leaves nailedIn and the grabbable as SetPullable set them.
        rb.constraints = RigidbodyConstraints.None;
    }
}
