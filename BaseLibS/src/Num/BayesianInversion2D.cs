using System;
using System.Linq;

namespace BaseLibS.Num
{
    /// <summary>
    /// Points in the plane labelled observed (true) or shuffled (false). <see cref="GetValue"/> gives
    /// the posterior probability that a point at (x, y) is a shuffled one: the share of the shuffled
    /// points in a Gaussian kernel density estimate around it. Low values look observed.
    /// </summary>
    public class BayesianInversion2D
    {
        private readonly double[] x;
        private readonly double[] y;
        private readonly bool[] isObserved;
        private readonly double hx;
        private readonly double hy;

        /// <summary>
        /// <paramref name="bandwidth"/> scales the kernel widths of Silverman's rule of thumb (0 means 1);
        /// with <paramref name="debug"/> the widths are reported to <paramref name="status"/>.
        /// </summary>
        public BayesianInversion2D(double[] x, double[] y, bool[] isObserved, int nThreads, double bandwidth = 0,
            Action<string> status = null, bool debug = false)
        {
            this.x = x;
            this.y = y;
            this.isObserved = isObserved;
            double factor = (bandwidth > 0 ? bandwidth : 1) * Math.Pow(x.Length, -1.0 / 6);
            hx = factor * Width(x);
            hy = factor * Width(y);
            if (debug) status?.Invoke($"Kernel widths {hx}, {hy}");
        }

        /// <summary>
        /// The standard deviation, or 1 when the values do not vary.
        /// </summary>
        private static double Width(double[] v)
        {
            double mean = v.Average();
            double sd = Math.Sqrt(v.Sum(a => (a - mean) * (a - mean)) / Math.Max(1, v.Length - 1));
            return sd > 0 ? sd : 1;
        }

        public double GetValue(double x1, double y1)
        {
            double observed = 0;
            double shuffled = 0;
            for (int i = 0; i < x.Length; i++)
            {
                double dx = (x[i] - x1) / hx;
                double dy = (y[i] - y1) / hy;
                double k = Math.Exp(-0.5 * (dx * dx + dy * dy));
                if (isObserved[i]) observed += k;
                else shuffled += k;
            }
            return observed + shuffled > 0 ? shuffled / (observed + shuffled) : 0.5;
        }
    }
}
