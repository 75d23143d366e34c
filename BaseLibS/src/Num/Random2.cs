using System;

namespace BaseLibS.Num
{
    /// <summary>
    /// Seeded random numbers: the same seed gives the same sequence.
    /// </summary>
    [Serializable]
    public class Random2
    {
        private readonly Random random;

        public Random2(int seed)
        {
            random = new Random(seed);
        }

        /// <summary>
        /// A random permutation of 0 .. n-1 (Fisher-Yates).
        /// </summary>
        public int[] NextPermutation(int n)
        {
            int[] result = ArrayUtils.ConsecutiveInts(n);
            for (int i = n - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int tmp = result[i];
                result[i] = result[j];
                result[j] = tmp;
            }
            return result;
        }
    }
}
