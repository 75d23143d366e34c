/*
 * Holds a table of annotation columns in four kinds (category, numeric, string and multi-numeric),
 * each kept as three parallel lists of names, descriptions and values. Columns are added one at a
 * time through the Add methods or replaced wholesale through SetAnnotationColumns, and
 * ExtractAnnotationRows subsets every column at once. Used on its own, the object reports itself
 * as matrix data; subclasses such as network data override that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PerseusApi.Generic;

namespace PerseusLibS.Data
{
    /// <summary>
    /// A table of category, numeric, string and multi-numeric annotation columns.
    /// </summary>
    [Serializable]
    public class DataWithAnnotationColumns : InternalData, IDataWithAnnotationColumns
    {
        /// <summary>
        /// Matrix unless overridden; DataWithAnnotationRows leaves it, so MatrixData inherits this
        /// value while DocumentData and NetworkData replace it.
        /// </summary>
        public override DataType2 DataType2 => DataType2.Matrix;

        /// <summary>
        /// Index i of the names, descriptions and values lists of one kind describes the same
        /// column; the Add methods keep them in step, but the public setters can replace one list
        /// alone.
        /// </summary>
        public List<string> CategoryColumnNames { get; set; } = new List<string>();
        public List<string> CategoryColumnDescriptions { get; set; } = new List<string>();
        /// <summary>
        /// A category cell is an array of terms, so one row can hold several categories or none.
        /// </summary>
        public List<string[][]> CategoryColumns { get; set; } = new List<string[][]>();
        public List<string> NumericColumnNames { get; set; } = new List<string>();
        public List<string> NumericColumnDescriptions { get; set; } = new List<string>();
        public List<double[]> NumericColumns { get; set; } = new List<double[]>();
        public List<string> StringColumnNames { get; set; } = new List<string>();
        public List<string> StringColumnDescriptions { get; set; } = new List<string>();
        public List<string[]> StringColumns { get; set; } = new List<string[]>();
        public List<string> MultiNumericColumnNames { get; set; } = new List<string>();
        public List<string> MultiNumericColumnDescriptions { get; set; } = new List<string>();
        /// <summary>
        /// A multi-numeric cell is an array of numbers per row.
        /// </summary>
        public List<double[][]> MultiNumericColumns { get; set; } = new List<double[][]>();

        /// <summary>
        /// The length of the annotation columns.
        /// </summary>
        public virtual int RowCount =>
            CategoryColumns.Select(c => c.Length).Concat(NumericColumns.Select(c => c.Length))
                .Concat(StringColumns.Select(c => c.Length)).Concat(MultiNumericColumns.Select(c => c.Length))
                .FirstOrDefault();

        /// <summary>
        /// Counts come from the value lists, not the name lists.
        /// </summary>
        public int CategoryColumnCount => CategoryColumns.Count;
        public int NumericColumnCount => NumericColumns.Count;
        public int StringColumnCount => StringColumns.Count;
        public int MultiNumericColumnCount => MultiNumericColumns.Count;

        /// <summary>
        /// Returns the stored array itself, so changes made to it change this table.
        /// </summary>
        public string[][] GetCategoryColumnAt(int col) => CategoryColumns[col];
        public string[] GetCategoryColumnEntryAt(int col, int row) => CategoryColumns[col][row];
        /// <summary>
        /// Replaces the values only; the name and description stay, and the length is not checked
        /// against RowCount.
        /// </summary>
        public void SetCategoryColumnAt(string[][] vals, int col) => CategoryColumns[col] = vals;

        /// <summary>
        /// The distinct terms of a category column, sorted.
        /// </summary>
        public string[] GetCategoryColumnValuesAt(int col) =>
            CategoryColumns[col].SelectMany(x => x).Distinct().OrderBy(x => x, StringComparer.Ordinal).ToArray();

        public double NumericColumnAt(int col, int row) => NumericColumns[col][row];
        public string StringColumnAt(int col, int row) => StringColumns[col][row];
        public double[] MultiNumericColumnAt(int col, int row) => MultiNumericColumns[col][row];

        /// <summary>
        /// Appends to all three lists together so their indices stay aligned; nothing checks the
        /// length of vals or whether the name is already taken.
        /// </summary>
        public void AddCategoryColumn(string name, string description, string[][] vals)
        {
            CategoryColumnNames.Add(name);
            CategoryColumnDescriptions.Add(description);
            CategoryColumns.Add(vals);
        }

        public void AddNumericColumn(string name, string description, double[] vals)
        {
            NumericColumnNames.Add(name);
            NumericColumnDescriptions.Add(description);
            NumericColumns.Add(vals);
        }

        public void AddStringColumn(string name, string description, string[] vals)
        {
            StringColumnNames.Add(name);
            StringColumnDescriptions.Add(description);
            StringColumns.Add(vals);
        }

        public void AddMultiNumericColumn(string name, string description, double[][] vals)
        {
            MultiNumericColumnNames.Add(name);
            MultiNumericColumnDescriptions.Add(description);
            MultiNumericColumns.Add(vals);
        }

        public void SetAnnotationColumns(List<string> stringColumnNames, List<string> stringColumnDescriptions,
            List<string[]> stringColumns, List<string> categoryColumnNames, List<string> categoryColumnDescriptions,
            List<string[][]> categoryColumns, List<string> numericColumnNames, List<string> numericColumnDescriptions,
            List<double[]> numericColumns, List<string> multiNumericColumnNames,
            List<string> multiNumericColumnDescriptions, List<double[][]> multiNumericColumns)
        {
            // Takes the lists by reference, so later changes the caller makes to them show in this
            // object.
            StringColumnNames = stringColumnNames;
            StringColumnDescriptions = stringColumnDescriptions;
            StringColumns = stringColumns;
            CategoryColumnNames = categoryColumnNames;
            CategoryColumnDescriptions = categoryColumnDescriptions;
            CategoryColumns = categoryColumns;
            NumericColumnNames = numericColumnNames;
            NumericColumnDescriptions = numericColumnDescriptions;
            NumericColumns = numericColumns;
            MultiNumericColumnNames = multiNumericColumnNames;
            MultiNumericColumnDescriptions = multiNumericColumnDescriptions;
            MultiNumericColumns = multiNumericColumns;
        }

        public void SetAnnotationColumns(List<string> stringColumnNames, List<string[]> stringColumns,
            List<string> categoryColumnNames, List<string[][]> categoryColumns, List<string> numericColumnNames,
            List<double[]> numericColumns, List<string> multiNumericColumnNames, List<double[][]> multiNumericColumns)
        {
            // Fills each description list with one empty description per name, so two names give
            // two descriptions.
            SetAnnotationColumns(stringColumnNames, Empty(stringColumnNames), stringColumns, categoryColumnNames,
                Empty(categoryColumnNames), categoryColumns, numericColumnNames, Empty(numericColumnNames),
                numericColumns, multiNumericColumnNames, Empty(multiNumericColumnNames), multiNumericColumns);
        }

        /// <summary>
        /// A null list throws here, as LINQ's Select rejects a null source.
        /// </summary>
        private static List<string> Empty(List<string> names) => names.Select(_ => "").ToList();

        /// <summary>
        /// Keeps the annotation rows <paramref name="indices"/>, in that order.
        /// </summary>
        protected void ExtractAnnotationRows(int[] indices)
        {
            // Builds a new array per column from c[i] for each index in turn, so indices may
            // reorder or repeat rows: [2, 0] on column [a, b, c] gives [c, a]. An index past the
            // end throws; names and descriptions are left as they are.
            CategoryColumns = CategoryColumns.Select(c => indices.Select(i => c[i]).ToArray()).ToList();
            NumericColumns = NumericColumns.Select(c => indices.Select(i => c[i]).ToArray()).ToList();
            StringColumns = StringColumns.Select(c => indices.Select(i => c[i]).ToArray()).ToList();
            MultiNumericColumns = MultiNumericColumns.Select(c => indices.Select(i => c[i]).ToArray()).ToList();
        }
    }
}
