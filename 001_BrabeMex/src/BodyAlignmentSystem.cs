using UnityEngine;

/// <summary>
/// Direction checks for the player's body.
/// </summary>
public static class BodyAlignmentSystem
{
    /// <summary>
    /// Whether two directions point the same way: the dot product of their unit vectors reaches the
    /// threshold (1 is exactly the same way, 0 at right angles). A zero vector never counts.
    /// </summary>
    public static bool IsFacingSameDirection(Vector3 direction, Vector3 other, float threshold)
    {
        if (direction == Vector3.zero || other == Vector3.zero) return false;
        return Vector3.Dot(direction.normalized, other.normalized) >= threshold;
    }
}
