// Stand-in for Unity's UnityEngine.Random: pseudo-random numbers for game code.
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        // A float in [0, 1].
        public static float value
        {
            get
            {
                lock (generator) return (float)(generator.Next(0, 16777217) / 16777216.0);
            }
        }

        // A float between min and max, both included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        // An int from min up to max, max excluded (min when they are equal).
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            lock (generator) return generator.Next(minInclusive, maxExclusive);
        }
    }
}
