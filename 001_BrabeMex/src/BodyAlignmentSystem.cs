using UnityEngine;

/// <summary>
/// Direction checks for the player's body.
/// </summary>
public static class BodyAlignmentSystem
{
    /// <summary>
    /// True when the two directions point the same way within the threshold: the dot product of
    /// their normalized forms is at least threshold (1 is exactly the same way, 0 at right angles).
    /// A zero direction faces nowhere.
    /// </summary>
    public static bool IsFacingSameDirection(Vector3 direction, Vector3 other, float threshold)
    {
        if (direction.sqrMagnitude == 0f || other.sqrMagnitude == 0f) return false;
        return Vector3.Dot(direction.normalized, other.normalized) >= threshold;
    }
}
