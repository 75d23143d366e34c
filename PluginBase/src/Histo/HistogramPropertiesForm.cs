/*
 * A small fixed-size dialog that stacks five labelled inputs in rows 28 pixels apart. Width,
 * height and bin count use spinners limited to 1 to 10000, and minimum and maximum use free text
 * boxes. OK and Cancel set DialogResult, and they are also the accept and cancel buttons, so Enter
 * and Escape close the dialog too. The caller reads the chosen values back through the properties
 * after the dialog closes; min and max are parsed again on every read.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace PluginBase.Histo {
	/// <summary>
	/// Asks for the size of each histogram, the range of the bins and their number. A minimum or
	/// maximum that is not a number comes back as NaN.
	/// </summary>
	internal class HistogramPropertiesForm : Form {
		private readonly NumericUpDown widthBox, heightBox, nbinsBox;
		private readonly TextBox minBox, maxBox;

		public HistogramPropertiesForm(int width, int height, double min, double max, int nbins) {
			Text = "Histogram properties";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(260, 186);
			widthBox = AddUpDown("Width", 0, width);
			heightBox = AddUpDown("Height", 1, height);
			minBox = AddTextBox("Min", 2, min);
			maxBox = AddTextBox("Max", 3, max);
			nbinsBox = AddUpDown("Number of bins", 4, nbins);
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(96, 156), Size = new Size(75, 23) };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(177, 156), Size = new Size(75, 23) };
			Controls.AddRange(new Control[] { ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		private void AddLabel(string text, int row) {
			Controls.Add(new Label { Text = text, Location = new Point(8, 11 + row * 28), Size = new Size(110, 20) });
		}

		private NumericUpDown AddUpDown(string text, int row, int value) {
			AddLabel(text, row);
			// The start value is clamped into 1..10000 first because NumericUpDown rejects a Value
			// outside its Minimum and Maximum; for example, nbins 0 shows as 1.
			NumericUpDown box = new NumericUpDown { Minimum = 1, Maximum = 10000, Value = Math.Max(1, Math.Min(10000, value)), Location = new Point(120, 8 + row * 28), Width = 132 };
			Controls.Add(box);
			return box;
		}

		private TextBox AddTextBox(string text, int row, double value) {
			AddLabel(text, row);
			// Invariant culture keeps the text readable by Parse below whatever the user's locale,
			// so 0.5 shows as "0.5" and not "0,5".
			TextBox box = new TextBox { Text = value.ToString(CultureInfo.InvariantCulture), Location = new Point(120, 8 + row * 28), Width = 132 };
			Controls.Add(box);
			return box;
		}

		private static double Parse(TextBox box) {
			// NumberStyles.Float accepts a sign, a decimal point, an exponent and surrounding
			// spaces but no group separators, so "1e3" gives 1000 and "1,000" gives NaN.
			return double.TryParse(box.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double x) ? x : double.NaN;
		}

		/// <summary>
		/// The spinners hold decimals within 1..10000, so these int casts cannot overflow.
		/// </summary>
		public int HistogramWidth => (int) widthBox.Value;
		public int HistogramHeight => (int) heightBox.Value;
		public double Min => Parse(minBox);
		public double Max => Parse(maxBox);
		public int Nbins => (int) nbinsBox.Value;
	}
}
