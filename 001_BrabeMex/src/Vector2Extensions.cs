using UnityEngine;
using CreatorSpace;

public static class Vector2Extensions
{
    /// <summary>
    /// Returns if this vector contains any negatives
    /// </summary>
    /// <param name="vector"></param>
    /// <returns></returns>
    public static bool HasNegative(this Vector2 vector)
    {
        return vector.x < 0 || vector.y < 0;
    }

    /// <summary>
    /// Returns if this vector is greater in Y over X
    /// </summary>
    /// <param name="vector"></param>
    /// <returns></returns>
    public static bool IsVertical(this Vector2 vector) => Mathf.Abs(vector.y) > Mathf.Abs(vector.x);

    /// <summary>
    /// Returns the "direction" of a stick vector
    /// </summary>
    /// <param name="vector"></param>
    /// <returns></returns>
    public static StickDirection GetDirection(this Vector2 vector)
    {
        // True when horizontal magnitude dominates, despite the name; ties count as vertical.
        bool vert = Mathf.Abs(vector.x) > Mathf.Abs(vector.y);
        switch (vector.x)
        {
            case > 0:
                {
                    if (!vert) break;

                    return StickDirection.RIGHT;
                }
            case < 0:
                {
                    if (!vert) break;

                    return StickDirection.LEFT;
                }
        }
        switch (vector.y)
        {
            case > 0:
                {
                    if (vert) break;

                    return StickDirection.UP;
                }
            case < 0:
                {
                    // Ties such as (1, 1) resolve to UP or DOWN; only zero input yields NEUTRAL.
                    if (!vert)
                        return StickDirection.DOWN;
                    break;
                }
        }
        return StickDirection.NEUTRAL;
    }
}
