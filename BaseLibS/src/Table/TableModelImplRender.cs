using System.Collections.Generic;

namespace BaseLibS.Table
{
    public abstract partial class TableModelImpl
    {
        private readonly Dictionary<int, RenderTableCell> renders = new Dictionary<int, RenderTableCell>();

        /// <summary>
        /// Adds a column whose cells are painted by <paramref name="render"/>.
        /// </summary>
        public void AddColumn(string name, int width, ColumnType type, string description, RenderTableCell render)
        {
            if (render != null) renders[ColumnCount] = render;
            AddColumn(name, width, type, description);
        }

        /// <summary>
        /// The painter of the column, or null for a column shown as text.
        /// </summary>
        public RenderTableCell GetColumnRender(int col) => renders.TryGetValue(col, out RenderTableCell r) ? r : null;
    }
}
