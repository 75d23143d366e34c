using System;
using System.Linq;
using BaseLibS.Num;

namespace PluginBase.Annot {
    /// <summary>
    /// The rank statistics of the one-dimensional annotation enrichment.
    /// </summary>
    public static class OneDimAnnotationEnrichment {
        /// <summary>
        /// Mann-Whitney U of x1 against x2 (midranks for ties), its mean n1·n2/2 under the null
        /// hypothesis and its standard deviation with the tie correction.
        /// </summary>
        public static void CalcU(double[] x1, double[] x2, out double u, out double mu, out double sigma) {
            double[] all = x1.Concat(x2).ToArray();
            int n = all.Length;
            int[] o = ArrayUtils.Order(all);
            double[] ranks = new double[n];
            double ties = 0;
            for (int i = 0; i < n;) {
                int j = i;
                while (j + 1 < n && all[o[j + 1]] == all[o[i]]) {
                    j++;
                }
                for (int k = i; k <= j; k++) {
                    ranks[o[k]] = (i + j) / 2.0 + 1;
                }
                double t = j - i + 1;
                ties += t * t * t - t;
                i = j + 1;
            }
            double n1 = x1.Length;
            double n2 = x2.Length;
            u = ranks.Take(x1.Length).Sum() - n1 * (n1 + 1) / 2;
            mu = n1 * n2 / 2;
            sigma = Math.Sqrt(n1 * n2 / 12 * (n + 1 - ties / (n * (n - 1.0))));
        }
    }
}
