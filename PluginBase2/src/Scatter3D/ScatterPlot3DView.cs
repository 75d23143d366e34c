/*
 * Callers set the public arrays, labels and per-point callbacks, then invalidate the view. OnPaint
 * pads each axis range with Range, maps values to -1..1 with Scaled, rotates them with Turn and
 * projects them with ToScreen. A left-button drag changes yaw and pitch and repaints.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BaseLib.Graphic;
using BaseLibS.Graph;
using BaseLibS.Symbol;

namespace PluginBase2.Scatter3D {
	/// <summary>
	/// Points at (x, y, z) turned by a rotation that the mouse drags and drawn in parallel
	/// projection, the farthest first, inside the box of the data ranges. With Dimensions 1 the
	/// points lie on the x axis and the plot does not turn.
	/// </summary>
	public class ScatterPlot3DView : UserControl {
		/// <summary>
		/// The point count comes from X. Y and Z are read at the same indices for each dimension in
		/// use.
		/// </summary>
		public double[] X, Y, Z;
		public string XLabel = "", YLabel = "", ZLabel = "";
		public int Dimensions = 3;
		public Func<int, Color2> GetColor = i => Color2.DarkGray;
		public Func<int, int> GetSize = i => 6;
		public Func<int, int> GetSymbol = i => 1;

		/// <summary>
		/// The text drawn beside point i, or null for none.
		/// </summary>
		public Func<int, string> GetLabel = i => null;

		private double yaw = 0.6, pitch = 0.4;
		private Point dragStart;

		public ScatterPlot3DView() {
			DoubleBuffered = true;
			BackColor = Color.White;
			MouseDown += (s, e) => dragStart = e.Location;
			MouseMove += (s, e) => {
				if (e.Button != MouseButtons.Left || Dimensions < 3) {
					return;
				}
				// A 100-pixel drag turns the plot by one radian.
				yaw += (e.X - dragStart.X) * 0.01;
				pitch += (e.Y - dragStart.Y) * 0.01;
				dragStart = e.Location;
				Invalidate();
			};
			Resize += (s, e) => Invalidate();
		}

		/// <summary>
		/// Only finite values count; with none the range is 0..1. Each side gets 5% padding, or 0.5
		/// when all values are equal: 2..12 becomes 1.5..12.5, and all 3 becomes 2.5..3.5.
		/// </summary>
		private static void Range(double[] v, out double min, out double max) {
			double[] valid = v?.Where(d => !double.IsNaN(d) && !double.IsInfinity(d)).ToArray() ?? new double[0];
			min = valid.Length > 0 ? valid.Min() : 0;
			max = valid.Length > 0 ? valid.Max() : 1;
			double pad = max == min ? 0.5 : (max - min) * 0.05;
			min -= pad;
			max += pad;
		}

		/// <summary>
		/// The model point (each coordinate scaled to -1..1) rotated; [0] right, [1] up, [2] depth.
		/// </summary>
		private double[] Turn(double x, double y, double z) {
			if (Dimensions < 3) {
				return new[] { x, y, 0 };
			}
			// Yaw turns about the vertical axis in the x-z plane, then pitch turns about the
			// horizontal axis.
			double x1 = x * Math.Cos(yaw) - z * Math.Sin(yaw);
			double z1 = x * Math.Sin(yaw) + z * Math.Cos(yaw);
			return new[] { x1, y * Math.Cos(pitch) - z1 * Math.Sin(pitch), y * Math.Sin(pitch) + z1 * Math.Cos(pitch) };
		}

		protected override void OnPaint(PaintEventArgs e) {
			Graphics g = e.Graphics;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			int n = X?.Length ?? 0;
			double[] lo = new double[3], hi = new double[3];
			double[][] data = { X, Dimensions > 1 ? Y : null, Dimensions > 2 ? Z : null };
			for (int d = 0; d < 3; d++) {
				Range(data[d], out lo[d], out hi[d]);
			}
			float cx = Width / 2f, cy = Height / 2f;
			// In 3-D a rotated corner lies up to √3 ≈ 1.73 model units from the centre, and 1.73 /
			// 3.6 ≈ 0.48 of the smaller side keeps the box inside the control. Below 3-D the x
			// span leaves a 50-pixel margin on each side.
			float scale = Dimensions < 3 ? Width / 2f - 50 : Math.Min(Width, Height) / 3.6f;
			PointF ToScreen(double[] p) => new PointF(cx + (float) (scale * p[0]), cy - (float) (scale * p[1]));
			// For example, with lo 1.5 and hi 12.5, a value of 7 maps to 2·5.5/11 − 1 = 0. An
			// unused y maps to 0 in 1-D, putting the points on the x axis; an unused z maps to -1.
			double Scaled(int d, double v) => data[d] == null ? (Dimensions == 1 && d == 1 ? 0 : -1) : 2 * (v - lo[d]) / (hi[d] - lo[d]) - 1;
			using (Font font = new Font(FontFamily.GenericSansSerif, 8))
			using (Pen axisPen = new Pen(Color.Black))
			using (Pen boxPen = new Pen(Color.LightGray)) {
				DrawAxes(g, font, axisPen, boxPen, lo, hi, p => ToScreen(Turn(p[0], p[1], p[2])));
				// A point is drawn only when every coordinate in use is finite.
				int[] valid = Enumerable.Range(0, n).Where(i => Enumerable.Range(0, Dimensions)
					.All(d => !double.IsNaN(data[d][i]) && !double.IsInfinity(data[d][i]))).ToArray();
				double[][] turned = new double[n][];
				foreach (int i in valid) {
					turned[i] = Turn(Scaled(0, X[i]), Scaled(1, Dimensions > 1 ? Y[i] : 0), Scaled(2, Dimensions > 2 ? Z[i] : 0));
				}
				// Points are sorted by descending depth, so each later point is painted over the
				// earlier ones.
				foreach (int i in valid.OrderByDescending(i => turned[i][2])) {
					PointF p = ToScreen(turned[i]);
					DrawPoint(g, p, GetSize(i), GetSymbol(i), GetColor(i));
					string label = GetLabel(i);
					if (!string.IsNullOrEmpty(label)) {
						g.DrawString(label, font, Brushes.Black, p.X + GetSize(i) / 2f + 1, p.Y - 6);
					}
				}
			}
		}

		private static void DrawPoint(Graphics g, PointF p, int size, int symbol, Color2 color) {
			SymbolType.allSymbols[symbol].Draw(size, (int) p.X, (int) p.Y, new CGraphics(g), new Pen2(color), new Brush2(color));
		}

		/// <summary>
		/// The box edges in grey and, from the corner of the minima, the axes with their labels and
		/// the values at both ends.
		/// </summary>
		private void DrawAxes(Graphics g, Font font, Pen axisPen, Pen boxPen, double[] lo, double[] hi,
			Func<double[], PointF> screen) {
			string[] labels = { XLabel, YLabel, ZLabel };
			if (Dimensions == 3) {
				// Bit d of c is coordinate d of a cube corner. Each corner whose bit d is 0 gets
				// an edge to the corner with that bit set, which makes 12 edges. For example, c =
				// 5 draws only d = 1, from (1,-1,1) to (1,1,1).
				for (int c = 0; c < 8; c++) {
					for (int d = 0; d < 3; d++) {
						if ((c >> d & 1) == 0) {
							double[] a = { (c & 1) * 2 - 1, (c >> 1 & 1) * 2 - 1, (c >> 2 & 1) * 2 - 1 };
							double[] b = (double[]) a.Clone();
							b[d] = 1;
							g.DrawLine(boxPen, screen(a), screen(b));
						}
					}
				}
			}
			for (int d = 0; d < Dimensions; d++) {
				// The axes start at the corner of the minima. In 1-D, y is 0 so the axis runs
				// through the points.
				double[] from = { -1, Dimensions == 1 ? 0 : -1, -1 };
				double[] to = (double[]) from.Clone();
				to[d] = 1;
				PointF p0 = screen(from), p1 = screen(to);
				g.DrawLine(axisPen, p0, p1);
				float dx = d == 0 ? 0 : -45, dy = d == 0 ? 4 : -6;
				g.DrawString(Format(lo[d]), font, Brushes.Black, p0.X + dx, p0.Y + (d == 1 && Dimensions == 3 ? -18 : d == 2 ? 4 : dy));
				g.DrawString(Format(hi[d]), font, Brushes.Black, p1.X + dx, p1.Y + dy);
				PointF mid = new PointF((p0.X + p1.X) / 2, (p0.Y + p1.Y) / 2);
				SizeF size = g.MeasureString(labels[d], font);
				g.DrawString(labels[d], font, Brushes.Black, mid.X - size.Width / 2, d == 0 && Dimensions < 3 ? mid.Y + 18 : mid.Y + 4);
			}
		}

		/// <summary>
		/// Four significant digits: 12.5 stays "12.5", while 1234567 becomes "1.235E+06".
		/// </summary>
		private static string Format(double v) => v.ToString("G4");
	}
}
