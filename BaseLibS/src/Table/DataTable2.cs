using System;
using System.Collections.Generic;

namespace BaseLibS.Table
{
    /// <summary>
    /// An in-memory table of named, typed columns and rows of objects.
    /// </summary>
    [Serializable]
    public class DataTable2
    {
        private readonly List<string> columnNames = new List<string>();
        private readonly List<DataRow2> rows = new List<DataRow2>();

        public DataTable2(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }
        public string Description { get; }
        public List<int> ColumnWidths { get; } = new List<int>();
        public List<ColumnType> ColumnTypes { get; } = new List<ColumnType>();
        public List<string> ColumnDescriptions { get; } = new List<string>();
        public int RowCount => rows.Count;

        public void AddColumn(string name, int width, ColumnType type, string description)
        {
            columnNames.Add(name);
            ColumnWidths.Add(width);
            ColumnTypes.Add(type);
            ColumnDescriptions.Add(description);
        }

        public int GetColumnIndex(string name) => columnNames.IndexOf(name);

        /// <summary>
        /// A row of this table's columns; it joins the table with <see cref="AddRow"/>.
        /// </summary>
        public DataRow2 NewRow() => new DataRow2(this, new object[columnNames.Count]);

        public void AddRow(DataRow2 row) => rows.Add(row);

        public DataRow2 GetRow(int i) => rows[i];
    }

    [Serializable]
    public class DataRow2
    {
        private readonly DataTable2 table;

        internal DataRow2(DataTable2 table, object[] items)
        {
            this.table = table;
            ItemArray = items;
        }

        public object[] ItemArray { get; }

        public object this[int column]
        {
            get => ItemArray[column];
            set => ItemArray[column] = value;
        }

        public object this[string column]
        {
            get => ItemArray[table.GetColumnIndex(column)];
            set => ItemArray[table.GetColumnIndex(column)] = value;
        }
    }
}
