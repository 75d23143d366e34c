using System.Drawing;
using BaseLib.Graphic;
using BaseLibS.Graph;
using BaseLibS.Table;

namespace BaseLib.Forms.Table
{
    public partial class TableView
    {
        /// <summary>
        /// Paints a cell of a column with its own painter, or a colour as a swatch; false for a
        /// cell to be shown as text.
        /// </summary>
        private bool PaintCell(Graphics g, int col, object value, bool selected, int x, int y, int width, int height)
        {
            RenderTableCell render = (model as TableModelImpl)?.GetColumnRender(col);
            if (render != null && value != null)
            {
                render(new CGraphics(g), selected, value, width, x, y);
                return true;
            }
            if (!(value is Color2 color)) return false;
            using (Brush b = new SolidBrush(color.ToColor())) g.FillRectangle(b, x + 3, y + 3, width - 7, height - 7);
            return true;
        }
    }
}
