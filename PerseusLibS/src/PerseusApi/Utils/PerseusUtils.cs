using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BaseLibS.Num.Matrix;
using BaseLibS.Parse;
using PerseusApi.Matrix;

namespace PerseusApi.Utils
{
    public static class PerseusUtils
    {
        /// <summary>
        /// Lines that start with this are comments, unless they start with one of the exceptions.
        /// </summary>
        public const string commentPrefix = "#";

        public static readonly string[] commentPrefixExceptions = { "#N/A", "#n/a" };

        /// <summary>
        /// The group codes of the "Type" annotation row, in the order of the groups of the column
        /// choice: main, numerical, categorical, text and multi-numerical.
        /// </summary>
        public static readonly string[] typeCodes = { "E", "N", "C", "T", "M" };

        /// <summary>
        /// Fills <paramref name="mdata"/> from matrix text. <paramref name="columns"/> has the layout of
        /// the column choice: [0] the column names joined by ';', [1]..[5] the indices of the main,
        /// numerical, categorical, text and multi-numerical columns. Category ("C:name") and numeric
        /// ("N:name") annotation rows over the main columns are read too.
        /// </summary>
        public static void ReadMatrix(IMatrixData mdata, StreamReader reader, string[] columns, char separator)
        {
            Dictionary<string, string[]> annotationRows = new Dictionary<string, string[]>();
            TabSep.GetColumnNames(reader, 0, commentPrefix, commentPrefixExceptions, annotationRows, separator);
            string[] names = columns[0].Split(';');
            int[][] groups = columns.Skip(1).Take(5).Select(s => s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray()).ToArray();
            string[][] rows = TabSep.GetDataRows(reader, commentPrefix, commentPrefixExceptions, separator).ToArray();
            string Cell(string[] row, int col) => col < row.Length ? row[col].Trim() : "";
            double[,] values = new double[rows.Length, groups[0].Length];
            for (int i = 0; i < rows.Length; i++)
                for (int j = 0; j < groups[0].Length; j++)
                    values[i, j] = ParseDouble(Cell(rows[i], groups[0][j]));
            mdata.Clear();
            mdata.Values = new DoubleMatrixIndexer(values);
            mdata.ColumnNames = groups[0].Select(j => names[j]).ToList();
            mdata.ColumnDescriptions = groups[0].Select(j => "").ToList();
            foreach (int col in groups[1])
                mdata.AddNumericColumn(names[col], "", rows.Select(r => ParseDouble(Cell(r, col))).ToArray());
            foreach (int col in groups[2])
                mdata.AddCategoryColumn(names[col], "", rows.Select(r => SplitCategories(Cell(r, col))).ToArray());
            foreach (int col in groups[3])
                mdata.AddStringColumn(names[col], "", rows.Select(r => Cell(r, col)).ToArray());
            foreach (int col in groups[4])
                mdata.AddMultiNumericColumn(names[col], "", rows.Select(r => SplitCategories(Cell(r, col)).Select(ParseDouble).ToArray()).ToArray());
            foreach (KeyValuePair<string, string[]> row in annotationRows.Where(r => r.Key.StartsWith("C:")))
                mdata.AddCategoryRow(row.Key.Substring(2), "", groups[0].Select(j => SplitCategories(Cell(row.Value, j))).ToArray());
            foreach (KeyValuePair<string, string[]> row in annotationRows.Where(r => r.Key.StartsWith("N:")))
                mdata.AddNumericRow(row.Key.Substring(2), "", groups[0].Select(j => ParseDouble(Cell(row.Value, j))).ToArray());
        }

        private static string[] SplitCategories(string cell) => cell.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// A number, or NaN for an empty or unreadable cell.
        /// </summary>
        public static double ParseDouble(string cell) =>
            double.TryParse(cell, NumberStyles.Float, CultureInfo.InvariantCulture, out double x) ? x : double.NaN;

        /// <summary>
        /// The numeric filter over the chosen columns: how many valid values a row needs in them.
        /// </summary>
        public static NumFilterParams GetNumFilterParams(string[] selectedNames) =>
            new NumFilterParams("Min. valid values", selectedNames);

        /// <summary>
        /// Where the annotation files are kept: conf/annotations in the program's folder.
        /// </summary>
        public static string AnnotationFolder => Path.Combine(BaseLibS.Util.FileUtils.executablePath, "conf", "annotations");

        /// <summary>
        /// The annotation files (tab-separated *.txt files of <see cref="AnnotationFolder"/>, in name
        /// order): for each, the names of its annotation columns; in <paramref name="baseNames"/> the
        /// name of its first column, the kind of identifier the rows are annotated by (e.g.
        /// "UniProt"); in <paramref name="files"/> its path.
        /// </summary>
        public static string[][] GetAvailableAnnots(out string[] baseNames, out string[] files)
        {
            files = Directory.Exists(AnnotationFolder)
                ? Directory.GetFiles(AnnotationFolder, "*.txt").OrderBy(f => f, StringComparer.Ordinal).ToArray()
                : new string[0];
            string[][] headers = files.Select(f => (File.ReadLines(f).FirstOrDefault() ?? "").Split('\t')).ToArray();
            baseNames = headers.Select(h => h[0]).ToArray();
            return headers.Select(h => h.Skip(1).ToArray()).ToArray();
        }
    }
}
