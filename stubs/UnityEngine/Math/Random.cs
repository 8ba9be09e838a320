// Stand-in for UnityEngine.Random (Unity engine random numbers), written from its documented behaviour.
namespace UnityEngine
{
    /// <summary>
    /// value stays below 1 here because it uses NextDouble, while Unity's value can be exactly 1.
    /// </summary>
    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static float value => (float)generator.NextDouble();

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                return generator.Next(minInclusive, maxExclusive);
            }
            if (minInclusive > maxExclusive)
            {
                return minInclusive - generator.Next(0, minInclusive - maxExclusive);
            }
            return minInclusive;
        }
    }
}
