using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using BaseLib.Forms.Base;
using BaseLibS.Table;

namespace BaseLib.Forms.Table
{
    /// <summary>
    /// A virtual grid over an <see cref="ITableModel"/>: column headers (with the column
    /// description as tooltip), the model's annotation rows under them, a row header column, and
    /// the rows, of which only the visible ones are read from the model. A click on a column header
    /// sorts by it (ascending, descending, then back to model order); missing values (empty, NaN)
    /// stay at the end. Selection is kept and reported by model row, whatever the sorting.
    /// </summary>
    public partial class TableView : UserControl
    {
        private readonly ScrollState scrollState;
        private readonly ToolTip toolTip = new ToolTip();
        private ITableModel model;
        private int[] columnX = { 0 };
        private int[] order = new int[0];
        private bool[] selected = new bool[0];
        private int sortColumn = -1;
        private bool sortDescending;
        private int anchorRow = -1;
        private int leadRow = -1;
        private bool dragging;
        private int toolTipColumn = -1;
        private int columnHeaderHeight = 26;
        private int rowHeaderWidth = 70;

        public TableView()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            BackColor = Color.White;
            scrollState = new ScrollState(this, () => new Size(columnX[columnX.Length - 1], RowCount * RowHeight),
                () => new Size(RowHeaderWidth, HeaderHeight));
            scrollState.Scrolled += Invalidate;
        }

        public event EventHandler SelectionChanged;

        public ITableModel TableModel
        {
            get => model;
            set
            {
                model = value;
                int n = value?.ColumnCount ?? 0;
                columnX = new int[n + 1];
                for (int i = 0; i < n; i++) columnX[i + 1] = columnX[i] + value.GetColumnWidth(i);
                sortColumn = -1;
                order = new int[0];
                selected = new bool[0];
                CheckRowCount();
                scrollState.X = 0;
                scrollState.Y = 0;
                scrollState.Update();
                Invalidate();
            }
        }

        public int ColumnHeaderHeight
        {
            get => columnHeaderHeight;
            set
            {
                columnHeaderHeight = value;
                scrollState.Update();
                Invalidate();
            }
        }

        public int RowHeaderWidth
        {
            get => rowHeaderWidth;
            set
            {
                rowHeaderWidth = value;
                scrollState.Update();
                Invalidate();
            }
        }

        /// <summary>
        /// Kept for the designer; the grid has no selection agent.
        /// </summary>
        public bool HasSelectionAgent { get; set; }

        public bool MultiSelect { get; set; } = true;
        public bool Sortable { get; set; } = true;
        public int VisibleX { get => scrollState.X; set => scrollState.X = value; }
        public int VisibleY { get => scrollState.Y; set => scrollState.Y = value; }
        public int RowCount => model?.RowCount ?? 0;
        private int RowHeight => Font.Height + 5;
        private int HeaderHeight => ColumnHeaderHeight + (model?.AnnotationRowsCount ?? 0) * RowHeight;

        /// <summary>
        /// The selected rows as model rows, ascending.
        /// </summary>
        public int[] GetSelectedRows()
        {
            CheckRowCount();
            return Enumerable.Range(0, selected.Length).Where(i => selected[i]).ToArray();
        }

        /// <summary>
        /// Selects exactly these model rows.
        /// </summary>
        public void SetSelectedRows(IList<int> rows)
        {
            CheckRowCount();
            Array.Clear(selected, 0, selected.Length);
            foreach (int row in rows)
                if (row >= 0 && row < selected.Length)
                    selected[row] = true;
            anchorRow = leadRow = -1;
            OnSelectionChanged();
        }

        /// <summary>
        /// The model row shown at a view row.
        /// </summary>
        internal int GetModelRow(int viewRow)
        {
            CheckRowCount();
            return order[viewRow];
        }

        /// <summary>
        /// The text shown in the cell of a view row and a column.
        /// </summary>
        internal string GetCellText(int viewRow, int col) => FormatValue(model.GetEntry(GetModelRow(viewRow), col));

        /// <summary>
        /// A click on a column header: sorts by it ascending, then descending, then not at all.
        /// </summary>
        internal void HeaderClick(int col)
        {
            if (!Sortable) return;
            if (col != sortColumn)
            {
                sortColumn = col;
                sortDescending = false;
            }
            else if (!sortDescending)
            {
                sortDescending = true;
            }
            else
            {
                sortColumn = -1;
            }
            Sort();
            anchorRow = leadRow = -1;
            Invalidate();
        }

        /// <summary>
        /// A click on a view row: selects it alone; with Ctrl adds or removes it; with Shift selects
        /// the rows from the last clicked one to it.
        /// </summary>
        internal void RowClick(int viewRow, Keys modifiers)
        {
            CheckRowCount();
            if (viewRow < 0 || viewRow >= order.Length) return;
            bool ctrl = MultiSelect && (modifiers & Keys.Control) != 0;
            bool shift = MultiSelect && (modifiers & Keys.Shift) != 0 && anchorRow >= 0;
            if (shift)
            {
                if (!ctrl) Array.Clear(selected, 0, selected.Length);
                for (int i = Math.Min(anchorRow, viewRow); i <= Math.Max(anchorRow, viewRow); i++) selected[order[i]] = true;
            }
            else if (ctrl)
            {
                selected[order[viewRow]] = !selected[order[viewRow]];
                anchorRow = viewRow;
            }
            else
            {
                Array.Clear(selected, 0, selected.Length);
                selected[order[viewRow]] = true;
                anchorRow = viewRow;
            }
            leadRow = viewRow;
            OnSelectionChanged();
        }

        private void OnSelectionChanged()
        {
            Invalidate();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Follows a change of the model's row count: sorts again and keeps the selection of the rows
        /// that are still there.
        /// </summary>
        private void CheckRowCount()
        {
            if (order.Length == RowCount) return;
            bool[] s = new bool[RowCount];
            Array.Copy(selected, s, Math.Min(selected.Length, s.Length));
            selected = s;
            Sort();
        }

        private void Sort()
        {
            int n = RowCount;
            if (sortColumn < 0 || sortColumn >= (model?.ColumnCount ?? 0))
            {
                order = Enumerable.Range(0, n).ToArray();
                return;
            }
            object[] keys = new object[n];
            for (int i = 0; i < n; i++) keys[i] = model.GetEntry(i, sortColumn);
            order = Enumerable.Range(0, n).OrderBy(i => keys[i], new EntryComparer(sortDescending)).ToArray();
        }

        private class EntryComparer : IComparer<object>
        {
            private readonly bool descending;

            public EntryComparer(bool descending)
            {
                this.descending = descending;
            }

            public int Compare(object a, object b)
            {
                bool ma = IsMissing(a), mb = IsMissing(b);
                if (ma || mb) return ma == mb ? 0 : ma ? 1 : -1;
                int c = IsNumber(a) && IsNumber(b)
                    ? Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture))
                    : string.Compare(FormatValue(a), FormatValue(b), StringComparison.CurrentCultureIgnoreCase);
                return descending ? -c : c;
            }

            private static bool IsMissing(object x) =>
                x == null || x is string s && s.Length == 0 || x is double d && double.IsNaN(d) || x is float f && float.IsNaN(f);
        }

        private static bool IsNumber(object x) => x is double || x is float || x is int || x is long || x is short || x is decimal;

        private static string FormatValue(object x)
        {
            switch (x)
            {
                case null: return "";
                case string s: return s;
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return x.ToString();
            }
        }

        private int ColumnAt(int contentX)
        {
            if (contentX < 0) return -1;
            for (int i = 0; i < columnX.Length - 1; i++)
                if (contentX < columnX[i + 1])
                    return i;
            return -1;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (model == null) return;
            CheckRowCount();
            scrollState.UpdateIfChanged();
            Graphics g = e.Graphics;
            Size view = scrollState.ViewSize;
            int rowHeight = RowHeight;
            int headerHeight = HeaderHeight;
            int firstRow = VisibleY / rowHeight;
            int lastRow = Math.Min(order.Length - 1, (VisibleY + view.Height - headerHeight) / rowHeight);
            int firstCol = Math.Max(0, ColumnAt(VisibleX));
            int lastCol = ColumnAt(VisibleX + view.Width - RowHeaderWidth);
            if (lastCol < 0) lastCol = model.ColumnCount - 1;
            using (StringFormat cellFormat = new StringFormat(StringFormatFlags.NoWrap) { Trimming = StringTrimming.EllipsisCharacter, LineAlignment = StringAlignment.Center })
            using (StringFormat headerFormat = new StringFormat { Trimming = StringTrimming.EllipsisCharacter, LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Center })
            using (Brush textBrush = new SolidBrush(ForeColor))
            using (Brush selectedBrush = new SolidBrush(SystemColors.Highlight))
            using (Brush selectedTextBrush = new SolidBrush(SystemColors.HighlightText))
            using (Brush headerBrush = new SolidBrush(SystemColors.Control))
            using (Brush annotationBrush = new SolidBrush(Color.FromArgb(255, 250, 235)))
            using (Pen gridPen = new Pen(Color.FromArgb(220, 220, 220)))
            using (Pen headerPen = new Pen(SystemColors.ControlDark))
            {
                // cells
                g.SetClip(new Rectangle(RowHeaderWidth, headerHeight, view.Width - RowHeaderWidth, view.Height - headerHeight));
                for (int r = firstRow; r <= lastRow; r++)
                {
                    int y = headerHeight + r * rowHeight - VisibleY;
                    bool sel = selected[order[r]];
                    if (sel) g.FillRectangle(selectedBrush, RowHeaderWidth, y, view.Width - RowHeaderWidth, rowHeight);
                    for (int c = firstCol; c <= lastCol; c++)
                    {
                        int x = RowHeaderWidth + columnX[c] - VisibleX;
                        int w = columnX[c + 1] - columnX[c];
                        object value = model.GetEntry(order[r], c);
                        cellFormat.Alignment = IsNumber(value) ? StringAlignment.Far : StringAlignment.Near;
                        g.DrawString(FormatValue(value), Font, sel ? selectedTextBrush : textBrush, new RectangleF(x + 2, y, w - 4, rowHeight), cellFormat);
                        g.DrawLine(gridPen, x + w - 1, y, x + w - 1, y + rowHeight - 1);
                    }
                    g.DrawLine(gridPen, RowHeaderWidth, y + rowHeight - 1, view.Width, y + rowHeight - 1);
                }
                // column headers and annotation rows
                g.SetClip(new Rectangle(RowHeaderWidth, 0, view.Width - RowHeaderWidth, headerHeight));
                for (int c = firstCol; c <= lastCol; c++)
                {
                    int x = RowHeaderWidth + columnX[c] - VisibleX;
                    int w = columnX[c + 1] - columnX[c];
                    g.FillRectangle(headerBrush, x, 0, w, ColumnHeaderHeight);
                    g.DrawRectangle(headerPen, x, 0, w - 1, ColumnHeaderHeight - 1);
                    string name = model.GetColumnName(c);
                    if (c == sortColumn) name += sortDescending ? " \u25bc" : " \u25b2";
                    g.DrawString(name, Font, textBrush, new RectangleF(x + 1, 1, w - 2, ColumnHeaderHeight - 2), headerFormat);
                    for (int a = 0; a < model.AnnotationRowsCount; a++)
                    {
                        int y = ColumnHeaderHeight + a * rowHeight;
                        g.FillRectangle(annotationBrush, x, y, w, rowHeight);
                        g.DrawRectangle(gridPen, x, y, w - 1, rowHeight - 1);
                        cellFormat.Alignment = StringAlignment.Near;
                        g.DrawString(FormatValue(model.GetAnnotationRowValue(a, c)), Font, textBrush, new RectangleF(x + 2, y, w - 4, rowHeight), cellFormat);
                    }
                }
                // row headers
                g.SetClip(new Rectangle(0, headerHeight, RowHeaderWidth, view.Height - headerHeight));
                cellFormat.Alignment = StringAlignment.Far;
                for (int r = firstRow; r <= lastRow; r++)
                {
                    int y = headerHeight + r * rowHeight - VisibleY;
                    g.FillRectangle(selected[order[r]] ? selectedBrush : headerBrush, 0, y, RowHeaderWidth, rowHeight);
                    g.DrawRectangle(headerPen, 0, y, RowHeaderWidth - 1, rowHeight - 1);
                    g.DrawString((r + 1).ToString(CultureInfo.InvariantCulture), Font, selected[order[r]] ? selectedTextBrush : textBrush,
                        new RectangleF(2, y, RowHeaderWidth - 6, rowHeight), cellFormat);
                }
                // corner with the annotation row names
                g.SetClip(new Rectangle(0, 0, RowHeaderWidth, headerHeight));
                g.FillRectangle(headerBrush, 0, 0, RowHeaderWidth, headerHeight);
                g.DrawRectangle(headerPen, 0, 0, RowHeaderWidth - 1, ColumnHeaderHeight - 1);
                cellFormat.Alignment = StringAlignment.Near;
                for (int a = 0; a < model.AnnotationRowsCount; a++)
                {
                    int y = ColumnHeaderHeight + a * rowHeight;
                    g.DrawRectangle(headerPen, 0, y, RowHeaderWidth - 1, rowHeight - 1);
                    g.DrawString(model.GetAnnotationRowName(a), Font, textBrush, new RectangleF(2, y, RowHeaderWidth - 4, rowHeight), cellFormat);
                }
                g.ResetClip();
            }
        }

        /// <summary>
        /// The view row under a point of the control, or -1 outside the rows.
        /// </summary>
        private int RowAt(int y)
        {
            if (y < HeaderHeight) return -1;
            int r = (y - HeaderHeight + VisibleY) / RowHeight;
            return r < RowCount ? r : -1;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (model == null || e.X >= scrollState.ViewSize.Width || e.Y >= scrollState.ViewSize.Height) return;
            if (e.Y < ColumnHeaderHeight && e.X >= RowHeaderWidth)
            {
                int col = ColumnAt(e.X - RowHeaderWidth + VisibleX);
                if (col >= 0 && e.Button == MouseButtons.Left) HeaderClick(col);
                return;
            }
            int row = RowAt(e.Y);
            if (row < 0) return;
            if (e.Button == MouseButtons.Left)
            {
                RowClick(row, ModifierKeys);
                dragging = MultiSelect && ModifierKeys == Keys.None;
            }
            else if (!selected[GetModelRow(row)])
            {
                RowClick(row, Keys.None);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (model == null) return;
            if (dragging && e.Button == MouseButtons.Left)
            {
                int y = Math.Max(HeaderHeight, Math.Min(e.Y, scrollState.ViewSize.Height - 1));
                int row = RowAt(y);
                if (row < 0) row = RowCount - 1;
                if (row >= 0 && row != leadRow) RowClick(row, Keys.Shift);
                return;
            }
            int col = e.Y < ColumnHeaderHeight && e.X >= RowHeaderWidth ? ColumnAt(e.X - RowHeaderWidth + VisibleX) : -1;
            if (col == toolTipColumn) return;
            toolTipColumn = col;
            toolTip.SetToolTip(this, col >= 0 ? model.GetColumnDescription(col) : null);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragging = false;
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.PageUp:
                case Keys.PageDown:
                case Keys.Home:
                case Keys.End:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (model == null || RowCount == 0) return;
            if (e.KeyCode == Keys.A && e.Control && MultiSelect)
            {
                SetSelectedRows(Enumerable.Range(0, RowCount).ToArray());
                return;
            }
            int page = Math.Max(1, (scrollState.ViewSize.Height - HeaderHeight) / RowHeight);
            int row;
            switch (e.KeyCode)
            {
                case Keys.Up: row = leadRow - 1; break;
                case Keys.Down: row = leadRow + 1; break;
                case Keys.PageUp: row = leadRow - page; break;
                case Keys.PageDown: row = leadRow + page; break;
                case Keys.Home: row = 0; break;
                case Keys.End: row = RowCount - 1; break;
                default: return;
            }
            row = Math.Max(0, Math.Min(RowCount - 1, row));
            RowClick(row, e.Shift ? Keys.Shift : Keys.None);
            int top = row * RowHeight;
            int height = scrollState.ContentViewSize.Height;
            if (top < VisibleY) VisibleY = top;
            else if (top + RowHeight > VisibleY + height) VisibleY = top + RowHeight - height;
            e.Handled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
