using System;
using BaseLibS.Num.Matrix;

namespace BaseLibS.Num.Cluster
{
    /// <summary>
    /// Fuzzy c-means clustering of the rows of a matrix with fuzzifier 2. NaN cells are left out of
    /// the distances and of the centre means.
    /// </summary>
    public static class CMeansClustering
    {
        /// <summary>
        /// membership[i][c] is the degree to which row i belongs to cluster c (each row sums to 1);
        /// assignment[i] is the cluster of highest membership. Stops when no membership changes by
        /// more than eps, or after maxIter iterations.
        /// </summary>
        public static void GenerateClusters(FloatMatrixIndexer data, int k, int maxIter, double eps,
            out float[][] membership, out int[] assignment)
        {
            int n = data.RowCount;
            int m = data.ColumnCount;
            k = Math.Max(1, Math.Min(k, n));
            Random random = new Random(7);
            double[,] u = new double[n, k];
            for (int i = 0; i < n; i++)
            {
                double sum = 0;
                for (int c = 0; c < k; c++) sum += u[i, c] = random.NextDouble();
                for (int c = 0; c < k; c++) u[i, c] /= sum;
            }
            double[,] centers = new double[k, m];
            for (int iter = 0; iter < maxIter; iter++)
            {
                for (int c = 0; c < k; c++)
                    for (int j = 0; j < m; j++)
                    {
                        double num = 0, den = 0;
                        for (int i = 0; i < n; i++)
                        {
                            double v = data.Get(i, j);
                            if (double.IsNaN(v)) continue;
                            num += u[i, c] * u[i, c] * v;
                            den += u[i, c] * u[i, c];
                        }
                        centers[c, j] = den > 0 ? num / den : 0;
                    }
                double change = 0;
                for (int i = 0; i < n; i++)
                {
                    double[] d2 = new double[k];
                    int zero = -1;
                    for (int c = 0; c < k; c++)
                    {
                        for (int j = 0; j < m; j++)
                        {
                            double diff = data.Get(i, j) - centers[c, j];
                            if (!double.IsNaN(diff)) d2[c] += diff * diff;
                        }
                        if (d2[c] == 0) zero = c;
                    }
                    for (int c = 0; c < k; c++)
                    {
                        // With fuzzifier 2 the membership is 1 / sum over l of d2[c] / d2[l].
                        double unew = 0;
                        if (zero >= 0) unew = c == zero ? 1 : 0;
                        else
                        {
                            for (int l = 0; l < k; l++) unew += d2[c] / d2[l];
                            unew = 1 / unew;
                        }
                        change = Math.Max(change, Math.Abs(unew - u[i, c]));
                        u[i, c] = unew;
                    }
                }
                if (change < eps) break;
            }
            membership = new float[n][];
            assignment = new int[n];
            for (int i = 0; i < n; i++)
            {
                membership[i] = new float[k];
                for (int c = 0; c < k; c++)
                {
                    membership[i][c] = (float)u[i, c];
                    if (u[i, c] > u[i, assignment[i]]) assignment[i] = c;
                }
            }
        }
    }
}
