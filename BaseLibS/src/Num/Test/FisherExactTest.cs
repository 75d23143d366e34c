using System;
using System.Collections.Generic;

namespace BaseLibS.Num.Test
{
    /// <summary>
    /// Fisher's exact test on a 2x2 table of two boolean memberships.
    /// </summary>
    public static class FisherExactTest
    {
        private static readonly List<double> logFactorials = new List<double> { 0 };

        /// <summary>
        /// Counts the items in both sets, only in a, only in b and in neither.
        /// </summary>
        public static void CalcContingency(bool[] a, bool[] b, out int both, out int aOnly, out int bOnly,
            out int neither)
        {
            both = aOnly = bOnly = neither = 0;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] && b[i]) both++;
                else if (a[i]) aOnly++;
                else if (b[i]) bOnly++;
                else neither++;
            }
        }

        /// <summary>
        /// Two-sided p value: the summed probability, under fixed margins, of all tables no more
        /// likely than the observed one. [[5,0],[0,5]] gives 2/252.
        /// </summary>
        public static double Test(int both, int aOnly, int bOnly, int neither)
        {
            int row1 = both + aOnly;
            int col1 = both + bOnly;
            int n = both + aOnly + bOnly + neither;
            double observed = LogProbability(both, row1, col1, n);
            double p = 0;
            for (int x = Math.Max(0, row1 + col1 - n); x <= Math.Min(row1, col1); x++)
            {
                double lp = LogProbability(x, row1, col1, n);
                if (lp <= observed + 1e-7) p += Math.Exp(lp);
            }
            return Math.Min(p, 1);
        }

        /// <summary>
        /// Log of the hypergeometric probability of x items in both, given the margins.
        /// </summary>
        private static double LogProbability(int x, int row1, int col1, int n)
        {
            return LogFactorial(row1) + LogFactorial(n - row1) + LogFactorial(col1) + LogFactorial(n - col1) -
                   LogFactorial(n) - LogFactorial(x) - LogFactorial(row1 - x) - LogFactorial(col1 - x) -
                   LogFactorial(n - row1 - col1 + x);
        }

        private static double LogFactorial(int n)
        {
            lock (logFactorials)
            {
                while (logFactorials.Count <= n)
                {
                    logFactorials.Add(logFactorials[logFactorials.Count - 1] + Math.Log(logFactorials.Count));
                }
                return logFactorials[n];
            }
        }
    }
}
