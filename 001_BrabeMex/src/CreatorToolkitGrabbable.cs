/*
 * Moves physics settings from a supplied rigidbody onto this grabbable's own body, then wires that
 * body into the grabbable and, if present, its network controller. The network controller is given
 * the same body and climbable. GetPhotonView just exposes the serialized view.
 */
using Autohand;
using NaughtyAttributes;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Added to grabbables spawned by the world creator toolkit.
/// Initializes grabbables with new rigidbody.
/// </summary>
public class CreatorToolkitGrabbable : MonoBehaviour
{
    [SerializeField] private Grabbable grab;
    [SerializeField] GrabbableNetworkController gnc;
    [SerializeField] private PhotonView photonView;
    [SerializeField] private Rigidbody body;
    [SerializeField] private Climbable climbable;

    public void Initialize(Rigidbody rb)
    {   
        if(rb == null) return;
        // When rb is already the own body, copying and destroying are skipped and only the wiring
        // below runs.
        if (body != rb)
        {            
            body.mass = rb.mass;
            body.linearDamping = rb.linearDamping;
            body.angularDamping = rb.angularDamping;
            body.useGravity = rb.useGravity;
            body.constraints = rb.constraints;
            body.interpolation = rb.interpolation;
            body.collisionDetectionMode = rb.collisionDetectionMode;
            body.isKinematic = rb.isKinematic;
            body.excludeLayers = rb.excludeLayers;
            body.detectCollisions = rb.detectCollisions;
            body.automaticCenterOfMass = rb.automaticCenterOfMass;
            body.automaticInertiaTensor = rb.automaticInertiaTensor;
            // The automatic flags are copied first, so center of mass and inertia are only taken
            // from rb when they are not recomputed by the engine.
            if (!body.automaticCenterOfMass)
                body.centerOfMass = rb.centerOfMass;

            if (!body.automaticInertiaTensor)
            {
                body.inertiaTensor = rb.inertiaTensor;
                body.inertiaTensorRotation = rb.inertiaTensorRotation;
            }
            
            // Destroying the source leaves this object with a single rigidbody, so callers must
            // not use rb afterwards.
            Destroy(rb);
        }
        
        // The grabbable must point at the surviving body, or grabbing would target the removed
        // one.
        grab.body = body;

        if (gnc)
        {
            gnc.InitializeManually(body, climbable);
        }
    }

    public PhotonView GetPhotonView()
    {
        return photonView;
    }
}
