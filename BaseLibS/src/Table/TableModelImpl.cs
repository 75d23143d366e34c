using System;
using System.Collections.Generic;

namespace BaseLibS.Table
{
    /// <summary>
    /// The columns and annotation rows of a table; subclasses supply the rows.
    /// </summary>
    [Serializable]
    public abstract partial class TableModelImpl : ITableModel
    {
        [Serializable]
        private class Column
        {
            public string name;
            public int width;
            public ColumnType type;
            public string description;
        }

        [Serializable]
        private class AnnotationRow
        {
            public object[] values;
            public string name;
            public string description;
        }

        private readonly List<Column> columns = new List<Column>();
        private readonly List<AnnotationRow> annotationRows = new List<AnnotationRow>();

        protected TableModelImpl(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public abstract int RowCount { get; }
        public int ColumnCount => columns.Count;
        public string GetColumnName(int col) => columns[col].name;
        public string GetColumnDescription(int col) => columns[col].description;
        public int GetColumnWidth(int col) => columns[col].width;
        public ColumnType GetColumnType(int col) => columns[col].type;
        public int GetColumnIndex(string name) => columns.FindIndex(c => c.name == name);
        public abstract object GetEntry(int row, int col);

        public void AddColumn(string name, int width, ColumnType type, string description = "")
        {
            columns.Add(new Column { name = name, width = width, type = type, description = description });
        }

        /// <summary>
        /// An empty annotation row with one cell per column added so far; fill it and pass it to
        /// <see cref="AddAnnotationRow"/>.
        /// </summary>
        public object[] NewAnnotationRow() => new object[columns.Count];

        public void AddAnnotationRow(object[] row, string name, string description)
        {
            annotationRows.Add(new AnnotationRow { values = row, name = name, description = description });
        }

        public int AnnotationRowsCount => annotationRows.Count;
        public string GetAnnotationRowName(int index) => annotationRows[index].name;
        public string GetAnnotationRowDescription(int index) => annotationRows[index].description;

        public object GetAnnotationRowValue(int index, int col)
        {
            object[] values = annotationRows[index].values;
            return col < values.Length ? values[col] : null;
        }
    }
}
