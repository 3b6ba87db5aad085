// Stand-in for Unity's Random: static random numbers from one System.Random, reseeded by InitState.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static global::System.Random rng = new global::System.Random(Environment.TickCount);

        public static void InitState(int seed) => rng = new global::System.Random(seed);

        // 0..1, both ends included.
        public static float value => (float)(rng.Next(0x1000001) / 16777216.0);

        // min..max-1; min when max <= min.
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);

        // min..max, both ends included (kept inside them despite float rounding).
        public static float Range(float minInclusive, float maxInclusive)
        {
            float r = minInclusive + (maxInclusive - minInclusive) * value;
            float lo = Math.Min(minInclusive, maxInclusive), hi = Math.Max(minInclusive, maxInclusive);
            return r < lo ? lo : r > hi ? hi : r;
        }
    }
}
