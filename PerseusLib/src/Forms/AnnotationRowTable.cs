using System.Collections.Generic;
using System.Linq;
using BaseLibS.Table;
using BaseLibS.Util;
using PerseusApi.Generic;

namespace PerseusLib.Forms
{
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
