/*
 * Dense double[,] helpers for filling, multiplying, transposing, inverting through NumUtils.Gaussj
 * and finding the leading eigenpairs of a symmetric matrix. Each returns a new array. Inverse and
 * Eigenvectors clone their input first, so the caller's matrix is left unchanged.
 */
using System;

namespace BaseLibS.Num
{
    public static class MatrixUtils
    {
        public static double[,] NewDoubleMatix(int rows, int columns, double value)
        {
            double[,] result = new double[rows, columns];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < columns; j++)
                    result[i, j] = value;
            return result;
        }

        public static double[,] Multiply(double[,] a, double[,] b)
        {
            // New arrays start at zero, so the k loop can accumulate straight into result; the
            // inner length is taken from a's columns, and b needs that many rows.
            double[,] result = new double[a.GetLength(0), b.GetLength(1)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < b.GetLength(1); j++)
                    for (int k = 0; k < a.GetLength(1); k++)
                        result[i, j] += a[i, k] * b[k, j];
            return result;
        }

        public static double[,] Transpose(double[,] a)
        {
            double[,] result = new double[a.GetLength(1), a.GetLength(0)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    result[j, i] = a[i, j];
            return result;
        }

        public static double[,] Inverse(double[,] a)
        {
            // Gaussj overwrites its matrix with the inverse, so it works on a clone; passing no
            // right-hand sides (m = 0) makes it only invert. The size comes from the row count, so
            // a is treated as square, and a singular matrix throws.
            double[,] result = (double[,])a.Clone();
            NumUtils.Gaussj(result, a.GetLength(0), new double[a.GetLength(0), 0], 0);
            return result;
        }

        /// <summary>
        /// The <paramref name="count"/> largest eigenvalues of a symmetric positive semi-definite
        /// matrix and their unit eigenvectors (the columns of the result), by power iteration with
        /// deflation.
        /// </summary>
        public static double[,] Eigenvectors(double[,] a, int count, out double[] values)
        {
            int n = a.GetLength(0);
            // Cloned because the deflation step subtracts each found component from a.
            a = (double[,])a.Clone();
            double[,] vectors = new double[n, count];
            values = new double[count];
            for (int c = 0; c < count; c++)
            {
                double[] v = new double[n];
                // The start vector differs per component: for n = 4 it is 1,2,1,2 for the first
                // component and 1,2,3,1 for the second.
                for (int i = 0; i < n; i++) v[i] = 1 + i % (c + 2);
                for (int iter = 0; iter < 1000; iter++)
                {
                    double[] w = new double[n];
                    for (int i = 0; i < n; i++)
                        for (int j = 0; j < n; j++)
                            w[i] += a[i, j] * v[j];
                    double norm = Math.Sqrt(Dot(w, w));
                    // A zero product means the deflated matrix maps v to 0. v is then kept as it
                    // is, possibly the unnormalized start vector, which is why it is normalized
                    // after the loop.
                    if (norm == 0) break;
                    double change = 0;
                    for (int i = 0; i < n; i++)
                    {
                        change += Math.Abs(w[i] / norm - v[i]);
                        v[i] = w[i] / norm;
                    }
                    // Stops once the summed absolute change of the normalized vector is below
                    // 1e-12, or after 1000 rounds.
                    if (change < 1e-12) break;
                }
                double vnorm = Math.Sqrt(Dot(v, v));
                for (int i = 0; i < n; i++) v[i] /= vnorm;
                // The Rayleigh quotient vᵀAv of the unit vector gives the eigenvalue.
                for (int i = 0; i < n; i++)
                    for (int j = 0; j < n; j++)
                        values[c] += v[i] * a[i, j] * v[j];
                for (int i = 0; i < n; i++)
                {
                    vectors[i, c] = v[i];
                    // Deflation A ← A − λvvᵀ removes this component, so the next power iteration
                    // converges towards the next largest eigenvalue.
                    for (int j = 0; j < n; j++) a[i, j] -= values[c] * v[i] * v[j];
                }
            }
            return vectors;
        }

        private static double Dot(double[] x, double[] y)
        {
            double sum = 0;
            for (int i = 0; i < x.Length; i++) sum += x[i] * y[i];
            return sum;
        }
    }
}
