/*
 * Tracks whether any AED pad touches this trigger. Colliders are matched through their attached
 * rigidbody's tag.
 */
using UnityEngine;
using BrabeMex.Misc;

public class PadDetector : MonoBehaviour
{
    /// <summary>
    /// A count rather than a bool, so a pad with several colliders stays detected. For example, two
    /// colliders enter (count 2) and one leaves (count 1), and HasPad is still true.
    /// </summary>
    private int _padCount = 0;

    public bool HasPad => _padCount > 0;

    private void OnTriggerEnter(Collider other)
    {
        if (other.attachedRigidbody && other.attachedRigidbody.gameObject.IsTaggedAs("aed_pad"))
        {
            _padCount++;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.attachedRigidbody && other.attachedRigidbody.gameObject.IsTaggedAs("aed_pad"))
        {
            _padCount--;
        }
    }
}
