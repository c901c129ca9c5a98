/*
 * Fires the configured event when a collision comes from a rigidbody whose object is tagged as a
 * hand.
 */
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Misc;

public class WhackAMoleHandler : MonoBehaviour
{
    [SerializeField]
    private UnityEvent OnCollideWithMole;

    private void OnCollisionEnter(Collision other)
    {
        if (other.rigidbody.gameObject.IsTaggedAs("hand"))
            OnCollideWithMole?.Invoke();
    }
}
