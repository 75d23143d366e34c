using System;

namespace Utils.Num
{
    public static partial class NumUtil
    {
        /// <summary>
        /// Singular value decomposition A = U diag(w) V' by one-sided Jacobi rotations of the
        /// columns: <paramref name="a"/> (m x n) is replaced by U (m x n; the column of a zero
        /// singular value is zero), w gets the n singular values (unsorted) and v (n x n) the right
        /// singular vectors as its columns.
        /// </summary>
        public static void SingularValueDecomposition(ref double[,] a, out double[] w, out double[,] v)
        {
            int m = a.GetLength(0);
            int n = a.GetLength(1);
            v = new double[n, n];
            for (int i = 0; i < n; i++)
            {
                v[i, i] = 1;
            }
            for (int sweep = 0; sweep < 100; sweep++)
            {
                bool rotated = false;
                for (int p = 0; p < n - 1; p++)
                {
                    for (int q = p + 1; q < n; q++)
                    {
                        double alpha = 0, beta = 0, gamma = 0;
                        for (int i = 0; i < m; i++)
                        {
                            alpha += a[i, p] * a[i, p];
                            beta += a[i, q] * a[i, q];
                            gamma += a[i, p] * a[i, q];
                        }
                        if (gamma == 0 || Math.Abs(gamma) <= 1e-15 * Math.Sqrt(alpha * beta))
                        {
                            continue;
                        }
                        rotated = true;
                        double zeta = (beta - alpha) / (2 * gamma);
                        double t = Math.Sign(zeta) / (Math.Abs(zeta) + Math.Sqrt(1 + zeta * zeta));
                        if (zeta == 0)
                        {
                            t = 1;
                        }
                        double c = 1 / Math.Sqrt(1 + t * t);
                        double s = c * t;
                        Rotate(a, m, p, q, c, s);
                        Rotate(v, n, p, q, c, s);
                    }
                }
                if (!rotated)
                {
                    break;
                }
            }
            w = new double[n];
            for (int j = 0; j < n; j++)
            {
                double norm = 0;
                for (int i = 0; i < m; i++)
                {
                    norm += a[i, j] * a[i, j];
                }
                w[j] = Math.Sqrt(norm);
                for (int i = 0; i < m; i++)
                {
                    a[i, j] = w[j] > 0 ? a[i, j] / w[j] : 0;
                }
            }
        }

        private static void Rotate(double[,] x, int rows, int p, int q, double c, double s)
        {
            for (int i = 0; i < rows; i++)
            {
                double xp = x[i, p];
                double xq = x[i, q];
                x[i, p] = c * xp - s * xq;
                x[i, q] = s * xp + c * xq;
            }
        }
    }
}
