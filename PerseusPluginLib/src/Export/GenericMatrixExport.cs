/*
 * Writes the matrix as tab-separated text: one header with every column name, a "#!{Type}" row, a
 * "#!{C:…}" line per category row, a "#!{N:…}" line per numeric row, then one line per data row.
 * The column groups keep one order throughout: main, numeric, category, string, multi-numeric.
 * That order holds in the header, the type row and every data row, so each line's cells line up
 * with the header.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BaseLibS.Graph;
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;

namespace PerseusPluginLib.Export
{
    /// <summary>
    /// Writes a matrix as the tab-separated text that "Generic matrix upload" reads: the column
    /// names, a "Type" row, the category and numeric annotation rows, then the data.
    /// </summary>
    public class GenericMatrixExport : IMatrixExport
    {
        public string Name => "Generic matrix export";
        public string Description => "Save the matrix to a tab-separated text file.";
        public bool HasButton => true;
        public Bitmap2 DisplayImage => null;
        public bool IsActive => true;
        public float DisplayRank => 0;
        public string Url => "";

        public int GetMaxThreads(Parameters parameters) => 1;

        public Parameters GetParameters(IMatrixData mdata, ref string errString)
        {
            return new Parameters(new FileParam("File"));
        }

        public void Export(Parameters parameters, IMatrixData data, ProcessInfo processInfo)
        {
            // Invariant culture keeps the decimal point the same whatever the user's locale, so
            // the numbers read back identically.
            string Number(double x) => x.ToString(CultureInfo.InvariantCulture);
            string[][] columns =
            {
                data.ColumnNames.ToArray(), data.NumericColumnNames.ToArray(), data.CategoryColumnNames.ToArray(),
                data.StringColumnNames.ToArray(), data.MultiNumericColumnNames.ToArray()
            };
            // In the type row, g is the group's position in columns, so PerseusUtils.typeCodes
            // must list its codes in that same group order.
            List<string> lines = new List<string>
            {
                string.Join("\t", columns.SelectMany(c => c)),
                "#!{Type}" + string.Join("\t", columns.SelectMany((c, g) => c.Select(_ => PerseusUtils.typeCodes[g])))
            };
            // Annotation rows only have values for main columns, so the rest of the row is padded
            // with empty cells. With 3 main, 2 numeric and 1 string column the header has 6 cells,
            // and 3 empty cells are appended.
            string Row(string name, IEnumerable<string> cells) =>
                "#!{" + name + "}" + string.Join("\t", cells.Concat(Enumerable.Repeat("", columns.Sum(c => c.Length) - data.ColumnCount)));
            for (int r = 0; r < data.CategoryRowCount; r++)
                lines.Add(Row("C:" + data.CategoryRowNames[r], data.GetCategoryRowAt(r).Select(x => string.Join(";", x))));
            for (int r = 0; r < data.NumericRowCount; r++)
                lines.Add(Row("N:" + data.NumericRowNames[r], data.NumericRows[r].Select(Number)));
            for (int i = 0; i < data.RowCount; i++)
            {
                lines.Add(string.Join("\t", data.Values.GetRow(i).Select(Number)
                    .Concat(data.NumericColumns.Select(c => Number(c[i])))
                    .Concat(data.CategoryColumns.Select(c => string.Join(";", c[i])))
                    .Concat(data.StringColumns.Select(c => c[i]))
                    .Concat(data.MultiNumericColumns.Select(c => string.Join(";", c[i].Select(Number))))));
            }
            File.WriteAllLines(parameters.GetParam<string>("File").Value, lines);
        }
    }
}
