using UnityEngine;

public static class Vector3Extensions
{
    /// <summary>
    /// Returns if this vector contains any negatives
    /// </summary>
    /// <param name="vector"></param>
    /// <returns></returns>
    public static bool HasNegative(this Vector3 vector)
    {
        return vector.x < 0 || vector.y < 0 || vector.z < 0;
    }

    /// <summary>
    /// Returns if this vector contains vertical values
    /// </summary>
    /// <param name="vector"></param>
    /// <returns></returns>
    public static bool IsVertical(this Vector3 vector) => vector.y != 0;

    /// <summary>
    /// Returns the cardinal equivalent of any vector
    /// </summary>
    /// <param name="vector"></param>
    /// <returns></returns>
    public static Vector3 GetHorizontalCardinal(this Vector3 vector) {

        // Sign returns 1 for zero, which is harmless here since the rounded magnitude is then 0.
        float sx = Mathf.Sign(vector.x);
        float sz = Mathf.Sign(vector.z);

        float x = Mathf.Abs(vector.x);
        float z = Mathf.Abs(vector.z);

        // Rounds each axis on its own, so (0.6, y, 0.7) gives (1, 0, 1), not one direction; values
        // above 1.5 round to 2 or more.
        float rx = Mathf.Round(x);
        float rz = Mathf.Round(z);

        return new Vector3(rx * sx, 0, rz * sz);
    }
}
