using System.Globalization;

namespace BaseLibS.Util
{
    public static partial class Parser
    {
        /// <summary>
        /// The number written in <paramref name="s"/>, with '.' as the decimal point.
        /// </summary>
        public static double Double(string s) => double.Parse(s, CultureInfo.InvariantCulture);
    }
}
