using System;

namespace BaseLibS.Num
{
    /// <summary>
    /// Locally weighted linear regression with robustness iterations (LOWESS).
    /// </summary>
    public static class Lowess
    {
        /// <summary>
        /// Smooths y against x (sorted ascending). Each fit uses the nearest f*n points with tricube
        /// weights; each of the <paramref name="nsteps"/> further passes downweights points with
        /// large residuals (bisquare of the residual over six median absolute residuals). Points
        /// closer than <paramref name="delta"/> to the last fitted point are interpolated linearly.
        /// Residuals are y minus fitted.
        /// </summary>
        public static void CalcLowess(double[] x, double[] y, double f, int nsteps, double delta,
            out double[] fitted, out double[] residuals)
        {
            int n = x.Length;
            fitted = new double[n];
            residuals = new double[n];
            if (n < 2)
            {
                Array.Copy(y, fitted, n);
                return;
            }
            int ns = Math.Max(2, Math.Min(n, (int)(f * n + 1e-7)));
            double[] robustness = ArrayUtils.FillArray(1.0, n);
            for (int iter = 0; iter <= nsteps; iter++)
            {
                int nleft = 0, nright = ns - 1, last = -1, i = 0;
                while (true)
                {
                    // Slides the window of ns points to the right while that brings it closer to x[i].
                    while (nright < n - 1 && x[i] - x[nleft] > x[nright + 1] - x[i])
                    {
                        nleft++;
                        nright++;
                    }
                    fitted[i] = FitAt(x, y, x[i], nleft, nright, robustness, iter > 0, out bool ok);
                    if (!ok) fitted[i] = y[i];
                    if (last < i - 1)
                    {
                        for (int j = last + 1; j < i; j++)
                        {
                            double alpha = (x[j] - x[last]) / (x[i] - x[last]);
                            fitted[j] = alpha * fitted[i] + (1 - alpha) * fitted[last];
                        }
                    }
                    last = i;
                    double cut = x[last] + delta;
                    for (i = last + 1; i < n; i++)
                    {
                        if (x[i] > cut) break;
                        if (x[i] == x[last])
                        {
                            fitted[i] = fitted[last];
                            last = i;
                        }
                    }
                    i = Math.Max(last + 1, i - 1);
                    if (last >= n - 1) break;
                }
                for (int j = 0; j < n; j++) residuals[j] = y[j] - fitted[j];
                if (iter == nsteps) break;
                double[] absResiduals = new double[n];
                for (int j = 0; j < n; j++) absResiduals[j] = Math.Abs(residuals[j]);
                double cmad = 6 * ArrayUtils.Median(absResiduals);
                if (cmad < 1e-7 * ArrayUtils.Mean(absResiduals) || cmad == 0) break;
                for (int j = 0; j < n; j++)
                {
                    double r = absResiduals[j] / cmad;
                    robustness[j] = r < 1 ? (1 - r * r) * (1 - r * r) : 0;
                }
            }
        }

        /// <summary>
        /// The weighted linear fit at xs over the points nleft..nright (and any further points at
        /// the same distance). ok is false when all weights are zero.
        /// </summary>
        private static double FitAt(double[] x, double[] y, double xs, int nleft, int nright, double[] robustness,
            bool useRobustness, out bool ok)
        {
            int n = x.Length;
            double range = x[n - 1] - x[0];
            double h = Math.Max(xs - x[nleft], x[nright] - xs);
            double[] w = new double[n];
            double sum = 0;
            int j = nleft;
            for (; j < n; j++)
            {
                double r = Math.Abs(x[j] - xs);
                if (r <= 0.999 * h)
                {
                    w[j] = r <= 0.001 * h ? 1 : Math.Pow(1 - Math.Pow(r / h, 3), 3);
                    if (useRobustness) w[j] *= robustness[j];
                    sum += w[j];
                }
                else if (x[j] > xs) break;
            }
            int nrt = j - 1;
            ok = sum > 0;
            if (!ok) return 0;
            for (j = nleft; j <= nrt; j++) w[j] /= sum;
            if (h > 0)
            {
                double a = 0;
                for (j = nleft; j <= nrt; j++) a += w[j] * x[j];
                double b = xs - a, c = 0;
                for (j = nleft; j <= nrt; j++) c += w[j] * (x[j] - a) * (x[j] - a);
                if (Math.Sqrt(c) > 0.001 * range)
                {
                    b /= c;
                    for (j = nleft; j <= nrt; j++) w[j] *= b * (x[j] - a) + 1;
                }
            }
            double ys = 0;
            for (j = nleft; j <= nrt; j++) ys += w[j] * y[j];
            return ys;
        }
    }
}
