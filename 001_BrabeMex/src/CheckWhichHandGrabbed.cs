/*
 * Raises onLeft when the given Hand is a left hand and onRight otherwise. The Collider overload
 * first looks for a Hand on the collider's attached Rigidbody and ignores colliders without one.
 */
using UnityEngine;
using UnityEngine.Events;
using Autohand;

public class CheckWhichHandGrabbed :MonoBehaviour
{
    public UnityEvent onLeft, onRight;

    public void Check(Hand hand, Grabbable grab)
    {
        if(hand.left) onLeft?.Invoke();
        else onRight?.Invoke();
    }

    public void Check(Hand hand)
    {
        if(hand.left) onLeft?.Invoke();
        else onRight?.Invoke();
    }

    public void Check(Collider col)
    {
        if(!col.attachedRigidbody) return;
        if(!col.attachedRigidbody.TryGetComponent(out Hand hand)) return;
        Check(hand);
    }
 
}
