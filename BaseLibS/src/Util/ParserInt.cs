using System.Globalization;

namespace BaseLibS.Util
{
    public static partial class Parser
    {
        /// <summary>
        /// Parses an integer the same in every culture.
        /// </summary>
        public static bool TryInt(string s, out int x) =>
            int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out x);
    }
}
