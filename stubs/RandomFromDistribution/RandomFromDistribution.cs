// Stands in for the "Random From Distributions" asset's RandomFromDistribution (samples from named distributions over UnityEngine.Random).
using System;

public static class RandomFromDistribution
{
    // A normal sample with the given mean and standard deviation (Box-Muller).
    public static float RandomNormalDistribution(float mean, float std_dev)
    {
        double u1 = 1.0 - UnityEngine.Random.value;
        if (u1 <= 0) u1 = double.Epsilon;
        double u2 = UnityEngine.Random.value;
        double z = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2.0 * Math.PI * u2);
        return mean + (float)(z * std_dev);
    }
}
