/*
 * Supplies the paint callbacks of a scrollable grid: OnPaintMainView draws the visible cells, and
 * the row header and column footer methods draw the axes beside them. The points of each cell are
 * rendered once into a bitmap cached by grid row and column, then copied on later paints. Frames,
 * equations and correlations are painted fresh over the bitmap every time. A change to the
 * selection or to the plotted data must go through InvalidatePlots so the bitmaps are disposed and
 * rebuilt. Result and MultiScatterControl must be set before any painting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using BaseLib.Forms.Scroll;
using BaseLib.Graphic;
using BaseLibS.Graph;
using BaseLibS.Graph.Axis;
using BaseLibS.Symbol;
using PluginBase.Scatter;

namespace PluginBase.ScatterMulti
{
    /// <summary>
    /// Paints the grid of a <see cref="MultiScatterControl"/>: one plot of plotSize pixels per
    /// pair of grid row and column, their axes in the row header and the column footer, the
    /// selected points, the equations and, when chosen, the correlation of each plot. The points
    /// of each plot are kept as an image until the plots are invalidated.
    /// </summary>
    public class MultiScatterPanel : ICompoundScrollableControlModel
    {
        /// <summary>
        /// Keys are grid positions (row i, column j), not matrix column numbers.
        /// </summary>
        private readonly Dictionary<Tuple<int, int>, Bitmap> images = new Dictionary<Tuple<int, int>, Bitmap>();
        private HashSet<int> selection = new HashSet<int>();
        public DrawFunctionsDelegate drawFunctions;
        public Color2 selectionPointColor = Color2.DarkOrange;

        public MultiScatterResult Result { get; set; }
        public MultiScatterControl MultiScatterControl { get; set; }

        /// <summary>
        /// Write-only; the value must not be null, since the HashSet constructor rejects null.
        /// Setting it discards every cached image.
        /// </summary>
        public int[] Selection
        {
            set
            {
                selection = new HashSet<int>(value);
                InvalidateSelectionPlots();
            }
        }

        /// <summary>
        /// The scrollable size is one plotSize square per cell.
        /// </summary>
        public int TotalWidth => Result.cols.Length * Result.plotSize;
        public int TotalHeight => Result.rows.Length * Result.plotSize;

        public void InvalidatePlots()
        {
            foreach (Bitmap b in images.Values) b.Dispose();
            images.Clear();
        }

        /// <summary>
        /// Every plot shows the selected points, so all of them are drawn again.
        /// </summary>
        public void InvalidateSelectionPlots() => InvalidatePlots();

        public void OnPaintMainView(Graphics g, int x, int y, int width, int height)
        {
            int size = Result.plotSize;
            // Only cells overlapping the visible area are painted. Example: plotSize 100, y 150
            // and height 200 give rows 1, 2 and 3 (from 1 up to but not including 4), clamped to
            // the number of grid rows.
            for (int i = Math.Max(0, y / size); i < Math.Min(Result.rows.Length, (y + height) / size + 1); i++)
            {
                for (int j = Math.Max(0, x / size); j < Math.Min(Result.cols.Length, (x + width) / size + 1); j++)
                {
                    Tuple<int, int> key = new Tuple<int, int>(i, j);
                    // A cell's bitmap is built lazily, the first time the cell is painted after
                    // invalidation.
                    if (!images.ContainsKey(key)) images[key] = PaintPlot(i, j, size);
                    g.DrawImageUnscaled(images[key], j * size, i * size);
                    PaintFrame(g, i, j, j * size, i * size, size);
                }
            }
        }

        private double Scale(double v, double min, double max, int size, bool reverse)
        {
            // A flat range (max not above min) puts every value in the middle. With reverse, min
            // maps to pixel size - 1 and max to 0. Example: size 101, range 0 to 10 and v 2.5 give
            // 25, or 75 reversed.
            double t = max > min ? (v - min) / (max - min) : 0.5;
            return reverse ? (1 - t) * (size - 1) : t * (size - 1);
        }

        private Bitmap PaintPlot(int i, int j, int size)
        {
            MultiScatterControl c = MultiScatterControl;
            int rowCol = Result.rows[i];
            int colCol = Result.cols[j];
            // The horizontal axis uses grid column j's data column and the vertical axis uses grid
            // row i's. Both ranges come from MultiScatterControl per data column, so every cell
            // plotting that column shares its scale.
            double minX = c.GetPlotMin(colCol), maxX = c.GetPlotMax(colCol);
            double minY = c.GetPlotMin(rowCol), maxY = c.GetPlotMax(rowCol);
            // xs and ys are read at the same k, so both columns must hold one entry per matrix
            // row.
            float[] xs = Result.dataMatrix[colCol];
            float[] ys = Result.dataMatrix[rowCol];
            Bitmap b = new Bitmap(Math.Max(1, size), Math.Max(1, size));
            using (Graphics g = Graphics.FromImage(b))
            {
                g.Clear(Color.White);
                CGraphics cg = new CGraphics(g);
                // As in ScatterPlotPlane, unselected points come first so selected ones are drawn
                // on top.
                for (int pass = 0; pass < 2; pass++)
                {
                    for (int k = 0; k < xs.Length; k++)
                    {
                        bool sel = selection.Contains(k);
                        if (sel != (pass == 1) || float.IsNaN(xs[k]) || float.IsNaN(ys[k]) || float.IsInfinity(xs[k]) || float.IsInfinity(ys[k])) continue;
                        SymbolProperties p = c.GetGridSymbolProperties(k);
                        Color2 color = sel ? selectionPointColor : p.Color;
                        SymbolType.allSymbols[p.Type].Draw(p.Size, (int)Scale(xs[k], minX, maxX, size, false),
                            (int)Scale(ys[k], minY, maxY, size, true), cg, new Pen2(color), new Brush2(color));
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// The equations of plot (i, j) at (x, y), its frame, wide for a plot selected in the plots
        /// table, and the chosen correlation.
        /// </summary>
        private void PaintFrame(Graphics g, int i, int j, int x, int y, int size)
        {
            MultiScatterControl c = MultiScatterControl;
            double minX = c.GetPlotMin(Result.cols[j]), maxX = c.GetPlotMax(Result.cols[j]);
            double minY = c.GetPlotMin(Result.rows[i]), maxY = c.GetPlotMax(Result.rows[i]);
            // Saving, translating and clipping let the equation callback work in cell coordinates
            // without spilling into neighbouring cells. Restore undoes all of it before the frame
            // is drawn.
            var state = g.Save();
            g.TranslateTransform(x, y);
            g.IntersectClip(new Rectangle(0, 0, size, size));
            // The inverse mappings turn a pixel back into a value: p = 0 is minX and p = w - 1 is
            // maxX on x, while on y p = 0 is maxY.
            drawFunctions?.Invoke(new CGraphics(g), size, size, (v, w) => (int)Scale(v, minX, maxX, w, false),
                (v, h) => (int)Scale(v, minY, maxY, h, true), (p, w) => minX + p * (maxX - minX) / (w - 1),
                (p, h) => maxY - p * (maxY - minY) / (h - 1));
            g.Restore(state);
            bool plotSelected = MultiScatterControl.IsSelected(i, j);
            using (Pen frame = new Pen(plotSelected ? Color.Blue : Color.Gray, plotSelected ? 3 : 1))
                g.DrawRectangle(frame, x, y, size - 1, size - 1);
            // Correlations are indexed by grid position. Nothing is drawn when the option is off
            // or no correlations were computed.
            if (!MultiScatterControl.ShowCorrelation || Result.correlations == null) return;
            using (Font font = new Font(FontFamily.GenericSansSerif, 8))
                g.DrawString(Result.correlations[i, j].ToString("0.000", CultureInfo.InvariantCulture), font, Brushes.Black, x + 3, y + 3);
        }

        public void OnPaintRowHeaderView(Graphics g, int y, int width, int height)
        {
            int size = Result.plotSize;
            // Every grid row's axis is painted, each spanning the height of its row of plots.
            for (int i = 0; i < Result.rows.Length; i++)
                PaintAxis(g, MultiScatterControl.rowAxis[i], new Rectangle(0, i * size, width, size));
        }

        public void OnPaintColumnFooterView(Graphics g, int x, int width, int height)
        {
            int size = Result.plotSize;
            for (int j = 0; j < Result.cols.Length; j++)
                PaintAxis(g, MultiScatterControl.colAxis[j], new Rectangle(j * size, 0, size, height));
        }

        /// <summary>
        /// An axis along the side of the rectangle next to the plots: ticks with their values and
        /// the title beyond them.
        /// </summary>
        private void PaintAxis(Graphics g, NumericAxisView axis, Rectangle r)
        {
            // Left positioning gives a vertical axis on the right edge next to the plots;
            // otherwise the axis runs along the top edge.
            bool left = axis.Positioning == AxisPositioning.Left;
            int length = left ? r.Height : r.Width;
            using (Brush back = new SolidBrush(axis.BackColor.ToColor()))
            using (Brush fore = new SolidBrush(axis.ForeColor.ToColor()))
            using (Pen pen = new Pen(axis.ForeColor.ToColor()))
            using (Font font = new Font(FontFamily.GenericSansSerif, 6.5f))
            {
                g.FillRectangle(back, r);
                if (left) g.DrawLine(pen, r.Right - 1, r.Top, r.Right - 1, r.Bottom);
                else g.DrawLine(pen, r.Left, r.Top, r.Right, r.Top);
                // Ticks are drawn only for a finite, increasing zoom range, so Ticks never gets an
                // empty one.
                if (!double.IsNaN(axis.ZoomMin) && !double.IsNaN(axis.ZoomMax) && axis.ZoomMax > axis.ZoomMin)
                {
                    // About one tick per 40 pixels and at least one: a 100-pixel cell gives n = 2.
                    foreach (double v in ScatterPlotPlane.Ticks(axis.ZoomMin, axis.ZoomMax, Math.Max(1, length / 40)))
                    {
                        // Reverse lets an axis run from high values at the top to low ones,
                        // matching the flipped y of the cells.
                        int p = (int)Scale(v, axis.ZoomMin, axis.ZoomMax, length, axis.Reverse);
                        string s = v.ToString("G3", CultureInfo.InvariantCulture);
                        if (left)
                        {
                            g.DrawLine(pen, r.Right - 4, r.Top + p, r.Right - 1, r.Top + p);
                            g.DrawString(s, font, fore, r.Right - 5 - g.MeasureString(s, font).Width, r.Top + p - 5);
                        }
                        else
                        {
                            g.DrawLine(pen, r.Left + p, r.Top, r.Left + p, r.Top + 3);
                            g.DrawString(s, font, fore, r.Left + p - g.MeasureString(s, font).Width / 2, r.Top + 3);
                        }
                    }
                }
                if (left)
                {
                    var state = g.Save();
                    // As for the single plot's y title, the text is rotated -90° and centred on
                    // the row's height.
                    g.TranslateTransform(r.Left, r.Top + r.Height / 2 + g.MeasureString(axis.Text, font).Width / 2);
                    g.RotateTransform(-90);
                    g.DrawString(axis.Text, font, fore, 0, 0);
                    g.Restore(state);
                }
                else
                {
                    // The footer title sits centred, 12 pixels above the rectangle's bottom.
                    g.DrawString(axis.Text, font, fore, r.Left + r.Width / 2 - g.MeasureString(axis.Text, font).Width / 2, r.Bottom - 12);
                }
            }
        }
    }
}
