/*
 * Forwards this object's physics callbacks to six UnityEvents, so listeners assigned in the
 * Inspector or from code can react to collisions and trigger contacts on this object. Each Unity
 * message invokes the matching event with the same argument.
 */
using UnityEngine;
using UnityEngine.Events;

public class CollisionRelay : MonoBehaviour
{
    // Relays for receiving collisions
    public UnityEvent<Collision> collisionEnter;
    public UnityEvent<Collision> collisionStay;
    public UnityEvent<Collision> collisionExit;
    public UnityEvent<Collider> triggerEnter;
    public UnityEvent<Collider> triggerStay;
    public UnityEvent<Collider> triggerExit;

    /// <summary>
    /// Unity sends collision messages only when one of the bodies has a Rigidbody, and sends
    /// trigger messages only when one collider is marked as a trigger.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        // Invoke runs with no null check, so each event field needs an instance; Unity serializes
        // public UnityEvent fields into one.
        collisionEnter.Invoke(collision);
    }

    private void OnCollisionStay(Collision collision)
    {
        collisionStay.Invoke(collision);
    }

    private void OnCollisionExit(Collision collision)
    {
        collisionExit.Invoke(collision);
    }

    private void OnTriggerEnter(Collider other)
    {
        triggerEnter.Invoke(other);
    }

    private void OnTriggerStay(Collider other)
    {
        triggerStay.Invoke(other);
    }

    private void OnTriggerExit(Collider other)
    {
        triggerExit.Invoke(other);
    }
}
