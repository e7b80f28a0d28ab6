namespace Daldevel.Utils
{
    using System;

    /// <summary>
    /// Thread-safe pseudo-random numbers (not for secrets).
    /// </summary>
    public static class RandomUtils
    {
        private static readonly Random Random = new Random();

        /// <summary>
        /// A number from minValue (included) to maxValue (excluded), as Random.Next.
        /// </summary>
        public static int Next(int minValue, int maxValue)
        {
            lock (Random)
            {
                return Random.Next(minValue, maxValue);
            }
        }

        public static int Next(int maxValue)
        {
            return Next(0, maxValue);
        }
    }
}
