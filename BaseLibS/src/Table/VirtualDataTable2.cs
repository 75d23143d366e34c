using System;

namespace BaseLibS.Table
{
    /// <summary>
    /// A table whose rows are made on demand by <see cref="GetRowData"/> (one value per column, in
    /// column order). The last row made is kept, so reading a row cell by cell makes it once.
    /// </summary>
    [Serializable]
    public class VirtualDataTable2 : TableModelImpl
    {
        private readonly int rowCount;
        [NonSerialized] private int cachedRow = -1;
        [NonSerialized] private object[] cachedData;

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

        public override object GetEntry(int row, int col)
        {
            if (cachedData == null || cachedRow != row)
            {
                cachedData = GetRowData(row);
                cachedRow = row;
            }
            return col < cachedData.Length ? cachedData[col] : null;
        }
    }
}
