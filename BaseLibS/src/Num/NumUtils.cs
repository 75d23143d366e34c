using System.Globalization;

namespace BaseLibS.Num
{
    public static class NumUtils
    {
        /// <summary>
        /// The number rounded to <paramref name="digits"/> significant digits, e.g. 3.14159265 to 6
        /// gives 3.14159; NaN and infinities stay as they are.
        /// </summary>
        public static double RoundSignificantDigits(this double x, int digits)
        {
            if (double.IsNaN(x) || double.IsInfinity(x)) return x;
            return double.Parse(x.ToString("G" + digits, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
    }
}
