using UnityEngine;

/// <summary>
/// Helpers for the player's physical body.
/// </summary>
public static class PlayerBodyController
{
    /// <summary>
    /// Copies a template Rigidbody's settings onto the player's body (its motion is kept).
    /// </summary>
    public static void CopyRigidbodyComponent(Rigidbody target, Rigidbody source)
    {
        if (target == null || source == null) return;
        target.mass = source.mass;
        target.linearDamping = source.linearDamping;
        target.angularDamping = source.angularDamping;
        target.useGravity = source.useGravity;
        target.isKinematic = source.isKinematic;
        target.interpolation = source.interpolation;
        target.collisionDetectionMode = source.collisionDetectionMode;
        target.constraints = source.constraints;
    }
}
