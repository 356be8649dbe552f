// Stand-in for Unity's UnityEngine.Random (plain pseudo-random numbers from a System.Random; see README).

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_rng = new System.Random();

        // Float range is inclusive of both ends, as in Unity.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // Int range excludes max, as in Unity (returns min when max <= min).
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : s_rng.Next(minInclusive, maxExclusive);

        public static float value => (float)(s_rng.Next(0, 16777217) / 16777216.0);
    }
}
