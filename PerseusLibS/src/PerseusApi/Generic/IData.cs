/*
 * Declares the shared shape of data objects: common metadata, a table of annotation columns with
 * one entry per row, and annotation rows with one entry per main column. Each kind of annotation
 * (category, numeric, string, multi-numeric) has lists of names and values, and most kinds also
 * have a list of descriptions. Its Add methods take a name, a description and the values together.
 * Category cells are string arrays, so one cell can hold several categories. Multi-numeric cells
 * are double arrays, so one cell can hold several numbers.
 */
using System;
using System.Collections.Generic;

namespace PerseusApi.Generic
{
    /// <summary>
    /// Metadata common to all data objects. Clone gives a deep copy.
    /// </summary>
    public interface IData : ICloneable
    {
        string Name { get; set; }
        string AltName { get; set; }
        string Description { get; set; }
        string Origin { get; set; }
        /// <summary>
        /// User and CreationDate have no setter here, so callers can read them but can't change
        /// them through this interface.
        /// </summary>
        string User { get; }
        DateTime CreationDate { get; }
    }

    /// <summary>
    /// A table of annotation columns, one entry per row.
    /// </summary>
    public interface IDataWithAnnotationColumns
    {
        int RowCount { get; }

        List<string> CategoryColumnNames { get; set; }
        List<string> CategoryColumnDescriptions { get; set; }
        /// <summary>
        /// One string[][] per category column: the outer index is the row and the inner array holds
        /// that cell's categories, e.g. "a;b" read by PerseusUtils.ReadMatrix becomes {"a", "b"}.
        /// </summary>
        List<string[][]> CategoryColumns { get; set; }
        int CategoryColumnCount { get; }
        string[][] GetCategoryColumnAt(int col);
        string[] GetCategoryColumnEntryAt(int col, int row);
        void SetCategoryColumnAt(string[][] vals, int col);
        string[] GetCategoryColumnValuesAt(int col);
        void AddCategoryColumn(string name, string description, string[][] vals);

        List<string> NumericColumnNames { get; set; }
        List<string> NumericColumnDescriptions { get; set; }
        List<double[]> NumericColumns { get; set; }
        int NumericColumnCount { get; }
        /// <summary>
        /// The column index comes first and the row second, as in the other column accessors.
        /// </summary>
        double NumericColumnAt(int col, int row);
        void AddNumericColumn(string name, string description, double[] vals);

        List<string> StringColumnNames { get; set; }
        List<string> StringColumnDescriptions { get; set; }
        List<string[]> StringColumns { get; set; }
        int StringColumnCount { get; }
        string StringColumnAt(int col, int row);
        void AddStringColumn(string name, string description, string[] vals);

        List<string> MultiNumericColumnNames { get; set; }
        List<string> MultiNumericColumnDescriptions { get; set; }
        List<double[][]> MultiNumericColumns { get; set; }
        int MultiNumericColumnCount { get; }
        /// <summary>
        /// Returns all the numbers of one cell, which may be more than one.
        /// </summary>
        double[] MultiNumericColumnAt(int col, int row);
        void AddMultiNumericColumn(string name, string description, double[][] vals);

        void SetAnnotationColumns(List<string> stringColumnNames, List<string> stringColumnDescriptions,
            List<string[]> stringColumns, List<string> categoryColumnNames, List<string> categoryColumnDescriptions,
            List<string[][]> categoryColumns, List<string> numericColumnNames, List<string> numericColumnDescriptions,
            List<double[]> numericColumns, List<string> multiNumericColumnNames,
            List<string> multiNumericColumnDescriptions, List<double[][]> multiNumericColumns);

        /// <summary>
        /// The same as the overload above, but without the lists of descriptions.
        /// </summary>
        void SetAnnotationColumns(List<string> stringColumnNames, List<string[]> stringColumns,
            List<string> categoryColumnNames, List<string[][]> categoryColumns, List<string> numericColumnNames,
            List<double[]> numericColumns, List<string> multiNumericColumnNames, List<double[][]> multiNumericColumns);
    }

    /// <summary>
    /// Main columns with annotation rows: one entry per main column.
    /// </summary>
    public interface IDataWithAnnotationRows
    {
        List<string> ColumnNames { get; set; }
        List<string> ColumnDescriptions { get; set; }
        int ColumnCount { get; }

        List<string> CategoryRowNames { get; set; }
        List<string> CategoryRowDescriptions { get; set; }
        int CategoryRowCount { get; }
        string[][] GetCategoryRowAt(int row);
        /// <summary>
        /// Here the row index comes first and the main column second, the reverse of the column
        /// accessors.
        /// </summary>
        string[] GetCategoryRowEntryAt(int row, int col);
        string[] GetCategoryRowValuesAt(int row);
        void AddCategoryRow(string name, string description, string[][] vals);

        List<string> NumericRowNames { get; set; }
        List<string> NumericRowDescriptions { get; set; }
        List<double[]> NumericRows { get; set; }
        int NumericRowCount { get; }
        void AddNumericRow(string name, string description, double[] vals);

        /// <summary>
        /// String and multi-numeric rows have no description list and no Add method, so they are
        /// set through their lists.
        /// </summary>
        List<string> StringRowNames { get; set; }
        List<string[]> StringRows { get; set; }
        int StringRowCount { get; }

        List<string> MultiNumericRowNames { get; set; }
        List<double[][]> MultiNumericRows { get; set; }
        int MultiNumericRowCount { get; }

        void ClearAnnotationRows();
    }
}
