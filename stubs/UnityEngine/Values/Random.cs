// Stand-in for UnityEngine.Random (shared random number source).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_rng = new System.Random();

        // Float range: min and max both inclusive.
        public static float Range(float min, float max) => min + (float)s_rng.NextDouble() * (max - min);
        // Int range: max exclusive (returns min when max <= min).
        public static int Range(int min, int max) => max <= min ? min : s_rng.Next(min, max);
    }
}
