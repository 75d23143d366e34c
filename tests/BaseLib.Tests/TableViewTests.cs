/*
 * Builds a four-row table model with a numeric column X that holds a NaN and a text column Id,
 * then checks that a TableView sorts on a header click and reports selections as model rows.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BaseLib.Forms.Table;
using BaseLibS.Table;
using Xunit;

namespace BaseLib.Tests
{
    public class TableViewTests
    {
        private static VirtualDataTable2 CreateTable()
        {
            double[] x = { 3, double.NaN, 1, 2 };
            string[] id = { "c", "n", "a", "b" };
            VirtualDataTable2 table = new VirtualDataTable2("t", "", 4) { GetRowData = row => new object[] { x[row], id[row] } };
            table.AddColumn("X", 60, ColumnType.Numeric, "the x");
            table.AddColumn("Id", 60, ColumnType.Text, "the id");
            object[] type = table.NewAnnotationRow();
            type[0] = "Main";
            type[1] = "Text";
            table.AddAnnotationRow(type, "Type", "Type of the column.");
            return table;
        }

        [Fact]
        public void ShowsModelRowsAndSelectsModelRowsAfterSorting()
        {
            using (TableView view = new TableView { Size = new Size(300, 200), TableModel = CreateTable() })
            {
                // Before any sort, view row r shows model row r.
                Assert.Equal(new[] { "3", "NaN", "1", "2" }, new[] { 0, 1, 2, 3 }.Select(r => view.GetCellText(r, 0)));
                // Ascending on X gives 1, 2, 3 with NaN last, so the Ids read a, b, c, n; the
                // second click sorts descending (3, 2, 1) and NaN stays last.
                view.HeaderClick(0);
                Assert.Equal(new[] { "a", "b", "c", "n" }, new[] { 0, 1, 2, 3 }.Select(r => view.GetCellText(r, 1)));
                view.HeaderClick(0);
                Assert.Equal(new[] { "c", "b", "a", "n" }, new[] { 0, 1, 2, 3 }.Select(r => view.GetCellText(r, 1)));
                int changes = 0;
                view.SelectionChanged += (s, e) => changes++;
                view.RowClick(0, Keys.None);
                view.RowClick(2, Keys.Shift);
                // View rows 0 to 2 show c, b, a, which are model rows 0, 3 and 2, returned in
                // ascending order.
                Assert.Equal(new[] { 0, 2, 3 }, view.GetSelectedRows());
                view.RowClick(1, Keys.Control);
                // Control-clicking view row 1 (b, model row 3) drops it; the three clicks raised
                // SelectionChanged three times.
                Assert.Equal(new[] { 0, 2 }, view.GetSelectedRows());
                Assert.Equal(3, changes);
                using (Bitmap b = new Bitmap(300, 200))
                {
                    view.DrawToBitmap(b, new Rectangle(0, 0, 300, 200));
                }
            }
        }
    }
}
