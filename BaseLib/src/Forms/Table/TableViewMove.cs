using System;
using System.Collections.Generic;

namespace BaseLib.Forms.Table
{
    public partial class TableView
    {
        /// <summary>
        /// Selects exactly these model rows and scrolls the first of them (in view order) into
        /// sight.
        /// </summary>
        public void SetSelectedRowsAndMove(IList<int> rows)
        {
            SetSelectedRows(rows);
            int first = Array.FindIndex(order, r => selected[r]);
            if (first >= 0) VisibleY = first * RowHeight;
            Invalidate();
        }

        public bool ModelRowIsSelected(int row)
        {
            CheckRowCount();
            return row >= 0 && row < selected.Length && selected[row];
        }
    }
}
