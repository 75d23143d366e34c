/*
 * Maps the data of a ScatterPlotView to pixels, paints it and holds the point selection that
 * ScatterPlotWf changes with the mouse. InitRanges must run after the values change, because every
 * ModelToView and ViewToModel conversion uses the ranges it stores; until then both axes run from
 * 0 to 1. Paint draws the axes, then the polygons, then the view's equation callback, then the
 * points. PointPositions is shared by painting, PointAt and Select, so hit testing matches exactly
 * what is drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using BaseLib.Graphic;
using BaseLibS.Graph;
using BaseLibS.Symbol;
using Utils.Util;

namespace PluginBase.Scatter
{
    /// <summary>
    /// Draws the plot of a <see cref="ScatterPlotView"/> (axes, polygons, equations, points, labels)
    /// and keeps its data ranges and its selection. The points are coloured by getColor when the
    /// view has colour values.
    /// </summary>
    public class ScatterPlotPlane
    {
        /// <summary>
        /// Pixel margins between the control's edges and the plot rectangle; tick labels and axis
        /// titles are drawn inside them.
        /// </summary>
        internal const int left = 60, right = 15, top = 10, bottom = 45;
        private readonly ScatterPlotView view;
        /// <summary>
        /// Before InitRanges runs, both axes span 0 to 1, so the scale never divides by zero.
        /// </summary>
        private double minX, maxX = 1, minY, maxY = 1;
        private HashSet<int> selection = new HashSet<int>();
        public Func<double, Color2> getColor;
        public Action<double, double> setMinMax;

        public ScatterPlotPlane(ScatterPlotView view)
        {
            this.view = view;
        }

        public int[] Selection
        {
            // Returns a new array in ascending order, so callers cannot change the selection
            // through it.
            get => selection.OrderBy(i => i).ToArray();
            // A null value clears the selection.
            set => selection = new HashSet<int>(value ?? new int[0]);
        }

        public bool IsSelected(int i) => selection.Contains(i);

        /// <summary>
        /// Called when the colour scale changes.
        /// </summary>
        public void UpdateColor()
        {
            view.Invalidate(true);
        }

        /// <summary>
        /// The ranges of the finite values, widened by 5 % on each side, and the range of the colour
        /// values, passed to setMinMax.
        /// </summary>
        internal void InitRanges()
        {
            Range(AllValues(view.XValues), out minX, out maxX);
            Range(AllValues(view.YValues), out minY, out maxY);
            if (view.ColorValues != null && setMinMax != null)
            {
                double[] c = AllValues(view.ColorValues).ToArray();
                // When ColorMin is NaN, the smallest finite colour value is used, or 0 if there is
                // none. ColorMax falls back the same way to the largest value, or 1. Explicit
                // values are passed through as they are.
                double min = double.IsNaN(view.ColorMin) ? c.DefaultIfEmpty(0).Min() : view.ColorMin;
                double max = double.IsNaN(view.ColorMax) ? c.DefaultIfEmpty(1).Max() : view.ColorMax;
                setMinMax(min, max);
            }
        }

        private static IEnumerable<double> AllValues(ScatterPlotValues v)
        {
            if (v == null) return new double[0];
            // A multi-valued column contributes every value of every non-null row array.
            IEnumerable<double> all = v.IsMulti ? v.MultiValues.Where(a => a != null).SelectMany(a => a) : v.SingleValues;
            return all.Where(x => !double.IsNaN(x) && !double.IsInfinity(x));
        }

        private static void Range(IEnumerable<double> values, out double min, out double max)
        {
            double[] v = values.ToArray();
            min = v.Length == 0 ? 0 : v.Min();
            max = v.Length == 0 ? 1 : v.Max();
            // Equal ends are widened by 0.5 each way so the mapping never divides by zero. A
            // single value 3 gives 2.5 to 3.5, then 2.45 to 3.55 after padding. A range of 0 to 10
            // pads by 0.5 to give -0.5 to 10.5.
            if (max <= min)
            {
                min -= 0.5;
                max += 0.5;
            }
            double pad = 0.05 * (max - min);
            min -= pad;
            max += pad;
        }

        /// <summary>
        /// x grows rightwards from the left margin, while y is flipped so that maxY sits at the top
        /// margin. Example: width 275, minX 0, maxX 10 and x 5 give 60 + 0.5 * 200 = 160.
        /// </summary>
        internal int ModelToViewX(double x, int width) => Pixel(left + (x - minX) / (maxX - minX) * (width - left - right));
        internal int ModelToViewY(double y, int height) => Pixel(top + (maxY - y) / (maxY - minY) * (height - top - bottom));
        internal double ViewToModelX(int x, int width) => minX + (x - left) * (maxX - minX) / (width - left - right);
        internal double ViewToModelY(int y, int height) => maxY - (y - top) * (maxY - minY) / (height - top - bottom);

        /// <summary>
        /// Clamping to ±1e6 before the cast keeps the int conversion in range for points far
        /// outside the plot.
        /// </summary>
        private static int Pixel(double p) => (int)Math.Max(-1e6, Math.Min(1e6, p));

        /// <summary>
        /// The values of point i on one axis: one, several (multi-valued columns) or none.
        /// </summary>
        private static double[] ValuesOf(ScatterPlotValues v, int i)
        {
            if (v == null || i >= v.Count) return new double[0];
            // A null row in a multi-valued column yields no values, so that point is not drawn.
            return v.IsMulti ? v.MultiValues[i] ?? new double[0] : new[] {v.SingleValues[i]};
        }

        /// <summary>
        /// The pixel positions of point i: pairs of its x and y values (a single value pairs with
        /// each of the other axis).
        /// </summary>
        internal IEnumerable<Point> PointPositions(int i, int width, int height)
        {
            double[] xs = ValuesOf(view.XValues, i);
            double[] ys = ValuesOf(view.YValues, i);
            // A single value pairs with every value on the other axis: xs [1] with ys [2, 3, 4]
            // gives n = 3 and the positions (1,2), (1,3), (1,4). Lengths 2 and 3 give only the
            // first two pairs. Non-finite pairs are skipped, so fewer than n positions may come
            // back.
            int n = xs.Length == 1 ? ys.Length : ys.Length == 1 ? xs.Length : Math.Min(xs.Length, ys.Length);
            for (int k = 0; k < n; k++)
            {
                double x = xs[xs.Length == 1 ? 0 : k];
                double y = ys[ys.Length == 1 ? 0 : k];
                if (double.IsNaN(x) || double.IsInfinity(x) || double.IsNaN(y) || double.IsInfinity(y)) continue;
                yield return new Point(ModelToViewX(x, width), ModelToViewY(y, height));
            }
        }

        /// <summary>
        /// Rows beyond the shorter of the two value sets are neither drawn nor hit-tested.
        /// </summary>
        internal int PointCount => Math.Min(view.XValues?.Count ?? 0, view.YValues?.Count ?? 0);

        internal void Paint(Graphics g, int width, int height)
        {
            g.Clear(Color.White);
            // Max(1, ...) keeps the rectangle non-empty when the control is smaller than its
            // margins.
            Rectangle plot = new Rectangle(left, top, Math.Max(1, width - left - right), Math.Max(1, height - top - bottom));
            IScatterPlotParent parent = view.ScatterPlotControl;
            using (Font font = new Font(FontFamily.GenericSansSerif, 8))
            using (Font labelFont = new Font(FontFamily.GenericSansSerif, parent?.LabelFontSize ?? 8,
                parent?.LabelFontStyle == FontStyle2.Bold ? FontStyle.Bold : FontStyle.Regular))
            {
                PaintAxes(g, plot, font, width, height);
                // The clip is set after the axes, so the margins keep their labels while polygons,
                // curves and points stay inside the frame.
                g.SetClip(plot);
                CGraphics cg = new CGraphics(g);
                PaintPolygons(cg, width, height);
                view.DrawFunctions?.Invoke(cg, width, height, ModelToViewX, ModelToViewY, ViewToModelX, ViewToModelY);
                // Pass 0 draws unselected points and pass 1 selected ones, so selected points
                // always lie on top.
                for (int pass = 0; pass < 2; pass++)
                {
                    for (int i = 0; i < PointCount; i++)
                    {
                        bool sel = IsSelected(i);
                        if (sel != (pass == 1)) continue;
                        // When there is no callback, or it returns null, default dark-gray symbol
                        // properties are used.
                        SymbolProperties p = view.GetPointProperties?.Invoke(i) ?? new SymbolProperties(Color2.DarkGray, 4, 1, false);
                        // The selection colour overrides both the symbol colour and the colour
                        // scale.
                        Color2 c = sel ? view.SelectionColor : PointColor(i, p.Color);
                        Pen2 pen = new Pen2(c);
                        Brush2 brush = new Brush2(c);
                        // A label is shown when the point's properties ask for one, or when the
                        // point is selected and the parent's ShowSelectedLabels is set.
                        bool label = p.ShowLabel || sel && (parent?.ShowSelectedLabels ?? false);
                        foreach (Point pt in PointPositions(i, width, height))
                        {
                            // A symbol and label are drawn at each position, so a multi-valued row
                            // can appear several times.
                            if (p.Type >= 0 && p.Type < SymbolType.allSymbols.Length && p.Size > 0)
                                SymbolType.allSymbols[p.Type].Draw(p.Size, pt.X, pt.Y, cg, pen, brush);
                            if (label) DrawLabel(g, i, pt, labelFont, parent?.CutLabels ?? true);
                        }
                    }
                }
                g.ResetClip();
            }
        }

        private Color2 PointColor(int i, Color2 color)
        {
            // The colour scale applies only to single-valued colour columns; a non-finite colour
            // value keeps the symbol's own colour.
            if (view.ColorValues == null || view.ColorValues.IsMulti || getColor == null || i >= view.ColorValues.Count) return color;
            double v = view.ColorValues.SingleValues[i];
            return double.IsNaN(v) || double.IsInfinity(v) ? color : getColor(v);
        }

        private void DrawLabel(Graphics g, int i, Point pt, Font font, bool cut)
        {
            string s = view.Labels != null && i < view.Labels.Length ? view.Labels[i] : null;
            if (string.IsNullOrEmpty(s)) return;
            // When cutting is on, only the text before the first semicolon is drawn, so "A;B;C"
            // shows as "A".
            if (cut && s.Contains(";")) s = s.Substring(0, s.IndexOf(';'));
            g.DrawString(s, font, Brushes.Black, pt.X + 4, pt.Y - font.Height);
        }

        private void PaintPolygons(IGraphics g, int width, int height)
        {
            int n = view.GetPolygonCount?.Invoke() ?? 0;
            for (int k = 0; k < n; k++)
            {
                PolygonData d = view.GetPolygon(k);
                PolygonProperties p = view.GetPolygonProperties(k);
                Pen2 line = new Pen2(p.LineColor, p.LineWidth) {DashStyle = p.LineStyle};
                Pen2 err = new Pen2(p.LineColor, p.ErrLineWidth);
                Point? last = null;
                // y and the error arrays are read at the same indices as x, so they need at least
                // as many entries. A non-finite point resets last, so the line breaks there
                // instead of joining across the gap.
                for (int i = 0; i < d.x.Length; i++)
                {
                    if (double.IsNaN(d.x[i]) || double.IsNaN(d.y[i]) || double.IsInfinity(d.x[i]) || double.IsInfinity(d.y[i]))
                    {
                        last = null;
                        continue;
                    }
                    Point pt = new Point(ModelToViewX(d.x[i], width), ModelToViewY(d.y[i], height));
                    // A LineWidth of 0 or less leaves only the symbols and error bars.
                    if (last.HasValue && p.LineWidth > 0) g.DrawLine(line, last.Value.X, last.Value.Y, pt.X, pt.Y);
                    last = pt;
                    if (p.HorizErr)
                        ErrorBar(g, err, p.ErrBarSize, ModelToViewX(d.x[i] - d.xErrDown[i], width), pt.Y, ModelToViewX(d.x[i] + d.xErrUp[i], width), pt.Y);
                    if (p.VertErr)
                        ErrorBar(g, err, p.ErrBarSize, pt.X, ModelToViewY(d.y[i] - d.yErrDown[i], height), pt.X, ModelToViewY(d.y[i] + d.yErrUp[i], height));
                    if (p.SymbolSize > 0 && p.SymbolType >= 0 && p.SymbolType < SymbolType.allSymbols.Length)
                        SymbolType.allSymbols[p.SymbolType].Draw(p.SymbolSize, pt.X, pt.Y, g, new Pen2(p.SymbolColor), new Brush2(p.SymbolColor));
                }
            }
        }

        /// <summary>
        /// A bar from (x1, y1) to (x2, y2) with end caps of the given size; nothing when it has no
        /// length.
        /// </summary>
        private static void ErrorBar(IGraphics g, Pen2 pen, int size, int x1, int y1, int x2, int y2)
        {
            if (x1 == x2 && y1 == y2) return;
            g.DrawLine(pen, x1, y1, x2, y2);
            float h = size / 2f;
            // End caps are drawn across the bar: vertical caps for a horizontal bar, horizontal
            // caps otherwise.
            if (y1 == y2)
            {
                g.DrawLine(pen, x1, y1 - h, x1, y1 + h);
                g.DrawLine(pen, x2, y2 - h, x2, y2 + h);
            }
            else
            {
                g.DrawLine(pen, x1 - h, y1, x1 + h, y1);
                g.DrawLine(pen, x2 - h, y2, x2 + h, y2);
            }
        }

        private void PaintAxes(Graphics g, Rectangle plot, Font font, int width, int height)
        {
            g.DrawRectangle(Pens.Black, plot);
            foreach (double x in Ticks(minX, maxX))
            {
                int px = ModelToViewX(x, width);
                g.DrawLine(Pens.Black, px, plot.Bottom, px, plot.Bottom + 4);
                string s = x.ToString("G4", CultureInfo.InvariantCulture);
                g.DrawString(s, font, Brushes.Black, px - g.MeasureString(s, font).Width / 2, plot.Bottom + 5);
            }
            foreach (double y in Ticks(minY, maxY))
            {
                int py = ModelToViewY(y, height);
                g.DrawLine(Pens.Black, plot.Left - 4, py, plot.Left, py);
                string s = y.ToString("G4", CultureInfo.InvariantCulture);
                SizeF size = g.MeasureString(s, font);
                g.DrawString(s, font, Brushes.Black, plot.Left - 5 - size.Width, py - size.Height / 2);
            }
            string xLabel = view.XLabel ?? "";
            g.DrawString(xLabel, font, Brushes.Black, plot.Left + plot.Width / 2 - g.MeasureString(xLabel, font).Width / 2, plot.Bottom + 22);
            string yLabel = view.YLabel ?? "";
            // The origin moves to the left edge, half the text width below the plot's middle.
            // After the -90° turn, the title reads bottom to top, centred on the plot.
            g.TranslateTransform(4, plot.Top + plot.Height / 2 + g.MeasureString(yLabel, font).Width / 2);
            g.RotateTransform(-90);
            g.DrawString(yLabel, font, Brushes.Black, 0, 0);
            g.ResetTransform();
        }

        /// <summary>
        /// Round values between min and max, about n of them (steps of 1, 2 or 5 times a power of
        /// ten).
        /// </summary>
        internal static IEnumerable<double> Ticks(double min, double max, int n = 5)
        {
            // Callers pass max greater than min. Example: 0 to 10 with n 5 gives raw 2, mag 1,
            // step 2 and ticks 0, 2, 4, 6, 8, 10. A raw step of 3.7 becomes 2, and a raw step of 6
            // becomes 5.
            double raw = (max - min) / n;
            double mag = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double step = raw / mag >= 5 ? 5 * mag : raw / mag >= 2 ? 2 * mag : mag;
            // Values within a billionth of a step of zero are returned as exactly 0, so rounding
            // left by repeated addition does not show as a tiny number.
            for (double t = Math.Ceiling(min / step) * step; t <= max; t += step) yield return Math.Abs(t) < step * 1e-9 ? 0 : t;
        }

        /// <summary>
        /// The point nearest to (x, y) within 6 pixels, or -1.
        /// </summary>
        internal int PointAt(int x, int y, int width, int height)
        {
            int best = -1;
            // 36 is the squared 6-pixel radius. Because equal distances pass the test, a tie goes
            // to the later row.
            double bestD = 36;
            for (int i = 0; i < PointCount; i++)
            {
                foreach (Point pt in PointPositions(i, width, height))
                {
                    double d = (pt.X - x) * (pt.X - x) + (pt.Y - y) * (pt.Y - y);
                    if (d > bestD) continue;
                    bestD = d;
                    best = i;
                }
            }
            return best;
        }

        /// <summary>
        /// Selects the points in the rectangle (or, when add is set, adds them to the selection).
        /// </summary>
        internal void Select(Rectangle r, bool add, int width, int height)
        {
            if (!add) selection.Clear();
            for (int i = 0; i < PointCount; i++)
                if (PointPositions(i, width, height).Any(r.Contains)) selection.Add(i);
        }

        /// <summary>
        /// Without add, the selection becomes just i, or empty when i is -1 (no point hit). With
        /// add, i is removed if it was selected and added otherwise, while -1 changes nothing.
        /// </summary>
        internal void Toggle(int i, bool add)
        {
            if (!add)
            {
                selection.Clear();
                if (i >= 0) selection.Add(i);
            }
            else if (i >= 0 && !selection.Remove(i)) selection.Add(i);
        }
    }
}
