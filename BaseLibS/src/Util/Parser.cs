using System;
using System.Globalization;

namespace BaseLibS.Util
{
    public static partial class Parser
    {
        /// <summary>
        /// The date and time the same in every culture, e.g. "2024-01-02 14:03:07".
        /// </summary>
        public static string ToString(DateTime date) => date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }
}
