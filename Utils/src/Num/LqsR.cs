using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BaseLibS.Calc;
using BaseLibS.Num;
using BaseLibS.Num.Test;

namespace Utils.Num
{
    /// <summary>
    /// Robust estimation of multivariate location and scatter, and Mahalanobis distances.
    /// </summary>
    public static class LqsR
    {
        /// <summary>
        /// Estimates the centre and covariance matrix of the rows of <paramref name="data"/> (rows
        /// with a NaN or infinite entry are left out). CLASSIC gives the mean and the sample
        /// covariance (divisor n - 1). MCD looks for the h rows whose covariance has the smallest
        /// determinant, with h = <paramref name="quan"/>(n, p) rounded (default (n + p + 1) / 2),
        /// kept within [p + 1, n]. The search starts from subsets of p + 1 rows: all of them when
        /// there are at most 5000 (<paramref name="nsamp"/> "best"), otherwise 500 random ones, or
        /// as many as <paramref name="nsamp"/> says when it is a number, drawn with
        /// <paramref name="seed"/>; each start is improved by concentration steps (the h rows
        /// nearest to the current estimate give the next one). The best raw estimate is scaled so
        /// that the median squared distance matches the chi-square median, and then reweighted: the
        /// mean and sample covariance of the rows within the 0.975 chi-square quantile, corrected for
        /// the trimming.
        /// The incoming values of <paramref name="center"/> and <paramref name="cov"/> are not used.
        /// <paramref name="cor"/> would ask for a correlation matrix as well, which this form has no
        /// place to return. Throws when there are too few rows or the covariance is singular.
        /// </summary>
        public static void CovRob(ref double[] center, ref double[,] cov, double[,] data, CovRobMethod method,
            Function quan, bool cor, string nsamp, int seed)
        {
            int p = data.GetLength(1);
            double[][] x = Enumerable.Range(0, data.GetLength(0))
                .Select(i => Enumerable.Range(0, p).Select(j => data[i, j]).ToArray())
                .Where(r => r.All(v => !double.IsNaN(v) && !double.IsInfinity(v))).ToArray();
            int n = x.Length;
            if (n < p + 1)
            {
                throw new ArgumentException($"At least {p + 1} complete rows are needed, there are {n}.");
            }
            if (method == CovRobMethod.CLASSIC)
            {
                center = Mean(x);
                cov = Covariance(x, center);
                return;
            }
            int h = quan == null ? (n + p + 1) / 2 : (int)Math.Round(quan.Evaluate(n, p));
            h = Math.Max(p + 1, Math.Min(n, h));
            Random random = new Random(seed);
            double best = double.PositiveInfinity;
            double[] bestCenter = null;
            double[,] bestCov = null;
            foreach (int[] start in Starts(n, p + 1, nsamp, random))
            {
                double[][] subset = start.Select(i => x[i]).ToArray();
                double[] t = Mean(subset);
                double[,] s = Covariance(subset, t);
                double det = 0;
                for (int step = 0; step < 2 && Cholesky(s, out _, out det); step++)
                {
                    CStep(x, h, ref t, ref s);
                }
                if (Cholesky(s, out _, out det) && det < best)
                {
                    best = det;
                    bestCenter = t;
                    bestCov = s;
                }
            }
            if (bestCenter == null)
            {
                throw new InvalidOperationException("The covariance matrix is singular.");
            }
            for (int step = 0; step < 100; step++)
            {
                double[] t = bestCenter;
                double[,] s = bestCov;
                CStep(x, h, ref t, ref s);
                if (!Cholesky(s, out _, out double det) || det >= best) break;
                best = det;
                bestCenter = t;
                bestCov = s;
            }
            double[] d2 = Mahalanobis(x, bestCenter, bestCov);
            double factor = ArrayUtils.Median(d2) / Qchisq(0.5, p);
            for (int i = 0; i < p; i++)
                for (int j = 0; j < p; j++)
                    bestCov[i, j] *= factor;
            double cut = Qchisq(0.975, p);
            d2 = Mahalanobis(x, bestCenter, bestCov);
            double[][] inliers = Enumerable.Range(0, n).Where(i => d2[i] <= cut).Select(i => x[i]).ToArray();
            center = bestCenter;
            cov = bestCov;
            if (inliers.Length > p)
            {
                // Trimming a normal sample at the quantile shrinks its covariance by
                // P(χ²(p+2) <= cut) / 0.975, which is undone here.
                double shrink = Distributions.ChiSquare(cut, p + 2, true) / 0.975;
                center = Mean(inliers);
                cov = Covariance(inliers, center);
                for (int i = 0; i < p; i++)
                    for (int j = 0; j < p; j++)
                        cov[i, j] /= shrink;
            }
        }

        /// <summary>
        /// The squared Mahalanobis distance of each row of <paramref name="x"/> from
        /// <paramref name="center"/> under <paramref name="cov"/>; NaN for rows with NaN.
        /// </summary>
        public static double[] Mahalanobis(double[,] x, double[] center, double[,] cov) =>
            Mahalanobis(Enumerable.Range(0, x.GetLength(0))
                .Select(i => Enumerable.Range(0, x.GetLength(1)).Select(j => x[i, j]).ToArray()).ToArray(), center, cov);

        private static double[] Mahalanobis(double[][] x, double[] center, double[,] cov)
        {
            if (!Cholesky(cov, out double[,] l, out _))
            {
                throw new InvalidOperationException("The covariance matrix is singular.");
            }
            int p = center.Length;
            double[] result = new double[x.Length];
            double[] z = new double[p];
            for (int r = 0; r < x.Length; r++)
            {
                // Solves L z = x - center; the squared distance is |z|².
                double sum = 0;
                for (int i = 0; i < p; i++)
                {
                    double v = x[r][i] - center[i];
                    for (int k = 0; k < i; k++) v -= l[i, k] * z[k];
                    z[i] = v / l[i, i];
                    sum += z[i] * z[i];
                }
                result[r] = sum;
            }
            return result;
        }

        /// <summary>
        /// One concentration step: the mean and covariance of the h rows nearest to (t, s).
        /// </summary>
        private static void CStep(double[][] x, int h, ref double[] t, ref double[,] s)
        {
            double[] d2 = Mahalanobis(x, t, s);
            int[] order = Enumerable.Range(0, x.Length).OrderBy(i => d2[i]).Take(h).ToArray();
            double[][] subset = order.Select(i => x[i]).ToArray();
            t = Mean(subset);
            s = Covariance(subset, t);
        }

        /// <summary>
        /// The starting subsets of size k out of n rows.
        /// </summary>
        private static IEnumerable<int[]> Starts(int n, int k, string nsamp, Random random)
        {
            bool isNumber = int.TryParse(nsamp, NumberStyles.Integer, CultureInfo.InvariantCulture, out int count);
            double total = 1;
            for (int i = 0; i < k; i++) total = total * (n - i) / (i + 1);
            if (!isNumber && total <= 5000)
            {
                int[] c = Enumerable.Range(0, k).ToArray();
                while (true)
                {
                    yield return (int[])c.Clone();
                    int i = k - 1;
                    while (i >= 0 && c[i] == n - k + i) i--;
                    if (i < 0) yield break;
                    c[i]++;
                    for (int j = i + 1; j < k; j++) c[j] = c[j - 1] + 1;
                }
            }
            if (!isNumber) count = 500;
            int[] all = Enumerable.Range(0, n).ToArray();
            for (int s = 0; s < count; s++)
            {
                for (int i = 0; i < k; i++)
                {
                    int j = i + random.Next(n - i);
                    int tmp = all[i];
                    all[i] = all[j];
                    all[j] = tmp;
                }
                yield return all.Take(k).ToArray();
            }
        }

        private static double[] Mean(double[][] x)
        {
            int p = x[0].Length;
            double[] m = new double[p];
            foreach (double[] row in x)
                for (int j = 0; j < p; j++)
                    m[j] += row[j];
            for (int j = 0; j < p; j++) m[j] /= x.Length;
            return m;
        }

        private static double[,] Covariance(double[][] x, double[] mean)
        {
            int p = mean.Length;
            double[,] c = new double[p, p];
            foreach (double[] row in x)
                for (int i = 0; i < p; i++)
                    for (int j = 0; j <= i; j++)
                        c[i, j] += (row[i] - mean[i]) * (row[j] - mean[j]);
            for (int i = 0; i < p; i++)
                for (int j = 0; j <= i; j++)
                    c[j, i] = c[i, j] /= x.Length - 1;
            return c;
        }

        /// <summary>
        /// a = L Lᵀ with L lower triangular; false when a is not positive definite. det is the
        /// determinant of a.
        /// </summary>
        private static bool Cholesky(double[,] a, out double[,] l, out double det)
        {
            int p = a.GetLength(0);
            l = new double[p, p];
            det = 1;
            for (int i = 0; i < p; i++)
            {
                for (int j = 0; j <= i; j++)
                {
                    double sum = a[i, j];
                    for (int k = 0; k < j; k++) sum -= l[i, k] * l[j, k];
                    if (i == j)
                    {
                        if (!(sum > 1e-300)) return false;
                        l[i, i] = Math.Sqrt(sum);
                        det *= sum;
                    }
                    else
                    {
                        l[i, j] = sum / l[j, j];
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The chi-square quantile, by bisection.
        /// </summary>
        private static double Qchisq(double prob, double df)
        {
            double lo = 0, hi = df + 10;
            while (Distributions.ChiSquare(hi, df, true) < prob) hi *= 2;
            for (int i = 0; i < 200 && hi - lo > 1e-14 * hi; i++)
            {
                double mid = 0.5 * (lo + hi);
                if (Distributions.ChiSquare(mid, df, true) < prob) lo = mid; else hi = mid;
            }
            return 0.5 * (lo + hi);
        }
    }
}
