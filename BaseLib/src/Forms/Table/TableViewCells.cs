using System.Drawing;
using BaseLib.Graphic;
using BaseLibS.Table;

namespace BaseLib.Forms.Table
{
    public partial class TableView
    {
        /// <summary>
        /// Paints a cell of a column that has its own painter; false for a cell to be shown as
        /// text.
        /// </summary>
        private bool PaintCell(Graphics g, int col, object value, bool selected, int x, int y, int width)
        {
            RenderTableCell render = (model as TableModelImpl)?.GetColumnRender(col);
            if (render == null || value == null) return false;
            render(new CGraphics(g), selected, value, width, x, y);
            return true;
        }
    }
}
