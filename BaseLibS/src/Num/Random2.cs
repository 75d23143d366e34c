using System;

namespace BaseLibS.Num
{
    /// <summary>
    /// Seeded random numbers beyond those of <see cref="Random"/>.
    /// </summary>
    public class Random2
    {
        private readonly Random random;

        public Random2(int seed)
        {
            random = new Random(seed);
        }

        /// <summary>
        /// A standard normal draw (Box-Muller).
        /// </summary>
        public double NextGaussian()
        {
            double u = 1.0 - random.NextDouble();
            return Math.Sqrt(-2.0 * Math.Log(u)) * Math.Cos(2.0 * Math.PI * random.NextDouble());
        }
    }
}
