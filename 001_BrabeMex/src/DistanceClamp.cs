using UnityEngine;
using UnityEngine.XR.Hands;

public class DistanceClamp : MonoBehaviour
{
    public float ropeLength;
    public bool grabbed;
    public SimplePickupable simple;
    public Rigidbody handRb;
    public Rigidbody ropeEndRb; // Rigidbody for the rope end object

    void Start()
    {

    }

    void Update()
    {

    }

    /// <summary>
    /// The check runs on the physics step, where the rigidbody positions are updated.
    /// </summary>
    public void FixedUpdate()
    {
        if (grabbed)
        {
            // Calculate the direction and distance from the rope end to the hand
            float maxDistance = ropeLength *1.05f;
            Vector3 directionToHand = handRb.position - ropeEndRb.position;

            // Release the grab if the distance exceeds the rope length
            if (directionToHand.magnitude > maxDistance)
            {
                simple.DeselectEvent();
                // Clearing the flag stops a repeated deselect on later steps.
                grabbed = false;
            }
        }
    }

    public void WhenGrabbed()
    {
        // The grab only counts when the pickup supplies a hand rigidbody.
        handRb = simple.handRb;
        if (handRb != null)
        {
            grabbed = true;
        }
    }

    public void WhenReleased()
    {
        grabbed = false;
    }
}
