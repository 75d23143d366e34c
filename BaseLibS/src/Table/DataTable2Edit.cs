namespace BaseLibS.Table
{
    public partial class DataTable2 : IDataTable
    {
        public void SetEntry(int row, int col, object value) => rows[row][col] = value;

        public void RemoveRow(int row) => rows.RemoveAt(row);

        public void Clear() => rows.Clear();
    }
}
