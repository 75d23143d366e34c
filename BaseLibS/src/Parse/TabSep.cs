using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BaseLibS.Parse
{
    /// <summary>
    /// Reads separated text tables: a header row of column names, then annotation rows written as
    /// lines that start with "#!{Name}", then data rows; other lines that start with the comment
    /// prefix are skipped.
    /// </summary>
    public static class TabSep
    {
        public const string annotationRowPrefix = "#!{";

        /// <summary>
        /// Reads the header after <paramref name="nskip"/> lines and the annotation rows below it into
        /// <paramref name="annotationRows"/>, by name; the reader stops before the first data row.
        /// </summary>
        public static string[] GetColumnNames(StreamReader reader, int nskip, string commentPrefix,
            string[] commentPrefixExceptions, Dictionary<string, string[]> annotationRows, char separator)
        {
            for (int i = 0; i < nskip; i++) reader.ReadLine();
            string header = reader.ReadLine();
            if (header == null) return new string[0];
            string[] names = header.Split(separator).Select(s => s.Trim()).ToArray();
            string line;
            while ((line = reader.Peek() == '#' ? reader.ReadLine() : null) != null)
            {
                if (line.StartsWith(annotationRowPrefix) && line.Contains("}"))
                {
                    int end = line.IndexOf('}');
                    string[] cells = line.Substring(end + 1).Split(separator);
                    annotationRows[line.Substring(annotationRowPrefix.Length, end - annotationRowPrefix.Length)] = cells;
                }
                else if (!IsComment(line, commentPrefix, commentPrefixExceptions))
                {
                    break;
                }
            }
            return names;
        }

        /// <summary>
        /// The data rows that follow the header, split into cells; comment lines are skipped.
        /// </summary>
        public static IEnumerable<string[]> GetDataRows(TextReader reader, string commentPrefix,
            string[] commentPrefixExceptions, char separator)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || IsComment(line, commentPrefix, commentPrefixExceptions)) continue;
                yield return line.Split(separator);
            }
        }

        private static bool IsComment(string line, string commentPrefix, string[] commentPrefixExceptions) =>
            line.StartsWith(commentPrefix) && !commentPrefixExceptions.Any(line.StartsWith);
    }
}
