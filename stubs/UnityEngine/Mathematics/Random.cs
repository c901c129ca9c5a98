// Stands in for Unity.Mathematics.Random: a seeded pseudo-random generator (xorshift), so the same seed gives the same numbers.
namespace Unity.Mathematics
{
    public struct Random
    {
        public uint state;

        public Random(uint seed)
        {
            state = seed == 0 ? 0x6E624EB7u : seed;
        }

        uint NextState()
        {
            uint x = state;
            x ^= x << 13;
            x ^= x >> 17;
            x ^= x << 5;
            state = x;
            return x;
        }

        public double NextDouble(double min, double max)
        {
            double unit = NextState() / 4294967296.0;
            return min + (max - min) * unit;
        }
    }
}
