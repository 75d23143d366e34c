using System;
using System.Collections.Generic;
using System.Linq;

namespace BaseLibS.Num.Test.Univariate.OneSample
{
    /// <summary>
    /// The Wilcoxon signed-rank test: differences from the value are ranked by size (ties get the
    /// mean rank, zeros are dropped) and the statistic is the sum W of the ranks of the positive
    /// differences. Below 50 differences without ties the p-values are exact; otherwise they come
    /// from the normal approximation with tie and continuity corrections.
    /// </summary>
    [Serializable]
    public class WilcoxonSignedRankTest : OneSampleTest
    {
        public override string Name => "Wilcoxon signed-rank test";
        public override bool HasS0 => false;
        public override bool HasSides => true;

        public override void Test(double[] data, double mean, out double stat, out double stat2, out double pTwoSided,
            out double pRight, out double pLeft, out double diff, double s0, out double pTwoSided2, out double pRight2,
            out double pLeft2)
        {
            diff = Diff(data, mean);
            double[] d = data.Select(x => x - mean).Where(x => x != 0).ToArray();
            int n = d.Length;
            double[] abs = d.Select(Math.Abs).ToArray();
            int[] order = Enumerable.Range(0, n).OrderBy(i => abs[i]).ToArray();
            double[] ranks = new double[n];
            double tieCorrection = 0;
            for (int start = 0; start < n;)
            {
                int end = start;
                while (end + 1 < n && abs[order[end + 1]] == abs[order[start]]) end++;
                double t = end - start + 1;
                tieCorrection += t * t * t - t;
                for (int k = start; k <= end; k++) ranks[order[k]] = 0.5 * (start + end) + 1;
                start = end + 1;
            }
            double w = Enumerable.Range(0, n).Where(i => d[i] > 0).Sum(i => ranks[i]);
            stat = w;
            if (n == 0)
            {
                pTwoSided = pRight = pLeft = double.NaN;
            }
            else if (n < 50 && tieCorrection == 0)
            {
                double[] prob = ExactDistribution(n);
                int wi = (int)Math.Round(w);
                pRight = prob.Skip(wi).Sum();
                pLeft = prob.Take(wi + 1).Sum();
                pTwoSided = Math.Min(1, 2 * Math.Min(pRight, pLeft));
            }
            else
            {
                double mu = n * (n + 1) / 4.0;
                double sd = Math.Sqrt(n * (n + 1) * (2 * n + 1) / 24.0 - tieCorrection / 48);
                pRight = Distributions.Normal((w - mu - 0.5) / sd, false);
                pLeft = Distributions.Normal((w - mu + 0.5) / sd, true);
                pTwoSided = Math.Min(1, 2 * Distributions.Normal((Math.Abs(w - mu) - 0.5) / sd, false));
            }
            stat2 = stat;
            pTwoSided2 = pTwoSided;
            pRight2 = pRight;
            pLeft2 = pLeft;
        }

        /// <summary>
        /// P(W = w) for w = 0 .. n(n+1)/2 when each rank 1..n is positive with probability 1/2.
        /// </summary>
        private static double[] ExactDistribution(int n)
        {
            int max = n * (n + 1) / 2;
            double[] count = new double[max + 1];
            count[0] = 1;
            for (int k = 1; k <= n; k++)
            {
                for (int w = k * (k + 1) / 2; w >= k; w--) count[w] += count[w - k];
            }
            double total = Math.Pow(2, n);
            return count.Select(c => c / total).ToArray();
        }
    }
}
