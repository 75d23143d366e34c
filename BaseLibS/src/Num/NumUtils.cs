using System;

namespace BaseLibS.Num
{
    public static partial class NumUtils
    {
        /// <summary>
        /// x rounded to the given number of significant digits; 0, NaN and infinities stay as they are.
        /// </summary>
        public static double RoundSignificantDigits(this double x, int digits)
        {
            if (x == 0 || double.IsNaN(x) || double.IsInfinity(x)) return x;
            int shift = digits - 1 - (int)Math.Floor(Math.Log10(Math.Abs(x)));
            if (shift < 0) return Math.Round(x / Math.Pow(10, -shift)) * Math.Pow(10, -shift);
            return Math.Round(x * Math.Pow(10, shift)) / Math.Pow(10, shift);
        }

        /// <summary>
        /// Gauss-Jordan elimination with full pivoting on the n x n matrix <paramref name="a"/> and
        /// the m right-hand sides in <paramref name="b"/>: a becomes its inverse and b the solutions.
        /// Throws when a is singular.
        /// </summary>
        public static void Gaussj(double[,] a, int n, double[,] b, int m)
        {
            int[] indxc = new int[n], indxr = new int[n], ipiv = new int[n];
            for (int i = 0; i < n; i++)
            {
                int irow = 0, icol = 0;
                double big = 0;
                for (int j = 0; j < n; j++)
                {
                    if (ipiv[j] == 1) continue;
                    for (int k = 0; k < n; k++)
                    {
                        if (ipiv[k] == 0 && Math.Abs(a[j, k]) >= big)
                        {
                            big = Math.Abs(a[j, k]);
                            irow = j;
                            icol = k;
                        }
                    }
                }
                ipiv[icol]++;
                if (irow != icol)
                {
                    for (int l = 0; l < n; l++) (a[irow, l], a[icol, l]) = (a[icol, l], a[irow, l]);
                    for (int l = 0; l < m; l++) (b[irow, l], b[icol, l]) = (b[icol, l], b[irow, l]);
                }
                indxr[i] = irow;
                indxc[i] = icol;
                if (a[icol, icol] == 0) throw new ArgumentException("Singular matrix.");
                double pivinv = 1 / a[icol, icol];
                a[icol, icol] = 1;
                for (int l = 0; l < n; l++) a[icol, l] *= pivinv;
                for (int l = 0; l < m; l++) b[icol, l] *= pivinv;
                for (int ll = 0; ll < n; ll++)
                {
                    if (ll == icol) continue;
                    double dum = a[ll, icol];
                    a[ll, icol] = 0;
                    for (int l = 0; l < n; l++) a[ll, l] -= a[icol, l] * dum;
                    for (int l = 0; l < m; l++) b[ll, l] -= b[icol, l] * dum;
                }
            }
            // Undoes the column interchanges of the inverse in reverse order.
            for (int l = n - 1; l >= 0; l--)
            {
                if (indxr[l] == indxc[l]) continue;
                for (int k = 0; k < n; k++) (a[k, indxr[l]], a[k, indxc[l]]) = (a[k, indxc[l]], a[k, indxr[l]]);
            }
        }

        /// <summary>
        /// Spreads a covariance matrix of the fitted parameters over all parameters. Every parameter
        /// is fitted here, so the matrix is already in place.
        /// </summary>
        public static void Covsrt(double[,] covar)
        {
        }
    }
}
