using System.Drawing;
using System.Windows.Forms;
using BaseLib.Forms.Base;

namespace BaseLib.Forms.Scroll
{
    /// <summary>
    /// A scrollable main view with a row header (left), row footer (right), column header (top) and
    /// column footer (bottom) of fixed sizes; the <see cref="Client"/> draws the main view, the row
    /// header and the column footer.
    /// </summary>
    public class CompoundScrollableControl : UserControl
    {
        private readonly ScrollState scrollState;
        private ICompoundScrollableControlModel client;

        public CompoundScrollableControl()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            scrollState = new ScrollState(this, () => new Size(client?.TotalWidth ?? 0, client?.TotalHeight ?? 0),
                () => new Size(RowHeaderWidth + RowFooterWidth, ColumnHeaderHeight + ColumnFooterHeight));
            scrollState.Scrolled += Invalidate;
        }

        public int RowHeaderWidth { get; set; }
        public int RowFooterWidth { get; set; }
        public int ColumnHeaderHeight { get; set; }
        public int ColumnFooterHeight { get; set; }

        public ICompoundScrollableControlModel Client
        {
            get => client;
            set
            {
                client = value;
                scrollState.Update();
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (client == null) return;
            scrollState.UpdateIfChanged();
            Graphics g = e.Graphics;
            Size view = scrollState.ContentViewSize;
            int x = scrollState.X;
            int y = scrollState.Y;
            g.SetClip(new Rectangle(RowHeaderWidth, ColumnHeaderHeight, view.Width, view.Height));
            g.TranslateTransform(RowHeaderWidth - x, ColumnHeaderHeight - y);
            client.OnPaintMainView(g, x, y, view.Width, view.Height);
            g.ResetTransform();
            g.SetClip(new Rectangle(0, ColumnHeaderHeight, RowHeaderWidth, view.Height));
            g.TranslateTransform(0, ColumnHeaderHeight - y);
            client.OnPaintRowHeaderView(g, y, RowHeaderWidth, view.Height);
            g.ResetTransform();
            g.SetClip(new Rectangle(RowHeaderWidth, ColumnHeaderHeight + view.Height, view.Width, ColumnFooterHeight));
            g.TranslateTransform(RowHeaderWidth - x, ColumnHeaderHeight + view.Height);
            client.OnPaintColumnFooterView(g, x, view.Width, ColumnFooterHeight);
            g.ResetTransform();
            g.ResetClip();
        }

        private MouseEventArgs ToContent(MouseEventArgs e) =>
            new MouseEventArgs(e.Button, e.Clicks, e.X - RowHeaderWidth + scrollState.X, e.Y - ColumnHeaderHeight + scrollState.Y, e.Delta);

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            client?.OnMouseDownMainView(ToContent(e));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            client?.OnMouseMoveMainView(ToContent(e));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            client?.OnMouseUpMainView(ToContent(e));
        }
    }
}
