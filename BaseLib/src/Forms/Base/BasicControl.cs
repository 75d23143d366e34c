/*
 * Shows a BasicView inside a Windows Forms control. Each paint gives the view a CGraphics over the
 * paint surface and the control's current size. Each mouse event becomes a BasicMouseEventArgs
 * with the point and that same size. The view is set through CreateControl and must be present
 * before the first paint or mouse event.
 */
using System.Windows.Forms;
using BaseLib.Graphic;
using BaseLibS.Graph;
using BaseLibS.Graph.Base;

namespace BaseLib.Forms.Base
{
    /// <summary>
    /// A Windows Forms control that shows a <see cref="BasicView"/>: it paints the view over its
    /// whole client area and passes the mouse on.
    /// </summary>
    public class BasicControl : Control
    {
        private BasicView view;

        public static BasicControl CreateControl(BasicView view)
        {
            return new BasicControl { view = view, Dock = DockStyle.Fill };
        }

        public BasicControl()
        {
            DoubleBuffered = true;
            // The view draws at Width × Height, so the whole control is repainted on every resize.
            ResizeRedraw = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            view.OnPaint(new CGraphics(e.Graphics), Width, Height);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Moving with any button held counts as a drag; moving with no button is a plain move.
            if (e.Button == MouseButtons.None) view.OnMouseMoved(Args(e));
            else view.OnMouseDragged(Args(e));
        }

        protected override void OnMouseClick(MouseEventArgs e) => view.OnMouseClick(Args(e));

        protected override void OnMouseDown(MouseEventArgs e) => view.OnMouseIsDown(Args(e));

        protected override void OnMouseUp(MouseEventArgs e) => view.OnMouseIsUp(Args(e));

        private BasicMouseEventArgs Args(MouseEventArgs e) => new BasicMouseEventArgs(e.X, e.Y, Width, Height);
    }
}
