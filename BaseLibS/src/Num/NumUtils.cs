using System;

namespace BaseLibS.Num
{
    public static class NumUtils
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
    }
}
