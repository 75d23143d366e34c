using System;

namespace BaseLibS.Num
{
    /// <summary>
    /// A seeded random generator with random permutations and normal draws.
    /// </summary>
    [Serializable]
    public class Random2 : Random
    {
        public Random2(int seed) : base(seed) { }

        /// <summary>
        /// A random permutation of 0, ..., n-1 (Fisher-Yates shuffle).
        /// </summary>
        public int[] NextPermutation(int n)
        {
            int[] perm = ArrayUtils.ConsecutiveInts(n);
            for (int i = n - 1; i > 0; i--)
            {
                int j = Next(i + 1);
                int t = perm[i];
                perm[i] = perm[j];
                perm[j] = t;
            }
            return perm;
        }

        /// <summary>
        /// A standard normal draw (Box-Muller).
        /// </summary>
        public double NextGaussian()
        {
            double u = 1.0 - NextDouble();
            return Math.Sqrt(-2.0 * Math.Log(u)) * Math.Cos(2.0 * Math.PI * NextDouble());
        }
    }
}
