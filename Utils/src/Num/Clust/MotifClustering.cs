using System;
using System.Linq;

namespace Utils.Num.Clust
{
    /// <summary>
    /// Clusters sequence windows into motifs. Each cluster is a position-specific letter profile
    /// whose counts get beta pseudo-counts spread like the letters of all windows (the background).
    /// A window joins the cluster whose profile gives it the highest log-likelihood ratio against
    /// the background; profiles and memberships are updated in turn from k random seed windows.
    /// Of the restarts, the one with the best quality is kept: the mean log-likelihood ratio per
    /// position, minus lambda times the mean profile similarity between clusters (Bhattacharyya
    /// coefficient per position), minus sigma times the sum over clusters of 1/size divided by the
    /// number of windows (which penalises small clusters).
    /// </summary>
    public static class MotifClustering
    {
        /// <summary>
        /// assignment gets the cluster (0 to nClusters-1) of each window; with useTrash, windows that
        /// fit no profile better than the background go to the trash cluster nClusters.
        /// </summary>
        public static void GenerateClusters(string[] seqs, int nClusters, int nRestarts, float sigma, double lambda,
            float beta, ref int[] assignment, ref double quality, bool useTrash)
        {
            int n = seqs.Length;
            int len = seqs.Select(s => s.Length).DefaultIfEmpty(0).Max();
            char[] letters = seqs.SelectMany(s => s).Distinct().OrderBy(c => c).ToArray();
            int[][] codes = seqs.Select(s => s.Select(c => Array.IndexOf(letters, c)).ToArray()).ToArray();
            double total = codes.Sum(c => c.Length);
            double[] background = letters.Select((_, a) => codes.Sum(c => c.Count(x => x == a)) / total).ToArray();
            int k = Math.Max(1, Math.Min(nClusters, n));
            Random random = new Random(7);
            quality = double.NegativeInfinity;
            for (int restart = 0; restart < Math.Max(1, nRestarts); restart++)
            {
                int[] assign = new int[n];
                int[][] seeds = Enumerable.Range(0, n).OrderBy(_ => random.Next()).Take(k).Select(i => new[] {i}).ToArray();
                double[][][] profiles = seeds.Select(s => Profile(codes, s, len, background, beta)).ToArray();
                for (int iter = 0; iter < 100; iter++)
                {
                    bool changed = false;
                    for (int i = 0; i < n; i++)
                    {
                        double[] scores = profiles.Select(p => Llr(codes[i], p, background)).ToArray();
                        int best = Array.IndexOf(scores, scores.Max());
                        if (useTrash && scores[best] < 0) best = nClusters;
                        changed |= best != assign[i] || iter == 0;
                        assign[i] = best;
                    }
                    if (!changed) break;
                    for (int c = 0; c < k; c++)
                    {
                        int[] members = Enumerable.Range(0, n).Where(i => assign[i] == c).ToArray();
                        if (members.Length > 0) profiles[c] = Profile(codes, members, len, background, beta);
                    }
                }
                double q = Quality(codes, assign, profiles, background, len, sigma, lambda);
                if (q > quality || restart == 0)
                {
                    quality = q;
                    assignment = assign;
                }
            }
        }

        /// <summary>
        /// p[pos][letter] = (count + beta * background) / (windows covering pos + beta).
        /// </summary>
        private static double[][] Profile(int[][] codes, int[] members, int len, double[] background, float beta)
        {
            double[][] p = new double[len][];
            for (int pos = 0; pos < len; pos++)
            {
                int[] letters = members.Where(i => pos < codes[i].Length).Select(i => codes[i][pos]).ToArray();
                p[pos] = background.Select((b, a) => (letters.Count(x => x == a) + beta * b) / (letters.Length + beta))
                    .ToArray();
            }
            return p;
        }

        private static double Llr(int[] code, double[][] profile, double[] background) =>
            code.Select((a, pos) => Math.Log(profile[pos][a] / background[a])).Sum();

        private static double Quality(int[][] codes, int[] assign, double[][][] profiles, double[] background, int len,
            float sigma, double lambda)
        {
            int n = codes.Length;
            int k = profiles.Length;
            double fit = Enumerable.Range(0, n).Where(i => assign[i] < k)
                .Sum(i => Llr(codes[i], profiles[assign[i]], background)) / Math.Max(1, n * len);
            double similarity = 0;
            for (int c = 0; c < k; c++)
                for (int d = c + 1; d < k; d++)
                    similarity += Enumerable.Range(0, len).Sum(pos =>
                        profiles[c][pos].Zip(profiles[d][pos], (x, y) => Math.Sqrt(x * y)).Sum()) / len;
            if (k > 1) similarity /= k * (k - 1) / 2.0;
            double small = Enumerable.Range(0, k).Select(c => assign.Count(a => a == c)).Where(s => s > 0)
                .Sum(s => 1.0 / s) / Math.Max(1, n);
            return fit - lambda * similarity - sigma * small;
        }
    }
}
