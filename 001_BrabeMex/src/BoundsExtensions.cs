using UnityEngine;

public static class BoundsExtensions
{
    /// <summary>
    /// The bounds grown to cover other as well; the bounds themselves are left as they were
    /// (callers assign the result).
    /// </summary>
    public static Bounds GrowBounds(this Bounds bounds, Bounds other)
    {
        bounds.Encapsulate(other);
        return bounds;
    }
}
