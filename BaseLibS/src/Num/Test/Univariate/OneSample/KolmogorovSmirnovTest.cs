using System;
using System.Linq;

namespace BaseLibS.Num.Test.Univariate.OneSample
{
    /// <summary>
    /// The one-sample Kolmogorov-Smirnov test of the data against a normal distribution centred
    /// on the value, with the standard deviation of the data. The statistic is the largest distance
    /// D between the empirical and the normal distribution function; the p-value is the Kolmogorov
    /// distribution's upper tail at (√n + 0.12 + 0.11/√n) D. The test is two-sided only.
    /// </summary>
    [Serializable]
    public class KolmogorovSmirnovTest : OneSampleTest
    {
        public override string Name => "Kolmogorov-Smirnov test";
        public override bool HasS0 => false;
        public override bool HasSides => false;

        public override void Test(double[] data, double mean, out double stat, out double stat2, out double pTwoSided,
            out double pRight, out double pLeft, out double diff, double s0, out double pTwoSided2, out double pRight2,
            out double pLeft2)
        {
            int n = data.Length;
            diff = Diff(data, mean);
            double average = mean + diff;
            double sd = n < 2 ? double.NaN : Math.Sqrt(data.Sum(x => (x - average) * (x - average)) / (n - 1));
            double[] sorted = data.OrderBy(x => x).ToArray();
            double d = double.NaN;
            if (sd > 0)
            {
                d = 0;
                for (int i = 0; i < n; i++)
                {
                    double f = Distributions.Normal((sorted[i] - mean) / sd, true);
                    d = Math.Max(d, Math.Max((i + 1.0) / n - f, f - (double)i / n));
                }
            }
            stat = stat2 = d;
            double sqrtN = Math.Sqrt(n);
            pTwoSided = pTwoSided2 = KolmogorovUpperTail((sqrtN + 0.12 + 0.11 / sqrtN) * d);
            pRight = pLeft = pRight2 = pLeft2 = double.NaN;
        }

        /// <summary>
        /// Q(λ) = 2 Σ_{j≥1} (-1)^(j-1) exp(-2 j² λ²); for small λ through the equivalent
        /// 1 - (√(2π)/λ) Σ_{j≥1} exp(-(2j-1)² π² / (8 λ²)), which converges faster there.
        /// </summary>
        public static double KolmogorovUpperTail(double lambda)
        {
            if (double.IsNaN(lambda)) return double.NaN;
            if (lambda <= 0) return 1;
            if (lambda < 1.18)
            {
                double y = Math.Exp(-Math.PI * Math.PI / (8 * lambda * lambda));
                double y8 = Math.Pow(y, 8);
                double p = Math.Sqrt(2 * Math.PI) / lambda * y * (1 + y8 * (1 + y8 * y8 * (1 + y8 * y8 * y8)));
                return Math.Max(0, Math.Min(1, 1 - p));
            }
            double x = Math.Exp(-2 * lambda * lambda);
            return Math.Max(0, Math.Min(1, 2 * (x - Math.Pow(x, 4) + Math.Pow(x, 9) - Math.Pow(x, 16))));
        }
    }
}
