using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BaseLib.Forms.Table;
using BaseLibS.Table;
using BaseLibS.Util;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusLibS.Api.SequenceApi;

namespace PerseusLib.Forms
{
    /// <summary>
    /// Shows a document: one table row per main column with its annotation rows as columns.
    /// </summary>
    public class DocumentControl : DataControlBase
    {
        private readonly TableView tableView = new TableView { Dock = DockStyle.Fill, Margin = new Padding(0) };

        public DocumentControl() => Controls.Add(tableView);

        public override void SetData(IData data) => tableView.TableModel = AnnotationRowTable.Create((IDocumentData)data, null);
    }

    /// <summary>
    /// Shows sequences: one table row per sequence (its name and the sequence) with the annotation
    /// rows as columns.
    /// </summary>
    public class SequenceControl : DataControlBase
    {
        private readonly TableView tableView = new TableView { Dock = DockStyle.Fill, Margin = new Padding(0) };

        public SequenceControl() => Controls.Add(tableView);

        public override void SetData(IData data)
        {
            ISequenceData sdata = (ISequenceData)data;
            tableView.TableModel = AnnotationRowTable.Create(sdata, sdata.Sequences);
        }
    }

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
                foreach (string n in table.CategoryColumnNames) model.AddColumn("C: " + n, 80, ColumnType.Annotation, n);
                foreach (string n in table.NumericColumnNames) model.AddColumn("N: " + n, 80, ColumnType.Numeric, n);
                foreach (string n in table.StringColumnNames) model.AddColumn("T: " + n, 80, ColumnType.Text, n);
                model.GetRowData = row => Enumerable.Range(0, table.CategoryColumnCount)
                    .Select(i => (object)StringUtils.Concat(";", table.GetCategoryColumnEntryAt(i, row) ?? new string[0]))
                    .Concat(Enumerable.Range(0, table.NumericColumnCount).Select(i => (object)table.NumericColumnAt(i, row)))
                    .Concat(Enumerable.Range(0, table.StringColumnCount).Select(i => (object)table.StringColumnAt(i, row))).ToArray();
                Controls.Add(new TableView { Dock = DockStyle.Fill, TableModel = model });
            }
            Controls.Add(new Label { Dock = DockStyle.Top, Height = 40, Text = data.Name + "\n" + data.Description });
        }
    }

    internal static class AnnotationRowTable
    {
        /// <summary>
        /// A table with one row per main column: its name, its text (when given), then one column
        /// per category, numeric, string and multi-numeric annotation row.
        /// </summary>
        internal static ITableModel Create(IDataWithAnnotationRows data, IList<string> texts)
        {
            VirtualDataTable2 table = new VirtualDataTable2(((IData)data).Name, ((IData)data).Description, data.ColumnCount);
            table.AddColumn("Name", 100, ColumnType.Text, "Name");
            if (texts != null) table.AddColumn("Sequence", 300, ColumnType.Text, "Sequence");
            foreach (string n in data.CategoryRowNames) table.AddColumn("C: " + n, 80, ColumnType.Annotation, n);
            foreach (string n in data.NumericRowNames) table.AddColumn("N: " + n, 80, ColumnType.Numeric, n);
            foreach (string n in data.StringRowNames) table.AddColumn("T: " + n, 80, ColumnType.Text, n);
            foreach (string n in data.MultiNumericRowNames) table.AddColumn("M: " + n, 80, ColumnType.MultiNumeric, n);
            table.GetRowData = col =>
            {
                List<object> row = new List<object> { data.ColumnNames[col] };
                if (texts != null) row.Add(col < texts.Count ? texts[col] : "");
                row.AddRange(Enumerable.Range(0, data.CategoryRowCount).Select(r => StringUtils.Concat(";", data.GetCategoryRowEntryAt(r, col) ?? new string[0])));
                row.AddRange(data.NumericRows.Select(r => (object)r[col]));
                row.AddRange(data.StringRows.Select(r => (object)r[col]));
                row.AddRange(data.MultiNumericRows.Select(r => (object)StringUtils.Concat(";", r[col] ?? new double[0])));
                return row.ToArray();
            };
            return table;
        }
    }
}
