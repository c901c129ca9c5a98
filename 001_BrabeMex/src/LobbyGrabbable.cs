/*
 * Records the object's pose in Start. If the object later falls below y = -0.5, its velocities are
 * zeroed while its Rigidbody is kinematic, and it is put back at that pose before physics resumes.
 */
using UnityEngine;

public class LobbyGrabbable : MonoBehaviour
{
    private Vector3 startingPos;
    private Quaternion startingRot;
    private Rigidbody rb;

    void Start()
    {
        startingPos = transform.position;
        startingRot = transform.rotation;

        rb = this.GetComponent<Rigidbody>();
    }

    void Update()
    {
        if(transform.position.y < -.5)
        {
            rb.isKinematic = true;
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            transform.SetPositionAndRotation(startingPos, startingRot);
            rb.isKinematic = false;
        }
    }
}
