/*
 * Lets the user choose what the 3-D view shows and hands it the numbers. Changing the kind refills
 * the three axis lists, and any change of axis selection calls UpdatePlot, which reads the values,
 * sets the view's coordinates and labels, then repaints. In column mode each list holds the main
 * column names followed by the numeric column names; in row mode it has one entry per row.
 */
using System.Linq;
using System.Windows.Forms;
using PerseusApi.Matrix;

namespace PluginBase2.Scatter3D {
	/// <summary>
	/// The 3-D view with the choice of x, y and z: three main or numeric columns (a point per
	/// row) or three rows (a point per main column).
	/// </summary>
	public class ScatterPlot3DControl : UserControl {
		private readonly IMatrixData mdata;
		private readonly ComboBox kind = NewChoice("Columns", "Rows");
		private readonly ComboBox[] axes = { NewChoice(), NewChoice(), NewChoice() };
		internal readonly ScatterPlot3DView view = new ScatterPlot3DView { Dock = DockStyle.Fill };

		public ScatterPlot3DControl(IMatrixData mdata) {
			this.mdata = mdata;
			FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			top.Controls.Add(kind);
			string[] names = { "x", "y", "z" };
			for (int i = 0; i < 3; i++) {
				top.Controls.Add(new Label { Text = names[i], AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
				top.Controls.Add(axes[i]);
				axes[i].SelectedIndexChanged += (s, e) => UpdatePlot();
			}
			Controls.Add(view);
			Controls.Add(top);
			kind.SelectedIndexChanged += (s, e) => FillChoices();
			// The handler is attached before this assignment, so the assignment fills the axis
			// lists and draws the first plot.
			kind.SelectedIndex = 0;
		}

		private static ComboBox NewChoice(params string[] items) {
			ComboBox c = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
			c.Items.AddRange(items);
			return c;
		}

		private bool Rows => kind.SelectedIndex == 1;

		/// <summary>
		/// Rows are named by the first string column, else by their number.
		/// </summary>
		private string RowName(int row) => mdata.StringColumnCount > 0 ? mdata.StringColumns[0][row] : "Row " + (row + 1);

		private void FillChoices() {
			string[] items = Rows
				? Enumerable.Range(0, mdata.RowCount).Select(RowName).ToArray()
				: mdata.ColumnNames.Concat(mdata.NumericColumnNames).ToArray();
			for (int i = 0; i < 3; i++) {
				axes[i].Items.Clear();
				axes[i].Items.AddRange(items);
				// Defaults x, y and z to the first three entries. With only two entries z repeats
				// the second, because Min(2, 1) = 1.
				axes[i].SelectedIndex = items.Length == 0 ? -1 : System.Math.Min(i, items.Length - 1);
			}
			UpdatePlot();
		}

		private double[] Values(int index) {
			if (Rows) {
				return Enumerable.Range(0, mdata.ColumnCount).Select(j => mdata.Values.Get(index, j)).ToArray();
			}
			// Indices past the main columns address numeric columns: with 4 main columns, index 5
			// reads NumericColumns[1].
			return index < mdata.ColumnCount
				? mdata.Values.GetColumn(index).ToArray()
				: mdata.NumericColumns[index - mdata.ColumnCount];
		}

		private void UpdatePlot() {
			// With any axis unselected the view gets no X, so it draws no points.
			if (axes.Any(a => a.SelectedIndex < 0)) {
				view.X = null;
				view.Invalidate();
				return;
			}
			view.X = Values(axes[0].SelectedIndex);
			view.Y = Values(axes[1].SelectedIndex);
			view.Z = Values(axes[2].SelectedIndex);
			view.XLabel = (string) axes[0].SelectedItem;
			view.YLabel = (string) axes[1].SelectedItem;
			view.ZLabel = (string) axes[2].SelectedItem;
			// In row mode each point is a main column, so it is labelled with that column's name.
			view.GetLabel = Rows ? i => mdata.ColumnNames[i] : (System.Func<int, string>) (i => null);
			view.Invalidate();
		}
	}
}
