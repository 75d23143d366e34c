using System.Drawing;
using BaseLib.Forms.Base;

namespace BaseLib.Forms.Scroll
{
    /// <summary>
    /// A scrollable canvas whose content is drawn by its <see cref="Client"/>.
    /// </summary>
    public interface ISimpleScrollableControl : IScrollableControl
    {
        ISimpleScrollableControlModel Client { get; set; }

        /// <summary>
        /// Content coordinates of the top-left visible pixel.
        /// </summary>
        int VisibleX { get; set; }

        int VisibleY { get; set; }

        /// <summary>
        /// Size of the visible part of the content (the control less its scroll bars).
        /// </summary>
        int VisibleWidth { get; }

        int VisibleHeight { get; }

        /// <summary>
        /// Repaints the content; may be called from any thread.
        /// </summary>
        void Invalidate();

        /// <summary>
        /// Screen coordinates of a point given in control (not content) coordinates.
        /// </summary>
        Point PointToScreen(Point p);
    }
}
