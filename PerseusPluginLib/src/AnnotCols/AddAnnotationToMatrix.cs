using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PerseusPluginLib.AnnotCols
{
    public static class AddAnnotationToMatrix
    {
        /// <summary>
        /// Reads an annotation file (tab-separated, a header row, the identifier in the first column;
        /// see PerseusUtils.GetAvailableAnnots): for each of <paramref name="ids"/> found in the
        /// identifier column, the values of the annotation columns <paramref name="columns"/>
        /// (indices among the columns after the identifier). The first row of an id counts.
        /// </summary>
        public static IDictionary<string, string[]> ReadMapping(List<string> ids, string file, int[] columns)
        {
            HashSet<string> wanted = new HashSet<string>(ids);
            Dictionary<string, string[]> mapping = new Dictionary<string, string[]>();
            foreach (string[] row in File.ReadLines(file).Skip(1).Select(l => l.Split('\t')))
            {
                if (wanted.Contains(row[0]) && !mapping.ContainsKey(row[0]))
                {
                    mapping[row[0]] = columns.Select(c => row[c + 1]).ToArray();
                }
            }
            return mapping;
        }
    }
}
