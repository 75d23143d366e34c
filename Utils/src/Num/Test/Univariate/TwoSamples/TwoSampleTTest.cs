using System;
using System.Linq;
using BaseLibS.Num.Test;
using BaseLibS.Num.Test.Univariate.TwoSample;

namespace Utils.Num.Test.Univariate.TwoSamples
{
    /// <summary>
    /// Student's two-sample t-test with pooled variance: t = (mean(x) - mean(y)) / se with
    /// se = √(s²(1/n1 + 1/n2)) and n1 + n2 - 2 degrees of freedom.
    /// </summary>
    [Serializable]
    public class TwoSampleTTest : TwoSampleTest
    {
        public override string Name => "t-test";
        public override bool HasS0 => true;
        public override bool HasSides => true;

        public override void Test(double[] x, double[] y, out double stat, out double df, out double se,
            out double statS0, out double pBoth, out double pLeft, out double pRight, out double diff, double s0,
            out double pS0Both, out double pS0Left, out double pS0Right)
        {
            int n1 = x.Length;
            int n2 = y.Length;
            df = n1 + n2 - 2;
            diff = n1 == 0 || n2 == 0 ? double.NaN : x.Average() - y.Average();
            double mx = n1 == 0 ? 0 : x.Average();
            double my = n2 == 0 ? 0 : y.Average();
            double ss = x.Sum(v => (v - mx) * (v - mx)) + y.Sum(v => (v - my) * (v - my));
            se = df <= 0 ? double.NaN : Math.Sqrt(ss / df * (1.0 / n1 + 1.0 / n2));
            stat = diff / se;
            statS0 = diff / (se + s0);
            pBoth = Pvalue(stat, df, TestSide.Both);
            pLeft = Pvalue(stat, df, TestSide.Less);
            pRight = Pvalue(stat, df, TestSide.Greater);
            pS0Both = Pvalue(statS0, df, TestSide.Both);
            pS0Left = Pvalue(statS0, df, TestSide.Less);
            pS0Right = Pvalue(statS0, df, TestSide.Greater);
        }

        protected override double Pvalue(double t, double df, TestSide side)
        {
            switch (side)
            {
                case TestSide.Less:
                    return Distributions.StudentT(t, df, true);
                case TestSide.Greater:
                    return Distributions.StudentT(t, df, false);
                default:
                    return Math.Min(1, 2 * Distributions.StudentT(-Math.Abs(t), df, true));
            }
        }
    }
}
