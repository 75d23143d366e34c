using System;
using System.Linq;

namespace BaseLibS.Num.Test.Univariate.OneSample
{
    /// <summary>
    /// A test of whether one sample differs from a fixed value (the null hypothesis mean).
    /// </summary>
    [Serializable]
    public abstract class OneSampleTest : UnivariateTest
    {
        /// <summary>
        /// Tests <paramref name="data"/> against <paramref name="mean"/>. stat is the test statistic
        /// and stat2 the one with <paramref name="s0"/> added to the standard error (the same for
        /// tests without S0). The p-values are two-sided, right-sided (the data lie above the value)
        /// and left-sided; those ending in 2 belong to stat2. diff is the mean of the data minus
        /// <paramref name="mean"/>. Too few values give NaN p-values.
        /// </summary>
        public abstract void Test(double[] data, double mean, out double stat, out double stat2, out double pTwoSided,
            out double pRight, out double pLeft, out double diff, double s0, out double pTwoSided2, out double pRight2,
            out double pLeft2);

        /// <summary>
        /// The two-sided test without S0: stat, its p-value, the degrees of freedom (n - 1) and diff.
        /// </summary>
        public void Test(double[] data, double mean, out double stat, out double pTwoSided, out double df, out double diff)
        {
            Test(data, mean, out stat, out _, out pTwoSided, out _, out _, out diff, 0, out _, out _, out _);
            df = data.Length - 1;
        }

        protected static double Diff(double[] data, double mean) => data.Length == 0 ? double.NaN : data.Average() - mean;
    }
}
