/*
 * Paints the plane and turns left-button mouse gestures into selection changes. A press stores
 * dragStart, and each move updates dragEnd and repaints the dashed rectangle. The release chooses
 * between a click and a rectangle selection, clears dragStart and raises the view's
 * SelectionChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PluginBase.Scatter
{
    /// <summary>
    /// The window part of a <see cref="ScatterPlotView"/>: paints its <see cref="scatterPlotPlane"/>
    /// and selects points with the mouse (a click selects the nearest point, a drag the points in
    /// the rectangle; with Ctrl they are added).
    /// </summary>
    public class ScatterPlotWf : Control
    {
        public readonly ScatterPlotPlane scatterPlotPlane;
        private readonly ScatterPlotView view;
        private Point? dragStart;
        private Point dragEnd;

        public ScatterPlotWf(ScatterPlotView view)
        {
            this.view = view;
            scatterPlotPlane = new ScatterPlotPlane(view);
            // Double buffering keeps the frequent repaints during a drag from flickering.
            // ResizeRedraw repaints the whole control on resize, because the pixel scale depends
            // on its size.
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            scatterPlotPlane.Paint(e.Graphics, Width, Height);
            if (dragStart.HasValue)
            {
                using (Pen p = new Pen(Color.Gray) {DashStyle = System.Drawing.Drawing2D.DashStyle.Dash})
                    e.Graphics.DrawRectangle(p, DragRectangle());
            }
        }

        /// <summary>
        /// The corners are normalised so that dragging up or to the left still gives a positive
        /// width and height.
        /// </summary>
        private Rectangle DragRectangle() =>
            Rectangle.FromLTRB(Math.Min(dragStart.Value.X, dragEnd.X), Math.Min(dragStart.Value.Y, dragEnd.Y),
                Math.Max(dragStart.Value.X, dragEnd.X), Math.Max(dragStart.Value.Y, dragEnd.Y));

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            dragStart = e.Location;
            dragEnd = e.Location;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!dragStart.HasValue) return;
            dragEnd = e.Location;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!dragStart.HasValue) return;
            dragEnd = e.Location;
            Rectangle r = DragRectangle();
            bool add = (ModifierKeys & Keys.Control) != 0;
            // A release less than 3 pixels from the press in both directions counts as a click and
            // picks the point within 6 pixels. Clicking empty space gives -1, which clears the
            // selection unless Ctrl is held.
            if (r.Width < 3 && r.Height < 3)
                scatterPlotPlane.Toggle(scatterPlotPlane.PointAt(e.X, e.Y, Width, Height), add);
            else
                scatterPlotPlane.Select(r, add, Width, Height);
            dragStart = null;
            Invalidate();
            // The event is raised after every release, even when the selection did not change.
            view.OnSelectionChanged();
        }
    }
}
