using BaseLibS.Graph;

namespace BaseLibS.Table
{
    /// <summary>
    /// Paints the cell value <paramref name="value"/> into the cell at (x, y) of the given width.
    /// </summary>
    public delegate void RenderTableCell(IGraphics g, bool selected, object value, int width, int x, int y);
}
