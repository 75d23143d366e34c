using System;
using System.Linq;

namespace BaseLibS.Num.Test.Univariate.OneSample
{
    /// <summary>
    /// Student's one-sample t-test: t = (mean - value) / (sd / √n) with n - 1 degrees of freedom.
    /// With S0 the statistic is (mean - value) / (sd / √n + s0), referred to the same distribution.
    /// </summary>
    [Serializable]
    public class OneSampleTTest : OneSampleTest
    {
        public override string Name => "t-test";
        public override bool HasS0 => true;
        public override bool HasSides => true;

        public override void Test(double[] data, double mean, out double stat, out double stat2, out double pTwoSided,
            out double pRight, out double pLeft, out double diff, double s0, out double pTwoSided2, out double pRight2,
            out double pLeft2)
        {
            int n = data.Length;
            double d = Diff(data, mean);
            diff = d;
            double df = n - 1;
            double se = n < 2 ? double.NaN : Math.Sqrt(data.Sum(x => (x - mean - d) * (x - mean - d)) / df / n);
            stat = d / se;
            stat2 = d / (se + s0);
            PValues(stat, df, out pTwoSided, out pRight, out pLeft);
            PValues(stat2, df, out pTwoSided2, out pRight2, out pLeft2);
        }

        private static void PValues(double t, double df, out double pTwoSided, out double pRight, out double pLeft)
        {
            pRight = Distributions.StudentT(t, df, false);
            pLeft = Distributions.StudentT(t, df, true);
            pTwoSided = Math.Min(1, 2 * Math.Min(pRight, pLeft));
        }
    }
}
