using System;
using BaseLibS.Num.Test;

namespace BaseLibS.Num
{
    public static partial class NumUtils
    {
        /// <summary>
        /// The complementary error function erfc(x) = Q(1/2, x²) for x &gt;= 0, and 2 - erfc(-x)
        /// below 0.
        /// </summary>
        public static double Erffc(double x) =>
            x < 0 ? 2 - Distributions.Gamma(0.5, x * x, false) : Distributions.Gamma(0.5, x * x, false);
    }
}
