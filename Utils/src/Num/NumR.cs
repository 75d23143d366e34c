using System;
using System.Collections.Concurrent;
using BaseLibS.Num.Test;

namespace Utils.Num
{
    /// <summary>
    /// Distribution functions with the argument conventions of the statistics environment R:
    /// lowerTail chooses P(X &lt;= x) or P(X &gt; x), and logP gives or takes the probability as its
    /// natural logarithm.
    /// </summary>
    public static class NumR
    {
        /// <summary>
        /// The largest binary exponent of a double.
        /// </summary>
        public const int DBL_MAX_EXP = 1024;

        /// <summary>
        /// The chi-square distribution function with df degrees of freedom at q.
        /// </summary>
        public static double Pchisq(double q, double df, bool lowerTail, bool logP) =>
            LogP(Distributions.ChiSquare(q, df, lowerTail), logP);

        /// <summary>
        /// The distribution function of the studentized range: the largest of nranges independent
        /// ranges of nmeans standard normal values, divided by an independent s with df s²
        /// chi-square distributed with df degrees of freedom.
        /// P = ∫ g(s) W(q s) ds over the density g of s, with W(w) the probability that all
        /// nranges ranges are below w; both integrals are done by Gauss-Legendre quadrature.
        /// </summary>
        public static double Ptukey(double q, double nranges, double nmeans, double df, bool lowerTail, bool logP)
        {
            if (double.IsNaN(q) || double.IsNaN(nranges) || double.IsNaN(nmeans) || double.IsNaN(df) || df < 1 ||
                nranges < 1 || nmeans < 2)
            {
                return double.NaN;
            }
            double p;
            if (q <= 0)
            {
                p = 0;
            }
            else if (double.IsPositiveInfinity(q))
            {
                p = 1;
            }
            else if (df > 25000)
            {
                p = RangeProbability(q, nranges, nmeans);
            }
            else
            {
                double logConst = Math.Log(2) + 0.5 * df * Math.Log(0.5 * df) - Distributions.LnGamma(0.5 * df);
                double LogDensity(double s) => logConst + (df - 1) * Math.Log(s) - 0.5 * df * s * s;
                double Integrand(double s) => Math.Exp(LogDensity(s)) * RangeProbability(q * s, nranges, nmeans);
                double mode = Math.Sqrt((df - 1) / df);
                double logMax = df > 1 ? LogDensity(mode) : logConst;
                double h = Math.Min(0.5, 2 / Math.Sqrt(df));
                p = 0;
                for (double a = mode; ; a += h)
                {
                    p += Integrate(Integrand, a, a + h);
                    if (LogDensity(a + h) < logMax - 30) break;
                }
                for (double b = mode; b > 0; b -= h)
                {
                    double a = Math.Max(0, b - h);
                    p += Integrate(Integrand, a, b);
                    if (a == 0 || LogDensity(a) < logMax - 30) break;
                }
                p = Math.Min(1, p);
            }
            return LogP(lowerTail ? p : 1 - p, logP);
        }

        private static readonly ConcurrentDictionary<(double, double, double, double), double> qtukeyCache =
            new ConcurrentDictionary<(double, double, double, double), double>();

        /// <summary>
        /// The quantile of the studentized range (see <see cref="Ptukey"/>) at probability p, found
        /// by bracketing and the Illinois variant of regula falsi. Results are kept, because callers
        /// ask for the same quantile row after row.
        /// </summary>
        public static double Qtukey(double p, double nranges, double nmeans, double df, bool lowerTail, bool logP)
        {
            if (logP) p = Math.Exp(p);
            if (!lowerTail) p = 1 - p;
            if (double.IsNaN(p) || p < 0 || p > 1) return double.NaN;
            if (p == 0) return 0;
            if (p == 1) return double.PositiveInfinity;
            return qtukeyCache.GetOrAdd((p, nranges, nmeans, df), key =>
            {
                double F(double q) => Ptukey(q, nranges, nmeans, df, true, false) - p;
                double lo = 0, flo = -p, hi = 1, fhi = F(hi);
                while (fhi < 0)
                {
                    lo = hi;
                    flo = fhi;
                    hi *= 2;
                    fhi = F(hi);
                }
                int side = 0;
                for (int iter = 0; iter < 200 && hi - lo > 1e-12 * hi; iter++)
                {
                    double mid = (lo * fhi - hi * flo) / (fhi - flo);
                    double fmid = F(mid);
                    if (fmid == 0) return mid;
                    if (fmid < 0)
                    {
                        lo = mid;
                        flo = fmid;
                        if (side == -1) fhi /= 2;
                        side = -1;
                    }
                    else
                    {
                        hi = mid;
                        fhi = fmid;
                        if (side == 1) flo /= 2;
                        side = 1;
                    }
                }
                return 0.5 * (lo + hi);
            });
        }

        /// <summary>
        /// W(w): the probability that each of nranges independent ranges of nmeans standard normal
        /// values is below w. One range: nmeans ∫ φ(z) (Φ(z + w) - Φ(z))^(nmeans-1) dz, z being
        /// the smallest value, over z in [-8.5, 8.5] (beyond, φ is below 1e-16).
        /// </summary>
        private static double RangeProbability(double w, double nranges, double nmeans)
        {
            if (w <= 0) return 0;
            // A range above w needs a pair of values more than w apart, each pair with probability
            // 2 (1 - Φ(w/√2)); when even the sum over all pairs is negligible, W is 1.
            if (nranges * nmeans * (nmeans - 1) * Distributions.Normal(w / Math.Sqrt(2), false) < 1e-17) return 1;
            double r = 0;
            for (int i = 0; i < zNodes.Length; i++)
            {
                double z = zNodes[i];
                double inside = z >= 0 ? zUpper[i] - Distributions.Normal(z + w, false) :
                    z + w <= 0 ? Distributions.Normal(z + w, true) - zLower[i] : 1 - zLower[i] - Distributions.Normal(z + w, false);
                r += zWeights[i] * Math.Pow(inside, nmeans - 1);
            }
            return Math.Pow(Math.Min(1, nmeans * r), nranges);
        }

        private static readonly double[] glNodes;
        private static readonly double[] glWeights;

        static NumR()
        {
            // The 16 Gauss-Legendre nodes on [-1, 1]: roots of P16 by Newton's method.
            const int n = 16;
            glNodes = new double[n];
            glWeights = new double[n];
            for (int i = 0; i < n; i++)
            {
                double x = Math.Cos(Math.PI * (i + 0.75) / (n + 0.5));
                double dp;
                for (int iter = 0; ; iter++)
                {
                    double p0 = 1, p1 = 0;
                    for (int j = 1; j <= n; j++)
                    {
                        double p2 = p1;
                        p1 = p0;
                        p0 = ((2 * j - 1) * x * p1 - (j - 1) * p2) / j;
                    }
                    dp = n * (x * p0 - p1) / (x * x - 1);
                    double dx = p0 / dp;
                    x -= dx;
                    if (Math.Abs(dx) < 1e-15 || iter > 100) break;
                }
                glNodes[i] = x;
                glWeights[i] = 2 / ((1 - x * x) * dp * dp);
            }
            // The quadrature nodes of the range integral, with their weights times φ(z) and their
            // lower and upper tails Φ(z), 1 - Φ(z).
            const double zmax = 8.5;
            const int intervals = 8;
            zNodes = new double[intervals * n];
            zWeights = new double[zNodes.Length];
            zLower = new double[zNodes.Length];
            zUpper = new double[zNodes.Length];
            double half = zmax / intervals;
            for (int k = 0; k < intervals; k++)
            {
                for (int i = 0; i < n; i++)
                {
                    double z = -zmax + half * (2 * k + 1 + glNodes[i]);
                    int ind = k * n + i;
                    zNodes[ind] = z;
                    zWeights[ind] = half * glWeights[i] * Math.Exp(-0.5 * z * z) / Math.Sqrt(2 * Math.PI);
                    zLower[ind] = Distributions.Normal(z, true);
                    zUpper[ind] = Distributions.Normal(z, false);
                }
            }
        }

        private static readonly double[] zNodes;
        private static readonly double[] zWeights;
        private static readonly double[] zLower;
        private static readonly double[] zUpper;

        private static double Integrate(Func<double, double> f, double a, double b)
        {
            double half = 0.5 * (b - a);
            double mid = 0.5 * (a + b);
            double sum = 0;
            for (int i = 0; i < glNodes.Length; i++)
            {
                sum += glWeights[i] * f(mid + half * glNodes[i]);
            }
            return sum * half;
        }

        private static double LogP(double p, bool logP) => logP ? Math.Log(p) : p;
    }
}
