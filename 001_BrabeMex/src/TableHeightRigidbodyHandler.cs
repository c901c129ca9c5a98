/*
 * Gathers every Rigidbody beneath ragdollRoot, plus the root's own, on Start. FreezeRb zeroes
 * their linear and angular velocities and makes them kinematic. FixedUpdate then counts freezeTime
 * down and makes them non-kinematic again.
 */
using System.Collections.Generic;
using UnityEngine;

public class TableHeightRigidbodyHandler : MonoBehaviour
{
    //Rigidbodies associated with the ragdoll.
    //They will have an amount of time in seconds at which they will be kinematic.
    [SerializeField]
    private List<Rigidbody> rigidbodies = new List<Rigidbody>();
    [SerializeField]
    [Tooltip("This is the root of the ragdoll. The rigidbody with all other rigidbodys as children of this, ususally the pelvis.")]
    private Transform ragdollRoot;
    [Tooltip("Amount of time in seconds the rigidbodies will remain kinematic before being set back to non kinematic.")]
    [SerializeField]
    private float freezeTime = 1;
    private float timer;
    private bool unfreeze;

    private void Start()
    {
        timer = 0.0f;
        rigidbodies = GetRigidbodiesInChildren(ragdollRoot);
        // The child search never includes the root itself, so its Rigidbody is appended here; the
        // list replaces anything assigned in the inspector.
        rigidbodies.Add(ragdollRoot.GetComponent<Rigidbody>());
    }

    private void FixedUpdate()
    {
        if (unfreeze)
        {
            // Example: freezeTime 1 with fixedDeltaTime 0.02 counts down for roughly 50 physics
            // steps, and the first step that finds the timer at or below zero unfreezes.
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

    /// <summary>
    /// Calling this again while frozen restarts the countdown from the full freezeTime.
    /// </summary>
    public void FreezeRb()
    {
        foreach (Rigidbody rb in rigidbodies)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.isKinematic = true;
        }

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

    private List<Rigidbody> GetRigidbodiesInChildren(Transform parent)
    {
        List<Rigidbody> childRigidbodies = new List<Rigidbody>();

        // Enumerating a Transform yields its direct children; the recursion builds a depth-first
        // list with each parent before its descendants.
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
