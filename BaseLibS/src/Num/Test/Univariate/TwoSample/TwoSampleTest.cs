using System;
using System.Collections.Generic;
using System.Linq;

namespace BaseLibS.Num.Test.Univariate.TwoSample
{
    /// <summary>
    /// A test of whether two samples differ in their means, with an S0 (artificial within-group
    /// variance added to the standard error) as in SAM (Tusher, Tibshirani and Chu 2001).
    /// </summary>
    [Serializable]
    public abstract class TwoSampleTest : UnivariateTest
    {
        /// <summary>
        /// Tests <paramref name="x"/> against <paramref name="y"/>. stat is the plain statistic, df
        /// its degrees of freedom and se its standard error; statS0 is the statistic with
        /// <paramref name="s0"/> added to se. The p-values are two-sided, left-sided (the mean of x lies
        /// below that of y) and right-sided; those ending in S0 belong to statS0. diff is
        /// mean(x) - mean(y). Too few values give NaN.
        /// </summary>
        public abstract void Test(double[] x, double[] y, out double stat, out double df, out double se,
            out double statS0, out double pBoth, out double pLeft, out double pRight, out double diff, double s0,
            out double pS0Both, out double pS0Left, out double pS0Right);

        /// <summary>
        /// The p-value of the statistic t with df degrees of freedom on the given side.
        /// </summary>
        protected abstract double Pvalue(double t, double df, TestSide side);

        /// <summary>
        /// The line on which the S0-modified p-value equals <paramref name="pS0Threshold"/>, as
        /// [0] the differences (ascending) and [1] the plain p-values. For a difference d the
        /// S0-statistic d / (se + s0) meets the critical value t* when se = |d| / t* - s0; the
        /// plain p-value is then that of d / se. Only s0 t* &lt; |d| &lt;= maxDiff has such an se.
        /// Two-sided there is a negative and a positive branch, one-sided the branch on the side of
        /// the test.
        /// </summary>
        public double[][] CalcCurve(double pS0Threshold, double df, double s0, double maxDiff, TestSide side)
        {
            const int n = 300;
            double tCrit = CriticalValue(pS0Threshold, df, side);
            double x0 = s0 * tCrit;
            List<double> xs = new List<double>();
            if (side != TestSide.Greater)
                for (int i = n; i >= 1; i--) xs.Add(-(x0 + (maxDiff - x0) * i / n));
            if (side != TestSide.Less)
                for (int i = 1; i <= n; i++) xs.Add(x0 + (maxDiff - x0) * i / n);
            double[] x = xs.Where(d => Math.Abs(d) > x0).ToArray();
            double[] p = x.Select(d => Pvalue(d / (Math.Abs(d) / tCrit - s0), df, side)).ToArray();
            return new[] {x, p};
        }

        /// <summary>
        /// The statistic t* &gt; 0 whose p-value on the side is p (bisection).
        /// </summary>
        private double CriticalValue(double p, double df, TestSide side)
        {
            double lo = 0, hi = 1e6;
            for (int i = 0; i < 200; i++)
            {
                double mid = 0.5 * (lo + hi);
                if (Pvalue(side == TestSide.Less ? -mid : mid, df, side) > p) lo = mid;
                else hi = mid;
            }
            return 0.5 * (lo + hi);
        }
    }
}
