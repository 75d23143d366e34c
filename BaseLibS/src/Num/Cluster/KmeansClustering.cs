/*
 * Clusters the rows of a float matrix into k groups by squared Euclidean distance. Each restart
 * takes k distinct random rows as centres, then alternates between assigning every row to its
 * nearest centre and moving each centre to the mean of its rows. This stops when no assignment
 * changes or after maxIter passes. The restart with the lowest summed distance supplies both
 * outputs.
 */
using System;
using System.Linq;
using BaseLibS.Num.Matrix;

namespace BaseLibS.Num.Cluster
{
    /// <summary>
    /// K-means clustering of the rows of a matrix (Lloyd's iterations from random rows), keeping
    /// the run with the smallest within-cluster sum of squares. NaN cells are left out of the
    /// distances and of the centre means.
    /// </summary>
    public static class KmeansClustering
    {
        public static void GenerateClusters(FloatMatrixIndexer data, int k, int maxIter, int restarts,
            Action<int> progress, out float[,] centers, out int[] assignment)
        {
            int n = data.RowCount;
            int m = data.ColumnCount;
            // k is clamped to 1..n; for example, k = 10 with 4 rows gives 4.
            k = Math.Max(1, Math.Min(k, n));
            // The fixed seed makes repeated calls on the same data give the same result.
            Random random = new Random(7);
            double best = double.PositiveInfinity;
            centers = new float[k, m];
            assignment = new int[n];
            for (int restart = 0; restart < Math.Max(1, restarts); restart++)
            {
                float[,] c = new float[k, m];
                // Sorting by random keys shuffles the row indices, so the k starting rows are
                // distinct.
                int[] start = Enumerable.Range(0, n).OrderBy(_ => random.Next()).Take(k).ToArray();
                for (int a = 0; a < k; a++)
                    for (int j = 0; j < m; j++)
                        c[a, j] = (float)data.Get(start[a], j);
                int[] assign = new int[n];
                double cost = 0;
                for (int iter = 0; iter < Math.Max(1, maxIter); iter++)
                {
                    cost = 0;
                    bool changed = false;
                    for (int i = 0; i < n; i++)
                    {
                        int nearest = 0;
                        double nearestDist = double.PositiveInfinity;
                        for (int a = 0; a < k; a++)
                        {
                            double d = 0;
                            for (int j = 0; j < m; j++)
                            {
                                double diff = data.Get(i, j) - c[a, j];
                                if (!double.IsNaN(diff)) d += diff * diff;
                            }
                            // The strict comparison sends ties to the lower cluster index.
                            if (d < nearestDist)
                            {
                                nearestDist = d;
                                nearest = a;
                            }
                        }
                        // Marking the first pass as changed makes sure the centres move at least
                        // once.
                        changed |= assign[i] != nearest || iter == 0;
                        assign[i] = nearest;
                        cost += nearestDist;
                    }
                    if (!changed) break;
                    for (int a = 0; a < k; a++)
                        for (int j = 0; j < m; j++)
                        {
                            double[] members = Enumerable.Range(0, n).Where(i => assign[i] == a)
                                .Select(i => data.Get(i, j)).Where(x => !double.IsNaN(x)).ToArray();
                            // A cluster with no rows, or with only NaN in a column, keeps its
                            // previous centre value.
                            if (members.Length > 0) c[a, j] = (float)members.Average();
                        }
                }
                if (cost < best)
                {
                    best = cost;
                    centers = c;
                    assignment = assign;
                }
                // Reports percent done; for example, 4 restarts give 25, 50, 75 and 100.
                progress?.Invoke((restart + 1) * 100 / Math.Max(1, restarts));
            }
        }
    }
}
