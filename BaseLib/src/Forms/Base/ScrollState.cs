using System;
using System.Drawing;
using System.Windows.Forms;

namespace BaseLib.Forms.Base
{
    /// <summary>
    /// The horizontal and vertical scroll bars of a self-painting control. The control's client
    /// area shows a fixed part (e.g. headers; <c>fixedSize</c>) and a window onto content of
    /// <c>contentSize</c>; <see cref="X"/> and <see cref="Y"/> are the scroll offsets into it.
    /// </summary>
    internal sealed class ScrollState
    {
        private readonly Control host;
        private readonly Func<Size> contentSize;
        private readonly Func<Size> fixedSize;
        private readonly HScrollBar hBar = new HScrollBar { Visible = false, SmallChange = 20 };
        private readonly VScrollBar vBar = new VScrollBar { Visible = false, SmallChange = 20 };
        private bool updating;
        private int x, y;
        private Size lastContent = new Size(-1, -1);

        public ScrollState(Control host, Func<Size> contentSize, Func<Size> fixedSize)
        {
            this.host = host;
            this.contentSize = contentSize;
            this.fixedSize = fixedSize;
            host.Controls.Add(hBar);
            host.Controls.Add(vBar);
            hBar.ValueChanged += (s, e) => { if (!updating) SetOffsets(hBar.Value, y); };
            vBar.ValueChanged += (s, e) => { if (!updating) SetOffsets(x, vBar.Value); };
            host.Resize += (s, e) => Update();
            host.MouseWheel += (s, e) =>
            {
                int step = -e.Delta / 120 * 3 * vBar.SmallChange;
                if (Control.ModifierKeys == Keys.Shift) SetOffsets(x + step, y);
                else SetOffsets(x, y + step);
            };
        }

        public event Action Scrolled;

        public int X { get => x; set => SetOffsets(value, y); }
        public int Y { get => y; set => SetOffsets(x, value); }

        /// <summary>
        /// The client area less the visible scroll bars.
        /// </summary>
        public Size ViewSize { get; private set; }

        /// <summary>
        /// The part of <see cref="ViewSize"/> that shows scrolled content.
        /// </summary>
        public Size ContentViewSize
        {
            get
            {
                Size f = fixedSize();
                return new Size(Math.Max(0, ViewSize.Width - f.Width), Math.Max(0, ViewSize.Height - f.Height));
            }
        }

        /// <summary>
        /// Calls <see cref="Update"/> when the content size changed since the last update.
        /// </summary>
        public void UpdateIfChanged()
        {
            if (contentSize() != lastContent) Update();
        }

        /// <summary>
        /// Shows the scroll bars that the content needs and sets their ranges.
        /// </summary>
        public void Update()
        {
            Size c = contentSize();
            lastContent = c;
            Size f = fixedSize();
            Size cs = host.ClientSize;
            bool needH = c.Width > cs.Width - f.Width;
            bool needV = c.Height > cs.Height - f.Height;
            if (needH && !needV) needV = c.Height > cs.Height - f.Height - hBar.Height;
            if (needV && !needH) needH = c.Width > cs.Width - f.Width - vBar.Width;
            ViewSize = new Size(Math.Max(0, cs.Width - (needV ? vBar.Width : 0)), Math.Max(0, cs.Height - (needH ? hBar.Height : 0)));
            Size view = ContentViewSize;
            updating = true;
            hBar.Visible = needH;
            vBar.Visible = needV;
            if (needH)
            {
                hBar.Bounds = new Rectangle(0, cs.Height - hBar.Height, ViewSize.Width, hBar.Height);
                hBar.Maximum = Math.Max(0, c.Width - 1);
                hBar.LargeChange = Math.Max(1, view.Width);
            }
            if (needV)
            {
                vBar.Bounds = new Rectangle(cs.Width - vBar.Width, 0, vBar.Width, ViewSize.Height);
                vBar.Maximum = Math.Max(0, c.Height - 1);
                vBar.LargeChange = Math.Max(1, view.Height);
            }
            updating = false;
            SetOffsets(x, y);
        }

        private void SetOffsets(int newX, int newY)
        {
            Size c = contentSize();
            Size view = ContentViewSize;
            newX = Math.Max(0, Math.Min(newX, c.Width - view.Width));
            newY = Math.Max(0, Math.Min(newY, c.Height - view.Height));
            updating = true;
            if (hBar.Visible && hBar.Value != newX) hBar.Value = newX;
            if (vBar.Visible && vBar.Value != newY) vBar.Value = newY;
            updating = false;
            if (newX == x && newY == y) return;
            x = newX;
            y = newY;
            Scrolled?.Invoke();
        }
    }
}
