/*
 * Rebuilds its content on every SetData call. For data with annotation columns it adds a virtual
 * table with the category, numeric and text columns, in that order. It always adds a top label
 * with the data's name and description.
 */
using System.Linq;
using System.Windows.Forms;
using BaseLib.Forms.Table;
using BaseLibS.Table;
using BaseLibS.Util;
using PerseusApi.Generic;

namespace PerseusLib.Forms
{
    /// <summary>
    /// Shows the output of a visualization: its name and description, and its annotation columns
    /// when it has some.
    /// </summary>
    public class VisualizationControl : DataControlBase
    {
        public override void SetData(IData data)
        {
            Controls.Clear();
            if (data is IDataWithAnnotationColumns table)
            {
                VirtualDataTable2 model = new VirtualDataTable2(data.Name, data.Description, table.RowCount);
                // The C:, N: and T: prefixes mark the column kind; the order of added columns must
                // match the order of values that GetRowData returns.
                foreach (string n in table.CategoryColumnNames) model.AddColumn("C: " + n, 80, ColumnType.Annotation, n);
                foreach (string n in table.NumericColumnNames) model.AddColumn("N: " + n, 80, ColumnType.Numeric, n);
                foreach (string n in table.StringColumnNames) model.AddColumn("T: " + n, 80, ColumnType.Text, n);
                // Rows are produced on demand: category entries are joined with ";" and a null
                // entry gives an empty cell, followed by the numeric and then the text values; for
                // example, categories {"a","b"} show as "a;b".
                model.GetRowData = row => Enumerable.Range(0, table.CategoryColumnCount)
                    .Select(i => (object)StringUtils.Concat(";", table.GetCategoryColumnEntryAt(i, row) ?? new string[0]))
                    .Concat(Enumerable.Range(0, table.NumericColumnCount).Select(i => (object)table.NumericColumnAt(i, row)))
                    .Concat(Enumerable.Range(0, table.StringColumnCount).Select(i => (object)table.StringColumnAt(i, row))).ToArray();
                Controls.Add(new TableView { Dock = DockStyle.Fill, TableModel = model });
            }
            // Added last so that it docks first, at the top, and any table fills the rest.
            Controls.Add(new Label { Dock = DockStyle.Top, Height = 40, Text = data.Name + "\n" + data.Description });
        }
    }
}
