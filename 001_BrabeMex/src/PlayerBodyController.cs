using UnityEngine;

/// <summary>
/// Settings of the player's physical body.
/// </summary>
public static class PlayerBodyController
{
    /// <summary>
    /// Copies a template Rigidbody's physics settings onto the body; position and velocity stay.
    /// </summary>
    public static void CopyRigidbodyComponent(Rigidbody body, Rigidbody template)
    {
        if (!body || !template) return;
        body.mass = template.mass;
        body.linearDamping = template.linearDamping;
        body.angularDamping = template.angularDamping;
        body.useGravity = template.useGravity;
        body.isKinematic = template.isKinematic;
        body.interpolation = template.interpolation;
        body.collisionDetectionMode = template.collisionDetectionMode;
        body.constraints = template.constraints;
    }
}
