using UnityEngine;

/// <summary>
/// Casts the arc a thrown point follows under gravity, as the teleport arc draws it.
/// </summary>
public static class Ballistics
{
    /// <summary>
    /// Samples the arc from origin along direction at the given speed, one sample every resolution
    /// seconds up to maxTime, and casts a line between each pair of samples. Returns how many
    /// samples lie before the first hit: fewer than samples.Length when something was hit (hit then
    /// holds it), samples.Length when nothing was.
    /// </summary>
    public static int ArcCast(Vector3 origin, Vector3 direction, float velocity, float resolution, float maxTime,
        out Vector3[] samples, out RaycastHit hit)
    {
        samples = new Vector3[Mathf.FloorToInt(maxTime / resolution) + 1];
        hit = default(RaycastHit);
        Vector3 start = direction.normalized * velocity;
        for (int i = 0; i < samples.Length; i++)
        {
            float t = i * resolution;
            samples[i] = origin + start * t + Physics.gravity * (0.5f * t * t);
            if (i > 0 && Physics.Linecast(samples[i - 1], samples[i], out hit))
            {
                return i;
            }
        }
        return samples.Length;
    }
}
