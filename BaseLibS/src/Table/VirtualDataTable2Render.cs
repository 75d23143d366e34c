namespace BaseLibS.Table
{
    public partial class VirtualDataTable2
    {
        public void AddColumn(string name, int width, ColumnType type, string description, RenderTableCell render,
            bool persistent)
        {
            if (persistent) persistentColumns.Add(ColumnCount);
            AddColumn(name, width, type, description, render);
        }
    }
}
