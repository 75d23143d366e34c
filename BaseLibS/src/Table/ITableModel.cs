namespace BaseLibS.Table
{
    /// <summary>
    /// A table for display: columns with name, width, kind and description, the rows, and
    /// annotation rows that belong to the columns (shown under the column headers).
    /// </summary>
    public interface ITableModel
    {
        string Name { get; }
        string Description { get; }
        int RowCount { get; }
        int ColumnCount { get; }
        string GetColumnName(int col);
        string GetColumnDescription(int col);
        int GetColumnWidth(int col);
        ColumnType GetColumnType(int col);

        /// <summary>
        /// The index of the column with that name, or -1.
        /// </summary>
        int GetColumnIndex(string name);

        object GetEntry(int row, int col);
        int AnnotationRowsCount { get; }
        string GetAnnotationRowName(int index);
        string GetAnnotationRowDescription(int index);
        object GetAnnotationRowValue(int index, int col);
    }
}
