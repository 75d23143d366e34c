/*
 * Hosts a drawing client in a double-buffered user control whose scroll bars span the client's
 * total content size. A ScrollState tracks the scroll offsets, and every scroll repaints the
 * control. Painting clips and shifts the Graphics so the client draws in content coordinates, and
 * mouse events are shifted the same way before they reach the client. Setting Client registers
 * this control with the client and refreshes the scroll range. The client can also ask for that
 * refresh through InvalidateOverview from any thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BaseLib.Forms.Base;

namespace BaseLib.Forms.Scroll
{
    /// <summary>
    /// A canvas with scroll bars over the total size of its <see cref="Client"/>, which draws the
    /// content and takes the mouse in content coordinates.
    /// </summary>
    public class SimpleScrollableControl : UserControl, ISimpleScrollableControl
    {
        private readonly ScrollState scrollState;
        private ISimpleScrollableControlModel client;

        public SimpleScrollableControl()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            BackColor = Color.White;
            // The first delegate gives the content size: the client's total size, or 0×0 without a
            // client. The second size is empty here, while TableView passes the size of its row
            // and column headers in that place.
            scrollState = new ScrollState(this, () => new Size(Width1, Height1), () => Size.Empty);
            scrollState.Scrolled += Invalidate;
        }

        public ISimpleScrollableControlModel Client
        {
            get => client;
            set
            {
                client = value;
                // The client is registered before InvalidateOverview reads its total size through
                // the scroll state.
                client?.Register(this);
                InvalidateOverview();
            }
        }

        public int VisibleX { get => scrollState.X; set => scrollState.X = value; }
        public int VisibleY { get => scrollState.Y; set => scrollState.Y = value; }
        public int VisibleWidth => scrollState.ViewSize.Width;
        public int VisibleHeight => scrollState.ViewSize.Height;
        public int Width1 => client?.TotalWidth ?? 0;
        public int Height1 => client?.TotalHeight ?? 0;

        public void InvalidateOverview()
        {
            // Off the UI thread the call is queued with BeginInvoke and runs again on the
            // control's thread.
            if (InvokeRequired)
            {
                BeginInvoke((Action)InvalidateOverview);
                return;
            }
            scrollState.Update();
            Invalidate();
        }

        void ISimpleScrollableControl.Invalidate()
        {
            if (InvokeRequired)
            {
                // Before the window handle exists BeginInvoke cannot queue anything, so an
                // off-thread repaint request is dropped then.
                if (IsHandleCreated) BeginInvoke((Action)(() => Invalidate()));
                return;
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (client == null) return;
            scrollState.UpdateIfChanged();
            Graphics g = e.Graphics;
            // The clip covers only the visible part, without the scroll bars, and the shift is by
            // the offsets: with VisibleX = 100, content x = 150 is drawn at control x = 50.
            g.SetClip(new Rectangle(0, 0, VisibleWidth, VisibleHeight));
            g.TranslateTransform(-VisibleX, -VisibleY);
            client.OnPaint(g, VisibleX, VisibleY, VisibleWidth, VisibleHeight);
            g.ResetTransform();
            g.ResetClip();
        }

        /// <summary>
        /// Control point (10, 20) with offsets (100, 40) becomes content point (110, 60); button,
        /// clicks and wheel delta are kept.
        /// </summary>
        private MouseEventArgs ToContent(MouseEventArgs e) => new MouseEventArgs(e.Button, e.Clicks, e.X + VisibleX, e.Y + VisibleY, e.Delta);

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Taking focus on a press lets the control receive keyboard input afterwards.
            Focus();
            client?.OnMouseDown(ToContent(e));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            client?.OnMouseMove(ToContent(e));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            client?.OnMouseUp(ToContent(e));
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            client?.OnMouseDoubleClick(ToContent(e));
        }
    }
}
