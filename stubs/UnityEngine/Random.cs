// Stand-in for the Unity engine: Random, the engine's seedable random numbers (views only).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random generator = new System.Random(0);

        /// <summary>Both bounds included.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);
        }

        /// <summary>The maximum is excluded; an empty range gives the minimum.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive <= minInclusive ? minInclusive : generator.Next(minInclusive, maxExclusive);
        }

        public static float value
        {
            get { return (float)generator.NextDouble(); }
        }

        /// <summary>A point spread evenly over the disc of radius 1.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                double r = System.Math.Sqrt(generator.NextDouble());
                double angle = generator.NextDouble() * 2 * System.Math.PI;
                return new Vector2((float)(r * System.Math.Cos(angle)), (float)(r * System.Math.Sin(angle)));
            }
        }
    }
}
