using System.Collections.Generic;

namespace BaseLibS.Util
{
    public static class StringUtils
    {
        /// <summary>
        /// The items joined by <paramref name="separator"/>.
        /// </summary>
        public static string Concat(string separator, IEnumerable<string> items) => string.Join(separator, items);
    }
}
