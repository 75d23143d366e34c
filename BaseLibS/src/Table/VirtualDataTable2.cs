using System;
using System.Collections.Generic;

namespace BaseLibS.Table
{
    /// <summary>
    /// A table whose rows are made on demand by <see cref="GetRowData"/> (one value per column, in
    /// column order). The last row made is kept, so reading a row cell by cell makes it once.
    /// Persistent columns are read once by <see cref="FillPersistentData"/> and kept; they can be
    /// changed with <see cref="SetEntry"/>.
    /// </summary>
    [Serializable]
    public partial class VirtualDataTable2 : TableModelImpl
    {
        private readonly int rowCount;
        [NonSerialized] private int cachedRow = -1;
        [NonSerialized] private object[] cachedData;
        private readonly List<int> persistentColumns = new List<int>();
        private object[][] persistentData;

        public VirtualDataTable2(string name, string description, int rowCount) : base(name, description)
        {
            this.rowCount = rowCount;
        }

        private Func<int, object[]> getRowData;

        public Func<int, object[]> GetRowData
        {
            get => getRowData;
            set
            {
                getRowData = value;
                cachedData = null;
            }
        }

        public override int RowCount => rowCount;

        public void AddColumn(string name, int width, ColumnType type, string description, bool persistent)
        {
            if (persistent) persistentColumns.Add(ColumnCount);
            AddColumn(name, width, type, description);
        }

        /// <summary>
        /// Takes the values of the persistent columns of every row from <see cref="GetRowData"/>.
        /// </summary>
        public void FillPersistentData()
        {
            persistentData = new object[rowCount][];
            for (int i = 0; i < rowCount; i++)
            {
                object[] data = GetRowData(i);
                persistentData[i] = persistentColumns.ConvertAll(c => data[c]).ToArray();
            }
            cachedData = null;
        }

        public void SetEntry(int row, int col, object value) => persistentData[row][persistentColumns.IndexOf(col)] = value;

        /// <summary>
        /// An empty row of this table's columns, to fill and return from <see cref="GetRowData"/>.
        /// </summary>
        public DataRow2 NewRow() => new DataRow2(this, new object[ColumnCount]);

        public override object GetEntry(int row, int col)
        {
            int p = persistentData == null ? -1 : persistentColumns.IndexOf(col);
            if (p >= 0) return persistentData[row][p];
            if (cachedData == null || cachedRow != row)
            {
                cachedData = GetRowData(row);
                cachedRow = row;
            }
            return col < cachedData.Length ? cachedData[col] : null;
        }
    }
}
