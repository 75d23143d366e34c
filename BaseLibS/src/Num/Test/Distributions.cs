using System;

namespace BaseLibS.Num.Test
{
    /// <summary>
    /// Cumulative distribution functions of the normal, Student t and chi-square distributions,
    /// built on the regularized incomplete gamma and beta functions. Each gives the lower tail
    /// P(X &lt;= x) or, with lowerTail false, the upper tail P(X &gt; x), computed directly so
    /// that small tail probabilities keep their precision.
    /// </summary>
    public static class Distributions
    {
        private const double eps = 1e-16;
        private const double fpmin = 1e-300;
        private const int maxIter = 10000;

        private static readonly double[] lanczos =
        {
            0.99999999999980993, 676.5203681218851, -1259.1392167224028, 771.32342877765313,
            -176.61502916214059, 12.507343278686905, -0.13857109526572012, 9.9843695780195716e-6,
            1.5056327351493116e-7
        };

        /// <summary>
        /// ln Γ(x) for x &gt; 0 (Lanczos approximation, g = 7).
        /// </summary>
        public static double LnGamma(double x)
        {
            if (x < 0.5)
            {
                return Math.Log(Math.PI / Math.Abs(Math.Sin(Math.PI * x))) - LnGamma(1 - x);
            }
            x -= 1;
            double a = lanczos[0];
            double t = x + 7.5;
            for (int i = 1; i < lanczos.Length; i++)
            {
                a += lanczos[i] / (x + i);
            }
            return 0.5 * Math.Log(2 * Math.PI) + (x + 0.5) * Math.Log(t) - t + Math.Log(a);
        }

        /// <summary>
        /// The regularized lower incomplete gamma function P(a, x), or Q(a, x) = 1 - P(a, x) when
        /// lowerTail is false.
        /// </summary>
        public static double Gamma(double a, double x, bool lowerTail)
        {
            if (double.IsNaN(a) || double.IsNaN(x) || a <= 0) return double.NaN;
            if (x <= 0) return lowerTail ? 0 : 1;
            if (double.IsPositiveInfinity(x)) return lowerTail ? 1 : 0;
            double front = Math.Exp(-x + a * Math.Log(x) - LnGamma(a));
            if (x < a + 1)
            {
                // Series: P = front * sum x^n / (a (a+1) ... (a+n)).
                double ap = a;
                double del = 1 / a;
                double sum = del;
                for (int n = 0; n < maxIter; n++)
                {
                    ap++;
                    del *= x / ap;
                    sum += del;
                    if (Math.Abs(del) < Math.Abs(sum) * eps) break;
                }
                double p = Math.Min(1, sum * front);
                return lowerTail ? p : 1 - p;
            }
            // Continued fraction for Q (modified Lentz).
            double b = x + 1 - a;
            double c = 1 / fpmin;
            double d = 1 / b;
            double h = d;
            for (int i = 1; i < maxIter; i++)
            {
                double an = -i * (i - a);
                b += 2;
                d = an * d + b;
                if (Math.Abs(d) < fpmin) d = fpmin;
                c = b + an / c;
                if (Math.Abs(c) < fpmin) c = fpmin;
                d = 1 / d;
                double del = d * c;
                h *= del;
                if (Math.Abs(del - 1) < eps) break;
            }
            double q = Math.Min(1, front * h);
            return lowerTail ? 1 - q : q;
        }

        /// <summary>
        /// The regularized incomplete beta function I_x(a, b).
        /// </summary>
        public static double Beta(double a, double b, double x)
        {
            if (double.IsNaN(x) || double.IsNaN(a) || double.IsNaN(b)) return double.NaN;
            if (x <= 0) return 0;
            if (x >= 1) return 1;
            double front = Math.Exp(LnGamma(a + b) - LnGamma(a) - LnGamma(b) + a * Math.Log(x) + b * Math.Log(1 - x));
            if (x < (a + 1) / (a + b + 2))
            {
                return front * BetaContinuedFraction(a, b, x) / a;
            }
            return 1 - front * BetaContinuedFraction(b, a, 1 - x) / b;
        }

        private static double BetaContinuedFraction(double a, double b, double x)
        {
            double qab = a + b;
            double qap = a + 1;
            double qam = a - 1;
            double c = 1;
            double d = 1 - qab * x / qap;
            if (Math.Abs(d) < fpmin) d = fpmin;
            d = 1 / d;
            double h = d;
            for (int m = 1; m < maxIter; m++)
            {
                int m2 = 2 * m;
                double aa = m * (b - m) * x / ((qam + m2) * (a + m2));
                d = 1 + aa * d;
                if (Math.Abs(d) < fpmin) d = fpmin;
                c = 1 + aa / c;
                if (Math.Abs(c) < fpmin) c = fpmin;
                d = 1 / d;
                h *= d * c;
                aa = -(a + m) * (qab + m) * x / ((a + m2) * (qap + m2));
                d = 1 + aa * d;
                if (Math.Abs(d) < fpmin) d = fpmin;
                c = 1 + aa / c;
                if (Math.Abs(c) < fpmin) c = fpmin;
                d = 1 / d;
                double del = d * c;
                h *= del;
                if (Math.Abs(del - 1) < eps) break;
            }
            return h;
        }

        /// <summary>
        /// The standard normal distribution function Φ(x), or 1 - Φ(x) when lowerTail is false.
        /// </summary>
        public static double Normal(double x, bool lowerTail)
        {
            if (double.IsNaN(x)) return double.NaN;
            double a = Math.Abs(x);
            double density = Math.Exp(-0.5 * a * a) / Math.Sqrt(2 * Math.PI);
            double tail;
            if (a < 3)
            {
                // Φ(a) = 1/2 + φ(a) (a + a³/3 + a⁵/(3·5) + ...).
                double term = a;
                double sum = a;
                for (int n = 3; sum + term != sum; n += 2)
                {
                    term *= a * a / n;
                    sum += term;
                }
                tail = 0.5 - density * sum;
            }
            else
            {
                // Laplace's continued fraction 1 - Φ(a) = φ(a) / (a + 1/(a + 2/(a + 3/(a + ...)))),
                // 40 levels deep.
                double r = 0;
                for (int k = 40; k > 0; k--) r = k / (a + r);
                tail = density / (a + r);
            }
            return (x < 0) == lowerTail ? tail : 1 - tail;
        }

        /// <summary>
        /// The distribution function of Student's t with df degrees of freedom, or its upper tail
        /// when lowerTail is false.
        /// </summary>
        public static double StudentT(double t, double df, bool lowerTail)
        {
            if (double.IsNaN(t) || double.IsNaN(df) || df <= 0) return double.NaN;
            // P(|T| > |t|) = I_{df/(df+t²)}(df/2, 1/2); the tail beyond |t| is half of it.
            double tail = double.IsInfinity(t) ? 0 : 0.5 * Beta(0.5 * df, 0.5, df / (df + t * t));
            return (t < 0) == lowerTail ? tail : 1 - tail;
        }

        /// <summary>
        /// The chi-square distribution function with df degrees of freedom, or its upper tail when
        /// lowerTail is false.
        /// </summary>
        public static double ChiSquare(double x, double df, bool lowerTail) => Gamma(0.5 * df, 0.5 * x, lowerTail);
    }
}
