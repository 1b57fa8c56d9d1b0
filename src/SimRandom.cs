using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The sim's random numbers: one seeded sequence, so a game replays the same way from the
    /// same seed. Each new SimRandom (a new Sim makes one) starts the sequence the static
    /// methods draw from.
    /// </summary>
    public class SimRandom
    {
        static SimRandom current;
        static readonly object randomLock = new object();

        System.Random random;

        public SimRandom() : this(0)
        {
        }

        public SimRandom(int seed)
        {
            random = new System.Random(seed);
            lock (randomLock)
            {
                current = this;
            }
        }

        static System.Random Current()
        {
            if (current == null)
            {
                new SimRandom();
            }
            return current.random;
        }

        /// <summary>
        /// From min up to but not including max; min when max is not above it.
        /// </summary>
        public static int Range(int min, int max)
        {
            if (max <= min)
                return min;
            lock (randomLock)
            {
                return Current().Next(min, max);
            }
        }

        /// <summary>
        /// From min to max.
        /// </summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * Value01();
        }

        /// <summary>
        /// From 0 up to but not including 1.
        /// </summary>
        public static float Value01()
        {
            lock (randomLock)
            {
                return (float)Current().NextDouble();
            }
        }

        /// <summary>
        /// A flat offset on the ground, x and z each from -range to range.
        /// </summary>
        public static Vector3 RandomVec(float range)
        {
            return new Vector3(Range(-range, range), 0f, Range(-range, range));
        }
    }
}
