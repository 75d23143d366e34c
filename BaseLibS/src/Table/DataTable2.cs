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
        private readonly List<(string name, int width, ColumnType type, string description)> columns =
            new List<(string, int, ColumnType, string)>();
        private readonly List<DataRow2> rows = new List<DataRow2>();

        public DataTable2(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }
        public string Description { get; }
        public int RowCount => rows.Count;

        public void AddColumn(string name, int width, ColumnType type, string description) =>
            columns.Add((name, width, type, description));

        public int GetColumnIndex(string name) => columns.FindIndex(c => c.name == name);

        /// <summary>
        /// An empty row of this table's columns; it joins the table with <see cref="AddRow"/>.
        /// </summary>
        public DataRow2 NewRow() => new DataRow2(this, new object[columns.Count]);

        public void AddRow(DataRow2 row) => rows.Add(row);

        public DataRow2 GetRow(int i) => rows[i];
    }

    [Serializable]
    public class DataRow2
    {
        private readonly DataTable2 table;
        private readonly object[] items;

        internal DataRow2(DataTable2 table, object[] items)
        {
            this.table = table;
            this.items = items;
        }

        public object this[string column]
        {
            get => items[table.GetColumnIndex(column)];
            set => items[table.GetColumnIndex(column)] = value;
        }
    }
}
