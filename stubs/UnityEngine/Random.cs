// Stand-in for Unity's UnityEngine.Random (plain pseudo-random numbers from a System.Random; see README).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_rng = new System.Random();

        // Host/test API: reseed for reproducible runs (Unity's own name).
        public static void InitState(int seed) { s_rng = new System.Random(seed); }

        // Float range is inclusive of both ends, as in Unity.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // Int range excludes max, as in Unity (returns min when max <= min).
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : s_rng.Next(minInclusive, maxExclusive);

        public static float value => (float)(s_rng.Next(0, 16777217) / 16777216.0);

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = s_rng.NextDouble() * Math.PI * 2.0;
                double radius = Math.Sqrt(s_rng.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }
    }
}
