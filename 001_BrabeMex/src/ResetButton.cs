using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Warps this object to a point and holds its rigidbodies kinematic for freezeTime seconds, so old
/// momentum does not carry over the warp.
/// </summary>
public class ResetButton : MonoBehaviour
{
    //Rigidbodies associated with the ragdoll.
    //They will have an amount of time in seconds at which they will be kinematic.
    [SerializeField]
    private List<Rigidbody> rigidbodies = new List<Rigidbody>();
    [SerializeField]
    private Transform pointToWarpTo;
    [SerializeField]
    private bool isRagdoll; //used fot collecting ragdolls from children
    [Tooltip("Amount of time in seconds the rigidbodies will remain kinematic before being set back to non kinematic.")]
    [SerializeField]
    private float freezeTime = 0.4f;
    private float timer;
    private bool unfreeze;

    [SerializeField]
    private ParticleSystem Particle;
    [SerializeField]
    private AudioSource SoundEffect;

    private void Start()
    {
        timer = 0.0f;
        if (isRagdoll)
        {
            // The ragdoll search replaces the serialized list entirely.
            rigidbodies = GetRigidbodiesInChildren(transform);
        }
        // The child search skips this transform, so its own rigidbody, if any, is added here.
        Rigidbody ownRigidbody = transform.GetComponent<Rigidbody>();
        if (ownRigidbody != null)
        {
            rigidbodies.Add(ownRigidbody);
        }
        
    }

    public void PressButton() 
    { 
        ResetObjects();
        // The sound plays only when a particle system is assigned. It also needs SoundEffect.
        if(Particle != null)
        {
            Particle.Play();
            SoundEffect.PlayOneShot(SoundEffect.clip);
        }
        
    }

    private void FixedUpdate()
    {
        if (unfreeze)
        {
            // With freezeTime 0.4 and a 0.02 s fixed step, this counts down for about 20 steps
            // before unfreezing.
            if (timer > 0)
            {
                timer -= Time.fixedDeltaTime;
            }
            else if (timer <= 0)
            {
                UnfreezeRigidbodies();
            }
        }
    }

    //When the button is pressed...
    public void ResetObjects()
    {
        foreach (Rigidbody rb in rigidbodies)
        {
            // Velocities are zeroed before the body turns kinematic, so nothing is kept for when
            // it unfreezes.
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.isKinematic = true;
        }

        // Only this transform is moved. Child bodies travel with it because they are its children.
        transform.position = pointToWarpTo.position;
        transform.rotation = pointToWarpTo.rotation;

        // Pressing again during a freeze restarts the full freezeTime.
        timer = freezeTime;
        unfreeze = true;

        
    }

    private void UnfreezeRigidbodies()
    {
        foreach (Rigidbody rb in rigidbodies)
        {
            rb.isKinematic = false;
        }

        unfreeze = false;
    }

    /// <summary>
    /// Depth-first search that leaves out the parent itself.
    /// </summary>
    private List<Rigidbody> GetRigidbodiesInChildren(Transform parent)
    {
        List<Rigidbody> childRigidbodies = new List<Rigidbody>();

        foreach (Transform child in parent)
        {
            Rigidbody rb = child.GetComponent<Rigidbody>();
            if (rb != null)
            {
                childRigidbodies.Add(rb);
            }

            // Recursively search for Rigidbody components in the child's children
            childRigidbodies.AddRange(GetRigidbodiesInChildren(child));
        }

        return childRigidbodies;
    }
}
