using System;
using System.Linq;
using BaseLibS.Num.Matrix;

namespace Utils.Num.Clust
{
    /// <summary>
    /// K-medoids clustering: k rows are chosen as medoids, greedily at first, then each row joins its
    /// nearest medoid and each cluster's medoid becomes the member with the smallest summed distance
    /// to the others, until nothing changes. A NaN distance counts as infinitely far.
    /// </summary>
    public static class KmedoidClustering
    {
        /// <summary>
        /// The cluster index (0 to k-1) of each row.
        /// </summary>
        public static int[] GenerateClusters(FloatMatrixIndexer data, GenericDistanceMatrix distances, int k)
        {
            int n = distances.Count;
            k = Math.Max(1, Math.Min(k, n));
            double D(int i, int j) => double.IsNaN(distances[i, j]) ? double.MaxValue : distances[i, j];
            int[] medoids = new int[k];
            double[] nearest = Enumerable.Repeat(double.PositiveInfinity, n).ToArray();
            // Greedy start: each new medoid lowers the total distance of the rows to their nearest
            // medoid the most.
            for (int c = 0; c < k; c++)
            {
                int[] chosen = medoids.Take(c).ToArray();
                medoids[c] = Enumerable.Range(0, n).Where(r => !chosen.Contains(r))
                    .OrderBy(r => Enumerable.Range(0, n).Sum(i => Math.Min(nearest[i], D(i, r)))).First();
                for (int i = 0; i < n; i++) nearest[i] = Math.Min(nearest[i], D(i, medoids[c]));
            }
            int[] assignment = new int[n];
            for (int iter = 0; iter < 100; iter++)
            {
                for (int i = 0; i < n; i++)
                {
                    assignment[i] = Enumerable.Range(0, k).OrderBy(c => D(i, medoids[c])).First();
                }
                bool changed = false;
                for (int c = 0; c < k; c++)
                {
                    int[] members = Enumerable.Range(0, n).Where(i => assignment[i] == c).ToArray();
                    int best = members.Length == 0 ? medoids[c] : members.OrderBy(r => members.Sum(i => D(i, r))).First();
                    changed |= best != medoids[c];
                    medoids[c] = best;
                }
                if (!changed) break;
            }
            return assignment;
        }
    }
}
