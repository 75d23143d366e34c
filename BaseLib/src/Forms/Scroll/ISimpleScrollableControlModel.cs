using System.Drawing;
using System.Windows.Forms;

namespace BaseLib.Forms.Scroll
{
    /// <summary>
    /// What a <see cref="SimpleScrollableControl"/> shows: the client draws its content and takes the
    /// mouse. All coordinates are content coordinates (the control adds its scroll offsets).
    /// </summary>
    public interface ISimpleScrollableControlModel
    {
        /// <summary>
        /// Called when the client is put into a control; the client keeps it to repaint and to read
        /// the visible part.
        /// </summary>
        void Register(ISimpleScrollableControl control);

        /// <summary>
        /// Total size of the content; the control scrolls over it.
        /// </summary>
        int TotalWidth { get; }

        int TotalHeight { get; }

        /// <summary>
        /// Draws the content. The graphics is shifted so that content coordinates can be used; the
        /// rectangle (x, y, width, height) is the visible part, which is all that needs drawing.
        /// </summary>
        void OnPaint(Graphics g, int x, int y, int width, int height);

        void OnMouseDown(MouseEventArgs e);

        /// <summary>
        /// The mouse moved, with or without a button held (<see cref="MouseEventArgs.Button"/>).
        /// </summary>
        void OnMouseMove(MouseEventArgs e);

        void OnMouseUp(MouseEventArgs e);

        void OnMouseDoubleClick(MouseEventArgs e);
    }
}
