using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace BaseLibS.Util
{
    public static class StringUtils
    {
        /// <summary>
        /// The items joined by the separator; numbers are written in the invariant culture.
        /// </summary>
        public static string Concat<T>(string separator, IEnumerable<T> items) =>
            string.Join(separator, items.Select(x => Convert.ToString(x, CultureInfo.InvariantCulture)));

        /// <summary>
        /// The text broken at spaces into lines of at most <paramref name="width"/> characters; a
        /// longer word stands on a line of its own. Existing line breaks are kept.
        /// </summary>
        public static string[] Wrap(string text, int width)
        {
            List<string> lines = new List<string>();
            foreach (string paragraph in (text ?? "").Replace("\r\n", "\n").Split('\n'))
            {
                StringBuilder line = new StringBuilder();
                foreach (string word in paragraph.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (line.Length > 0 && line.Length + 1 + word.Length > width)
                    {
                        lines.Add(line.ToString());
                        line.Clear();
                    }
                    if (line.Length > 0) line.Append(' ');
                    line.Append(word);
                }
                lines.Add(line.ToString());
            }
            return lines.ToArray();
        }

        /// <summary>
        /// The text with line breaks at whitespace so that lines hold about 60 characters, as a
        /// tooltip shows it.
        /// </summary>
        public static string ReturnAtWhitespace(string text) => string.Join("\n", Wrap(text, 60));

        /// <summary>
        /// The number with thousands separators of the current culture, e.g. 1234 gives "1,234".
        /// </summary>
        public static string WithDecimalSeparators(long n) => n.ToString("N0", CultureInfo.CurrentCulture);
    }
}
