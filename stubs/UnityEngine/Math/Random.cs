// Stand-in for UnityEngine's Random (engine math), written for this project's headless build.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static int s_Seed = Environment.TickCount;
        private static System.Random s_Rng = new System.Random(s_Seed);

        public static int seed
        {
            get { return s_Seed; }
            set { InitState(value); }
        }

        public static void InitState(int seed)
        {
            s_Seed = seed;
            // The same seed gives the System.Random sequence here, not the numbers Unity's own
            // generator gives for that seed.
            s_Rng = new System.Random(seed);
        }

        // [0, 1] inclusive, as in Unity.
        public static float value
        {
            get { return (float)(s_Rng.Next(0x1000001) / (double)0x1000000); }
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive > minInclusive)
                return s_Rng.Next(minInclusive, maxExclusive);
            if (maxExclusive == minInclusive)
                return minInclusive;
            return maxExclusive + 1 + s_Rng.Next(minInclusive - maxExclusive);
        }
    }
}
