// Stand-in for Unity's Random: one shared generator, seeded anew on each world reset so runs repeat; Range(int, int) excludes max, Range(float, float) includes it.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Generator = new System.Random();

        internal static void Reset() { s_Generator = new System.Random(0); }

        /// <summary>An int in [min, max); if max &lt; min, in (max, min]; min when they are equal.</summary>
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (max > min) return min + (int)(s_Generator.NextDouble() * ((long)max - min));
            return min - (int)(s_Generator.NextDouble() * ((long)min - max));
        }

        /// <summary>A float between min and max, both included (either order).</summary>
        public static float Range(float min, float max) { return min + (max - min) * value; }

        /// <summary>A float in [0, 1].</summary>
        public static float value { get { return (float)(s_Generator.Next(0, 16777217) / 16777216.0); } }
    }
}
