// Stand-in for UnityEngine.Random: a xorshift128 generator, the same sequence for the same InitState seed.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint x, y, z, w;

        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            x = (uint)seed;
            y = x * 1812433253u + 1u;
            z = y * 1812433253u + 1u;
            w = z * 1812433253u + 1u;
        }
        static uint next()
        {
            uint t = x ^ (x << 11);
            x = y; y = z; z = w;
            return w = w ^ (w >> 19) ^ t ^ (t >> 8);
        }

        // 0..1, both ends included
        static float value => (next() & 0x007FFFFFu) / 8388607f;

        // min and max included
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        // min included, max excluded; min when they are equal
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)(minInclusive + next() % (uint)((long)maxExclusive - minInclusive));
            if (minInclusive > maxExclusive) return (int)(minInclusive - next() % (uint)((long)minInclusive - maxExclusive));
            return minInclusive;
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI, r = Mathf.Sqrt(value);
                return new Vector2(r * Mathf.Cos(angle), r * Mathf.Sin(angle));
            }
        }
        public static Vector3 onUnitSphere
        {
            get
            {
                float zz = value * 2f - 1f, angle = value * 2f * Mathf.PI, r = Mathf.Sqrt(1f - zz * zz);
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), zz);
            }
        }
    }
}
