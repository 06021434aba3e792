// Stand-in for Unity's engine (UnityEngine.Random): a random number generator, shared and
// seedable. Range(int, int) excludes its maximum; Range(float, float) and value include theirs.
namespace UnityEngine
{
    public static partial class Random
    {
        const long k_steps = 1 << 24;

        static System.Random s_random = new System.Random();

        public static void InitState(int seed)
        {
            s_random = new System.Random(seed);
        }

        /// <summary>
        /// A number in [0, 1], both ends included.
        /// </summary>
        public static float value
        {
            get { return (float)(s_random.NextInt64(0, k_steps + 1) / (double)k_steps); }
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        /// <summary>
        /// A whole number in [min, max); with max below min, one in (max, min].
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            if (minInclusive < maxExclusive)
            {
                return (int)s_random.NextInt64(minInclusive, maxExclusive);
            }
            return (int)(maxExclusive + 1 + s_random.NextInt64((long)minInclusive - maxExclusive));
        }
    }
}
