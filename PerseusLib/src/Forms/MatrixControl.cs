/*
 * Shows matrix data in a table view. SetData builds a virtual table model over the matrix.
 * CreateColumns declares the columns in five groups: main, category, numeric, string and
 * multi-numeric. CreateAnnotationRows adds header rows, starting with a Type row for every column,
 * and GetRowData builds each row's cells on demand. The cell order in GetRowData must match the
 * column order in CreateColumns and CreateTypeRow, because all three walk the groups in the same
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BaseLib.Forms.Table;
using BaseLibS.Num;
using BaseLibS.Table;
using BaseLibS.Util;
using PerseusLibS.Data;
using PerseusLibS.Data.Sequence;
using PerseusLibS.Api.SequenceApi;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusLibS.Api;
using System.ComponentModel;

namespace PerseusLib.Forms
{
	public class MatrixControl : DataControlBase
	{
		private TableView tableView;
		private IContainer components = null;

		public MatrixControl() => InitializeComponent();

		/// <summary>
		/// A data object that is not IMatrixData makes the cast throw InvalidCastException.
		/// </summary>
		public override void SetData(IData data) => tableView.TableModel = CreateMatrixTable((IMatrixData) data);

		private static ITableModel CreateMatrixTable(IMatrixData mdata)
		{
			var table = new VirtualDataTable2(mdata.Name, mdata.Description,
				mdata.RowCount);
			CreateColumns(mdata, table);
			CreateAnnotationRows(mdata, table);
			// Runs once per requested row and reads mdata at that moment; the row count was fixed
			// when the table was created.
			table.GetRowData = row => {
				var result = new List<object>();
				for (int col = 0; col < mdata.ColumnCount; col++) {
					// Main and numeric cells are rounded to 6 significant digits for display, so
					// 3.14159265 becomes 3.14159.
					result.Add(mdata.Values.Get(row, col).RoundSignificantDigits(6));
				}
				for (int col = 0; col < mdata.CategoryColumnCount; col++) {
					// A null entry becomes an empty string; several categories are joined with
					// ";".
					result.Add(StringUtils.Concat(";", mdata.GetCategoryColumnEntryAt(col, row) ?? new string[0]));
				}
				for (int col = 0; col < mdata.NumericColumnCount; col++) {
					result.Add(mdata.NumericColumns[col][row].RoundSignificantDigits(6));
				}
				for (int col = 0; col < mdata.StringColumnCount; col++) {
					result.Add(mdata.StringColumns[col][row]);
				}
				for (int col = 0; col < mdata.MultiNumericColumnCount; col++) {
					result.Add(StringUtils.Concat(";", mdata.MultiNumericColumns[col][row] ?? new double[0]));
				}
				return result.ToArray();
			};
			return table;
		}

		private static void CreateColumns(IMatrixData mdata, TableModelImpl table)
		{
			for (int col = 0; col < mdata.ColumnCount; col++) {
				string header = mdata.ColumnNames[col];
				// If the description list is shorter than the columns, the column name serves as
				// the description.
				string description = col < mdata.ColumnDescriptions.Count ? mdata.ColumnDescriptions[col] : mdata.ColumnNames[col];
				table.AddColumn(header, 60, ColumnType.Numeric, description);
			}
			for (int col = 0; col < mdata.CategoryColumnCount; col++) {
				string description = col < mdata.CategoryColumnDescriptions.Count ? mdata.CategoryColumnDescriptions[col] : mdata.CategoryColumnNames[col];
				// The prefixes C:, N:, T: and M: mark each header's group; every column gets width
				// 60.
				table.AddColumn("C: " + mdata.CategoryColumnNames[col], 60, ColumnType.Annotation, description);
			}
			for (int col = 0; col < mdata.NumericColumnCount; col++) {
				string description = col < mdata.NumericColumnDescriptions.Count ? mdata.NumericColumnDescriptions[col] : mdata.NumericColumnNames[col];
				table.AddColumn("N: " + mdata.NumericColumnNames[col], 60, ColumnType.Numeric, description);
			}
			for (int col = 0; col < mdata.StringColumnCount; col++) {
				string description = col < mdata.StringColumnDescriptions.Count ? mdata.StringColumnDescriptions[col] : mdata.StringColumnNames[col];
				table.AddColumn("T: " + mdata.StringColumnNames[col], 60, ColumnType.Text, description);
			}
			for (int col = 0; col < mdata.MultiNumericColumnCount; col++) {
				string description = col < mdata.MultiNumericColumnDescriptions.Count ? mdata.MultiNumericColumnDescriptions[col] : mdata.MultiNumericColumnNames[col];
				table.AddColumn("M: " + mdata.MultiNumericColumnNames[col], 60, ColumnType.MultiNumeric, description);
			}
		}

		private static void CreateAnnotationRows(IMatrixData mdata, TableModelImpl table)
		{
			CreateTypeRow(mdata, table);
			for (int row = 0; row < mdata.CategoryRowCount; row++) {
				var tableRow = table.NewAnnotationRow();
				// Category and numeric annotation rows fill only the main-column cells; the other
				// groups' cells keep what NewAnnotationRow gave them.
				for (int col = 0; col < mdata.ColumnCount; col++) {
					tableRow[col] = StringUtils.Concat(";", mdata.GetCategoryRowEntryAt(row, col) ?? new string[0]);
				}
				table.AddAnnotationRow(tableRow, mdata.CategoryRowNames[row], mdata.CategoryRowDescriptions[row]);
			}
			for (int row = 0; row < mdata.NumericRowCount; row++) {
				var tableRow = table.NewAnnotationRow();
				for (int col = 0; col < mdata.ColumnCount; col++) {
					// Numeric annotation values use default double formatting and are not rounded
					// like the cells.
					tableRow[col] = "" + mdata.NumericRows[row][col];
				}
				table.AddAnnotationRow(tableRow, mdata.NumericRowNames[row], mdata.NumericRowDescriptions[row]);
			}
		}

		private static void CreateTypeRow(IMatrixData mdata, TableModelImpl table)
		{
			var typeRow = table.NewAnnotationRow();
			// The count runs across all groups. With 3 main and 2 category columns, cells 0 to 2
			// hold "Main" and cells 3 to 4 hold "Category".
			int count = 0;
			for (int col = 0; col < mdata.ColumnCount; col++) {
				typeRow[count++] = "Main";
			}
			for (int col = 0; col < mdata.CategoryColumnCount; col++) {
				typeRow[count++] = "Category";
			}
			for (int col = 0; col < mdata.NumericColumnCount; col++) {
				typeRow[count++] = "Numeric";
			}
			for (int col = 0; col < mdata.StringColumnCount; col++) {
				typeRow[count++] = "Text";
			}
			for (int col = 0; col < mdata.MultiNumericColumnCount; col++) {
				typeRow[count++] = "Multi-numeric";
			}
			table.AddAnnotationRow(typeRow, "Type", "Type of the column.");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			tableView = new TableView();
			SuspendLayout();
			tableView.ColumnHeaderHeight = 42;
			tableView.Dock = DockStyle.Fill;
			tableView.HasSelectionAgent = false;
			tableView.Location = new Point(0, 0);
			tableView.Margin = new Padding(0);
			tableView.MultiSelect = true;
			tableView.Name = "tableView";
			tableView.RowHeaderWidth = 70;
			tableView.Size = new Size(436, 403);
			tableView.Sortable = true;
			tableView.TabIndex = 7;
			tableView.TableModel = null;
			tableView.VisibleX = 0;
			tableView.VisibleY = 0;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(tableView);
			Name = "MatrixControl";
			Size = new Size(436, 403);
			ResumeLayout(false);
		}
	}
}
