using System.Drawing;
using System.Windows.Forms;

namespace BaseLib.Forms.Scroll
{
    /// <summary>
    /// What a <see cref="CompoundScrollableControl"/> shows: a main view of the total size, a row
    /// header to its left that scrolls with it vertically and a column footer under it that
    /// scrolls with it horizontally. Coordinates are content coordinates.
    /// </summary>
    public interface ICompoundScrollableControlModel
    {
        int TotalWidth { get; }
        int TotalHeight { get; }

        /// <summary>
        /// Draws the visible part (x, y, width, height) of the main view; the graphics is shifted to
        /// content coordinates.
        /// </summary>
        void OnPaintMainView(Graphics g, int x, int y, int width, int height);

        /// <summary>
        /// Draws the row header of the given width over the content rows y to y + height.
        /// </summary>
        void OnPaintRowHeaderView(Graphics g, int y, int width, int height);

        /// <summary>
        /// Draws the column footer of the given height under the content columns x to x + width.
        /// </summary>
        void OnPaintColumnFooterView(Graphics g, int x, int width, int height);

        void OnMouseDownMainView(MouseEventArgs e);
        void OnMouseMoveMainView(MouseEventArgs e);
        void OnMouseUpMainView(MouseEventArgs e);
    }
}
