using System;
using System.Collections.Generic;

namespace BaseLibS.Table
{
    /// <summary>
    /// An in-memory table of named, typed columns and rows of objects.
    /// </summary>
    [Serializable]
    public partial class DataTable2 : TableModelImpl
    {
        private readonly List<DataRow2> rows = new List<DataRow2>();

        public DataTable2(string name, string description) : base(name, description)
        {
        }

        public override int RowCount => rows.Count;

        public override object GetEntry(int row, int col) => rows[row].ItemArray[col];

        /// <summary>
        /// An empty row of this table's columns; it joins the table with <see cref="AddRow"/>.
        /// </summary>
        public DataRow2 NewRow() => new DataRow2(this, new object[ColumnCount]);

        public void AddRow(DataRow2 row) => rows.Add(row);

        public DataRow2 GetRow(int i) => rows[i];
    }

    [Serializable]
    public class DataRow2
    {
        private readonly TableModelImpl table;

        internal DataRow2(TableModelImpl table, object[] items)
        {
            this.table = table;
            ItemArray = items;
        }

        /// <summary>
        /// The cells in column order.
        /// </summary>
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
