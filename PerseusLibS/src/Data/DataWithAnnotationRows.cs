/*
 * Adds named main columns and four kinds of annotation row to the annotation-column table, each
 * row holding one entry per main column. Category and numeric rows keep names, descriptions and
 * values in step; string and multi-numeric rows have names and values only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PerseusApi.Generic;

namespace PerseusLibS.Data
{
    /// <summary>
    /// Named main columns with category, numeric, string and multi-numeric annotation rows: the
    /// common part of matrix, document and sequence data.
    /// </summary>
    [Serializable]
    public abstract class DataWithAnnotationRows : DataWithAnnotationColumns, IDataWithAnnotationRows
    {
        public List<string> ColumnNames { get; set; } = new List<string>();
        public List<string> ColumnDescriptions { get; set; } = new List<string>();
        /// <summary>
        /// Counts names; MatrixData overrides this to take the width of its values instead.
        /// </summary>
        public virtual int ColumnCount => ColumnNames.Count;

        public List<string> CategoryRowNames { get; set; } = new List<string>();
        public List<string> CategoryRowDescriptions { get; set; } = new List<string>();
        /// <summary>
        /// One array of terms per main column within each category row.
        /// </summary>
        public List<string[][]> CategoryRows { get; set; } = new List<string[][]>();
        public List<string> NumericRowNames { get; set; } = new List<string>();
        public List<string> NumericRowDescriptions { get; set; } = new List<string>();
        public List<double[]> NumericRows { get; set; } = new List<double[]>();
        public List<string> StringRowNames { get; set; } = new List<string>();
        public List<string[]> StringRows { get; set; } = new List<string[]>();
        public List<string> MultiNumericRowNames { get; set; } = new List<string>();
        public List<double[][]> MultiNumericRows { get; set; } = new List<double[][]>();

        public int CategoryRowCount => CategoryRows.Count;
        public int NumericRowCount => NumericRows.Count;
        public int StringRowCount => StringRows.Count;
        public int MultiNumericRowCount => MultiNumericRows.Count;

        public string[][] GetCategoryRowAt(int row) => CategoryRows[row];
        public string[] GetCategoryRowEntryAt(int row, int col) => CategoryRows[row][col];

        /// <summary>
        /// Skips null cells, which GetCategoryColumnValuesAt does not, then returns the distinct
        /// terms in ordinal order, so "B" sorts before "a".
        /// </summary>
        public string[] GetCategoryRowValuesAt(int row) =>
            CategoryRows[row].Where(x => x != null).SelectMany(x => x).Distinct().OrderBy(x => x, StringComparer.Ordinal).ToArray();

        /// <summary>
        /// Appends to the three category-row lists together; the length of vals is not checked
        /// against ColumnCount.
        /// </summary>
        public void AddCategoryRow(string name, string description, string[][] vals)
        {
            CategoryRowNames.Add(name);
            CategoryRowDescriptions.Add(description);
            CategoryRows.Add(vals);
        }

        public void AddNumericRow(string name, string description, double[] vals)
        {
            NumericRowNames.Add(name);
            NumericRowDescriptions.Add(description);
            NumericRows.Add(vals);
        }

        /// <summary>
        /// Assigns new lists rather than emptying the old ones, so a list read before the call
        /// keeps its rows; main columns and annotation columns stay.
        /// </summary>
        public void ClearAnnotationRows()
        {
            CategoryRowNames = new List<string>();
            CategoryRowDescriptions = new List<string>();
            CategoryRows = new List<string[][]>();
            NumericRowNames = new List<string>();
            NumericRowDescriptions = new List<string>();
            NumericRows = new List<double[]>();
            StringRowNames = new List<string>();
            StringRows = new List<string[]>();
            MultiNumericRowNames = new List<string>();
            MultiNumericRows = new List<double[][]>();
        }
    }
}
