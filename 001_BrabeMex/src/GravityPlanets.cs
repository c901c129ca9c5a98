/*
 * Each physics step while this body is not held, it pushes a Newton-style force onto the sun
 * rigidbody, computed from both masses and their distance. Grabbing pauses the force.
 */
using Autohand;
using NaughtyAttributes;
using UnityEngine;

public class GravityPlanets : MonoBehaviour
{
    public float gravitationalConstant = 6.674f;
    public Rigidbody sun;
    private bool isGrabbed;
    private Grabbable grabbable;
    private Rigidbody rb;

    [Button]
    void OnGrab()
    {
        isGrabbed = true;
    }
    [Button]
    void OnRelease()
    {
        isGrabbed = false;
    }

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        rb.freezeRotation = true;

        grabbable = GetComponent<Grabbable>();
        grabbable.onGrab.AddListener(OnGrab);
        grabbable.onRelease.AddListener(OnRelease);
    }

    void OnGrab(Hand hand, Grabbable grabbable)
    {
        isGrabbed = true;
    }

    void OnRelease(Hand hand, Grabbable grabbable)
    {
        isGrabbed = false;
    }

    void FixedUpdate()
    {
        if (!isGrabbed)
        {
            Attract(sun);
        }
    }

    void Attract(Rigidbody objToAttract)
    {
        Rigidbody rbToAttract = objToAttract.GetComponent<Rigidbody>();

        // This vector points from the sun toward this body, and the force on the sun is applied
        // along it.
        Vector3 posDistance = rb.position - rbToAttract.position;
        float distance = posDistance.magnitude;

        if (distance == 0f)
        {
            return;
        }

        // Example: G 6.674, masses 1 and 2 at distance 2 give 6.674 × 2 / 4 = 3.337. At distance 0
        // the method has already returned.
        float forceMagnitude = gravitationalConstant * (rb.mass * rbToAttract.mass) / Mathf.Pow(distance, 2);
        Vector3 gravityForce = posDistance.normalized * forceMagnitude;
        rbToAttract.AddForce(gravityForce);
    }
}
