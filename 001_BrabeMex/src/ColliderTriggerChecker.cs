/*
 * While a collider carrying FollowMultimeterWhenHeld sits inside this trigger, it is marked as
 * placed; colliders without that component are ignored.
 */
using UnityEngine;

// Ensure that the GameObject has a Collider component
[RequireComponent(typeof(Collider))]
public class ColliderTriggerChecker : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        FollowMultimeterWhenHeld prong = other.GetComponent<FollowMultimeterWhenHeld>();
        if (prong != null)
        {
            prong.SetPlaced(true);
        }
    }

    /// <summary>
    /// Leaving snaps the prong back to its follow target.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        FollowMultimeterWhenHeld prong = other.GetComponent<FollowMultimeterWhenHeld>();
        if (prong != null)
        {
            prong.SetPlaced(false);
        }
    }
}
