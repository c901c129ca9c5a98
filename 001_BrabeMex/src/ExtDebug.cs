using UnityEngine;

/// <summary>
/// Debug drawing of box casts: the box where the cast starts, the box where it ends, and the edges
/// that join them.
/// </summary>
public static class ExtDebug
{
    public static void DrawBoxCastBox(Vector3 origin, Vector3 halfExtents, Quaternion orientation, Vector3 direction, float distance, Color color)
    {
        direction.Normalize();
        Vector3[] start = Corners(origin, halfExtents, orientation);
        Vector3[] end = Corners(origin + direction * distance, halfExtents, orientation);
        DrawBox(start, color);
        DrawBox(end, color);
        for (int i = 0; i < 8; i++)
            Debug.DrawLine(start[i], end[i], color);
    }

    // The eight corners: the four of the box's top face, then the four below them, in the same order.
    private static Vector3[] Corners(Vector3 center, Vector3 half, Quaternion orientation)
    {
        var corners = new Vector3[8];
        int i = 0;
        foreach (float y in new[] { half.y, -half.y })
        foreach (var (x, z) in new[] { (half.x, half.z), (-half.x, half.z), (-half.x, -half.z), (half.x, -half.z) })
            corners[i++] = center + orientation * new Vector3(x, y, z);
        return corners;
    }

    private static void DrawBox(Vector3[] c, Color color)
    {
        for (int i = 0; i < 4; i++)
        {
            Debug.DrawLine(c[i], c[(i + 1) % 4], color);
            Debug.DrawLine(c[i + 4], c[(i + 1) % 4 + 4], color);
            Debug.DrawLine(c[i], c[i + 4], color);
        }
    }
}
