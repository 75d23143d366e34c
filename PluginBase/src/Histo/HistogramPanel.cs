using System;
using System.Drawing;
using System.Windows.Forms;
using BaseLib.Forms.Scroll;
using BaseLib.Graphic;
using BaseLibS.Graph;

namespace PluginBase.Histo {
	/// <summary>
	/// Draws one histogram per selected column, ColumnCount of them in a row. All histograms share
	/// the bins: nbins of equal width over [minVal, maxVal]. Bars are stacked by colour group (see
	/// <see cref="Histo.HistogramControl.GetAllColors"/>) and the selected points are drawn over them
	/// in the selection colours.
	/// </summary>
	internal class HistogramPanel : ISimpleScrollableControlModel {
		private const int margin = 12;
		private const int cellMargin = 36;
		private const int left = 30;
		private const int top = 16;
		internal int nbins = 20;
		internal double minVal, maxVal;
		private HistogramResult result;
		private int[] selection = new int[0];
		private Tuple<Color2, Color2>[] colors = new Tuple<Color2, Color2>[0];
		private int[][,] fillings;
		private int[][] selectedFillings;
		private int maxCount;
		private int columnCount = 1;

		public HistogramControl HistogramControl { private get; set; }
		public int PlotWidth { get; set; } = 300;
		public int PlotHeight { get; set; } = 200;

		public int ColumnCount {
			get => columnCount;
			set => columnCount = Math.Max(1, value);
		}

		/// <summary>
		/// The rows of the grid; none before <see cref="Init"/>.
		/// </summary>
		public int RowCount => result == null ? 0 : (result.HistCount + ColumnCount - 1) / ColumnCount;

		public int[] Selection {
			set {
				selection = value ?? new int[0];
				FillSelectedBins();
			}
		}

		public void Init(HistogramResult histogramResult) {
			result = histogramResult;
			ColumnCount = Math.Min(result.HistCount, 3);
			minVal = double.MaxValue;
			maxVal = double.MinValue;
			for (int i = 0; i < result.HistCount; i++) {
				foreach (double v in result.GetValuesInColumn(i)) {
					if (double.IsNaN(v) || double.IsInfinity(v)) {
						continue;
					}
					minVal = Math.Min(minVal, v);
					maxVal = Math.Max(maxVal, v);
				}
			}
			if (minVal > maxVal) {
				minVal = 0;
				maxVal = 1;
			}
			if (minVal == maxVal) {
				minVal -= 0.5;
				maxVal += 0.5;
			}
			ResetMinMax();
			FillSelectedBins();
		}

		/// <summary>
		/// The bin of a value, or -1 outside [minVal, maxVal] (the maximum goes into the last bin).
		/// </summary>
		private int GetBin(double v) {
			if (double.IsNaN(v) || v < minVal || v > maxVal) {
				return -1;
			}
			return Math.Min(nbins - 1, (int) ((v - minVal) / (maxVal - minVal) * nbins));
		}

		/// <summary>
		/// Counts the points of each colour group in each bin, for every histogram.
		/// </summary>
		public void FillBins() {
			colors = HistogramControl.GetAllColors(out int[][] rowInds);
			fillings = new int[result.HistCount][,];
			for (int i = 0; i < fillings.Length; i++) {
				fillings[i] = new int[colors.Length, nbins];
				for (int j = 0; j < colors.Length; j++) {
					foreach (int row in rowInds[j]) {
						int bin = GetBin(result.GetValue(i, row));
						if (bin >= 0) {
							fillings[i][j, bin]++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Counts the selected points (or, when the control shows the imputation, the imputed ones)
		/// in each bin.
		/// </summary>
		public void FillSelectedBins() {
			if (result == null) {
				return;
			}
			int[][] imputed = HistogramControl.ShowImputation ? result.GetImputed() : null;
			selectedFillings = new int[result.HistCount][];
			for (int i = 0; i < selectedFillings.Length; i++) {
				selectedFillings[i] = new int[nbins];
				foreach (int row in imputed == null ? selection : imputed[i]) {
					int bin = GetBin(result.GetValue(i, row));
					if (bin >= 0) {
						selectedFillings[i][bin]++;
					}
				}
			}
		}

		/// <summary>
		/// Bins the values anew and sets the height of the count axis from the fullest bin.
		/// </summary>
		public void ResetMinMax() {
			FillBins();
			maxCount = 1;
			foreach (int[,] f in fillings) {
				for (int bin = 0; bin < nbins; bin++) {
					int sum = 0;
					for (int j = 0; j < colors.Length; j++) {
						sum += f[j, bin];
					}
					maxCount = Math.Max(maxCount, sum);
				}
			}
		}

		/// <summary>
		/// [colour group, bin] counts of one histogram.
		/// </summary>
		public int[,] GetFillings(int hist) {
			return fillings[hist];
		}

		/// <summary>
		/// The centre of a bin.
		/// </summary>
		public double GetXValue(int bin) {
			return minVal + (bin + 0.5) * (maxVal - minVal) / nbins;
		}

		public void Register(ISimpleScrollableControl control) { }

		public int TotalWidth => 2 * margin + ColumnCount * (PlotWidth + cellMargin);
		public int TotalHeight => 2 * margin + RowCount * (PlotHeight + cellMargin);

		/// <summary>
		/// The height in pixels of a bar of the given count.
		/// </summary>
		private int Scale(int count) {
			if (HistogramControl.Logarithmic) {
				return (int) Math.Round(PlotHeight * Math.Log(1 + count) / Math.Log(1 + maxCount));
			}
			return (int) Math.Round(PlotHeight * count / (double) maxCount);
		}

		public void OnPaint(Graphics g, int x, int y, int width, int height) {
			if (fillings == null || fillings[0].GetLength(1) != nbins) {
				ResetMinMax();
			}
			g.Clear(Color.White);
			Font font = SystemFonts.DefaultFont;
			for (int i = 0; i < result.HistCount; i++) {
				int x0 = margin + i % ColumnCount * (PlotWidth + cellMargin) + left;
				int y0 = margin + i / ColumnCount * (PlotHeight + cellMargin) + top;
				g.DrawString(result.GetName(i), font, Brushes.Black, x0, y0 - top);
				for (int bin = 0; bin < nbins; bin++) {
					int bx = x0 + bin * PlotWidth / nbins;
					int bw = Math.Max(1, x0 + (bin + 1) * PlotWidth / nbins - bx);
					int sum = 0;
					for (int j = 0; j < colors.Length; j++) {
						int h0 = Scale(sum);
						sum += fillings[i][j, bin];
						DrawBar(g, bx, y0, bw, h0, Scale(sum), colors[j].Item1, colors[j].Item2);
					}
					int s = selectedFillings[i][bin];
					if (s > 0) {
						DrawBar(g, bx, y0, bw, 0, Scale(s), result.selectionFillColor, result.selectionBorderColor);
					}
				}
				g.DrawRectangle(Pens.Black, x0, y0, PlotWidth, PlotHeight);
				g.DrawString(maxCount.ToString(), font, Brushes.Black, x0 - left, y0);
				g.DrawString("0", font, Brushes.Black, x0 - left, y0 + PlotHeight - font.Height);
				g.DrawString(minVal.ToString("G4"), font, Brushes.Black, x0, y0 + PlotHeight + 2);
				string maxText = maxVal.ToString("G4");
				g.DrawString(maxText, font, Brushes.Black, x0 + PlotWidth - g.MeasureString(maxText, font).Width,
					y0 + PlotHeight + 2);
			}
		}

		/// <summary>
		/// Fills the part of a bar between the heights h0 and h1 above the bottom of the plot.
		/// </summary>
		private void DrawBar(Graphics g, int bx, int y0, int bw, int h0, int h1, Color2 fill, Color2 border) {
			if (h1 <= h0) {
				return;
			}
			int top1 = y0 + PlotHeight - h1;
			using (Brush b = new SolidBrush(fill.ToColor())) {
				g.FillRectangle(b, bx, top1, bw, h1 - h0);
			}
			using (Pen p = new Pen(border.ToColor())) {
				g.DrawRectangle(p, bx, top1, bw, h1 - h0);
			}
		}

		public void OnMouseDown(MouseEventArgs e) { }
		public void OnMouseMove(MouseEventArgs e) { }
		public void OnMouseUp(MouseEventArgs e) { }
		public void OnMouseDoubleClick(MouseEventArgs e) { }
	}
}
