/*
 * Draws a box plot of a matrix's columns, with each row's values drawn as a profile of lines and
 * symbols across the columns, plus click-to-select of single rows. The control lays out a 2×2 grid
 * of a corner cell, a column header with names, a value axis and the main plot. The Paint methods
 * fill those regions, either straight onto a vector target or through cached bitmaps for on-screen
 * drawing. Init must run once BoxPlotControl and its plotResult are set: it fixes the column
 * range, the row count used by selection, and the axis range that ToView maps through. Selection
 * lives in a per-row flag array that redraws selected profiles in the selection color and raises
 * SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using BaseLib.Forms;
using BaseLibS.Param;
using BaseLibS.Graph.Base;
using BaseLibS.Graph;
using BaseLibS.Graph.Axis;
using BaseLibS.Num.Vector;
using BaseLibS.Symbol;
using BaseLib.Graphic;
using BaseLibS.Num;
using Color2 = BaseLibS.Graph.Color2;
using Point2 = BaseLibS.Graph.Point2;
using Pen2 = BaseLibS.Graph.Pen2;
using Brush2 = BaseLibS.Graph.Brush2;
using Font2 = BaseLibS.Graph.Font2;
using Brushes2 = BaseLibS.Graph.Brushes2;
using StringFormat2 = BaseLibS.Graph.StringFormat2;
using PluginBase.Profile;
using SmoothingMode2 = BaseLibS.Graph.SmoothingMode2;
using FontStyle2 = BaseLibS.Graph.FontStyle2;
using PerseusApi.Matrix;
using PluginBase;
using BaseLib.Forms.Base;

namespace PluginBase.Box {
    /// <summary>
    /// Implements IMainView so the aux views built in InitializeComponent2 can route painting,
    /// clicks and invalidation back to this control.
    /// </summary>
    public class BoxPlotView : UserControl, IMainView {
        public event EventHandler SelectionChanged;
        /// <summary>
        /// Filled by Init from the matrix and indexed by absolute column number, not by position
        /// within the visible range.
        /// </summary>
        private string[] columnNames;
        /// <summary>
        /// Cached header image, width by ColumnHeaderHeight; null means the next raster paint
        /// rebuilds it.
        /// </summary>
        private Bitmap columnViewBuffer;
        /// <summary>
        /// Cached plot image; nulled whenever selection, zoom or size changes so the next raster
        /// paint redraws it.
        /// </summary>
        private Bitmap mainViewBuffer;

        /// <summary>
        /// Replacing column style 0 is what actually resizes the axis column of the layout; setting
        /// the field alone would not.
        /// </summary>
        public int RowHeaderWidth {
            get {
                return rowHeaderWidth;
            }
            set {
                rowHeaderWidth = value;
                tableLayoutView.ColumnStyles[0] = new BasicColumnStyle(BasicSizeType.Sized, rowHeaderWidth);
            }
        }
        /// <summary>
        /// Also feeds ToView, which subtracts this height from the control height to get the plot
        /// height, and sizes the header bitmap.
        /// </summary>
        public virtual int ColumnHeaderHeight {
            get {
                return columnHeaderHeight;
            }
            set {
                columnHeaderHeight = value;
                tableLayoutView.RowStyles[0] = new BasicRowStyle(BasicSizeType.Sized, value);
            }
        }
        /// <summary>
        /// StartCol and EndColExclusive form the half-open range of visible columns; each one gets
        /// width / (EndColExclusive - StartCol) pixels, with its center line at half that step.
        /// </summary>
        public int StartCol { get; set; }
        public int EndColExclusive { get; set; }
        internal BoxPlotControl BoxPlotControl {get; set;}
        /// <summary>
        /// Per-row style callback; when null every row uses defaultProperties.
        /// </summary>
        public GetSymbolLineProperties getPointProperties;
        public Color2 SelectionColor {
            get {
                return BoxPlotControl.SelectionColor;
            }
        }
        /// <summary>
        /// One flag per row, allocated with rowCount entries; null until something is first
        /// selected.
        /// </summary>
        private bool[] selection;
        /// <summary>
        /// The getter lists flagged rows in ascending order, e.g. flags [false, true, true] give
        /// {1, 2}, and returns an empty array if nothing was ever selected. The setter replaces the
        /// whole selection, is ignored before Init, and only drops the main bitmap; unlike
        /// SetSelection it neither invalidates nor raises SelectionChanged.
        /// </summary>
        public int[] Selection {
            get {
                if (selection == null) {
                    return new int[0];
                }
                List<int> l = new List<int>();
                for (int i = 0; i < selection.Length; i++) {
                    if (selection[i]) {
                        l.Add(i);
                    }
                }
                return l.ToArray();
            }
            set {
                if (rowCount < 0) {
                    return;
                }
                selection = new bool[rowCount];
                foreach (int i in value) {
                    selection[i] = true;
                }
                mainViewBuffer?.Dispose();
                mainViewBuffer = null;
            }
        }
        private BasicTableLayoutView tableLayoutView;
        /// <summary>
        /// -1 marks that Init has not run; both selection setters return early in that state.
        /// </summary>
        private int rowCount = -1;
        /// <summary>
        /// Fraction of the data span added above and below the value range in Init.
        /// </summary>
        private const float yAxisExtendFactor = 0.02f;

        /// <summary>
        /// Stays -1 until Init; grid, boxes and column names are skipped while it is.
        /// </summary>
        public int ColumnCount { get; private set; } = -1;

        /// <summary>
        /// Dark gray symbols of size 7 and symbol type 0, with 1-pixel solid dark gray lines.
        /// </summary>
        public SymbolLineProperties defaultProperties = new SymbolLineProperties(
            new SymbolProperties(Color2.DarkGray, 7, 0, false), new LineProperties(Color2.DarkGray, 1, DashStyle2.Solid));

        public BoxPlotView() {
            InitializeComponent2();
            this.ResizeRedraw = true;
            rowView.OnZoomChange += rowView_OnZoomChange;
        }

        /// <summary>
        /// A zoom change alters the value-to-pixel mapping, so both cached images are discarded and
        /// the control and its children repainted.
        /// </summary>
        private void rowView_OnZoomChange(object source, double min, double max) {
            InvalidateBackgroundImages();
            Invalidate(true);
        }

        internal void FireSelectionChanged() {
            if (SelectionChanged != null) {
                SelectionChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Hit testing runs in two stages: a point near a column's center line, then a line segment
        /// between two adjacent columns. A column within 2 px that has no value near y still falls
        /// through to the segment test. If neither hits, the selection is cleared unless Ctrl is
        /// held.
        /// </summary>
        public void OnMouseClickMainView(BasicMouseEventArgs e) {
            int index = GetSingleColumnIndex(e.X, e.Width);
            if (index >= 0) {
                if (SelectSingleColumn(index, e.Y)) {
                    return;
                }
            }
            index = GetPairColumnIndex(e.X, e.Width);
            if (index >= 0) {
                if (SelectPairColumn(index, e.X, e.Y, e.Width)) {
                    return;
                }
            }
            bool add = (ModifierKeys & Keys.Control) == Keys.Control;
            if (!add) {
                BoxPlotControl.ClearSelectionButtonClick();
            }
        }

        /// <summary>
        /// For each row with both values present, the profile's value at x is linearly interpolated
        /// between the two column centers and mapped to pixels; the row closest in y wins. Example:
        /// groupWidth 100, StartCol 0, index 0 gives borders 50 and 150; at x = 75 the weights are
        /// 0.25 on val2 and 0.75 on val1, so val1 = 2, val2 = 6 gives 3.
        /// </summary>
        private bool SelectPairColumn(int index, int x, int y, int width) {
            double groupWidth = (double)width / (EndColExclusive - StartCol);
            IMatrixData mdata = BoxPlotControl.plotResult.matrixData;
            int minDif = int.MaxValue;
            int minInd = -1;
            for (int row = 0; row < rowCount; row++) {
                double val1 = mdata.Values.Get(row, index);
                double val2 = mdata.Values.Get(row, index + 1);
                if (double.IsNaN(val1) || double.IsNaN(val2)) {
                    continue;
                }
                // The borders are the center lines of columns index and index + 1, where the
                // segment's end points are drawn.
                int leftBorder = (int)((index - StartCol + 0.5) * groupWidth);
                int rightBorder = (int)((index - StartCol + 1.5) * groupWidth);
                double val = ((float)(x - leftBorder) / (rightBorder - leftBorder)) * val2
                    + ((float)(rightBorder - x) / (rightBorder - leftBorder)) * val1;
                int valV = ToView(val);
                int d = Math.Abs(valV - y);
                if (d < minDif) {
                    minDif = d;
                    minInd = row;
                }
            }
            // A row counts as hit only within 2 px vertically; with equal distances the lowest row
            // index wins because the comparison is strict.
            if (minDif <= 2 && minInd >= 0) {
                SelectIndex(minInd);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the row whose value in this column maps closest to y, skipping NaN values, with
        /// the same 2 px tolerance.
        /// </summary>
        private bool SelectSingleColumn(int index, int y) {
            IMatrixData mdata = BoxPlotControl.plotResult.matrixData;
            int minDif = int.MaxValue;
            int minInd = -1;
            for (int row = 0; row < rowCount; row++) {
                double val = mdata.Values.Get(row, index);
                if (double.IsNaN(val)) {
                    continue;
                }
                int valV = ToView(val);
                int d = Math.Abs(valV - y);
                if (d < minDif) {
                    minDif = d;
                    minInd = row;
                }
            }
            if (minDif <= 2 && minInd >= 0) {
                SelectIndex(minInd);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ctrl adds the row to the current selection; without it the row replaces the selection.
        /// </summary>
        private void SelectIndex(int minInd) {
            bool add = (ModifierKeys & Keys.Control) == Keys.Control;
            SetSelection(new int[] { minInd }, add);
        }

        /// <summary>
        /// Returns the column under x only if x lies within 2 px of its center line. Example: width
        /// 400 with 4 columns gives groupWidth 100; x = 151 yields column 1 with center 150 and is
        /// accepted, while x = 120 returns -1.
        /// </summary>
        private int GetSingleColumnIndex(int x, int width) {
            double groupWidth = (double)width / (EndColExclusive - StartCol);
            int index = (int)(x / groupWidth) + StartCol;
            if (index < StartCol || index >= EndColExclusive) {
                return -1;
            }
            int expX = (int)((index - StartCol + 0.5) * groupWidth);
            if (Math.Abs(expX - x) > 2) {
                return -1;
            }
            return index;
        }

        /// <summary>
        /// Shifting x left by half a column gives the column whose center lies left of x; it needs
        /// a right neighbour to form a segment. Example: groupWidth 100, x = 175 gives (175 - 50) /
        /// 100 = 1.25, so the segment between columns 1 and 2.
        /// </summary>
        private int GetPairColumnIndex(int x, int width) {
            double groupWidth = (double)width / (EndColExclusive - StartCol);
            int index = (int)((x - 0.5 * groupWidth) / groupWidth) + StartCol;
            if (index < StartCol || index >= EndColExclusive - 1) {
                return -1;
            }
            return index;
        }

        /// <summary>
        /// Any target other than CGraphics is treated as vector output and drawn fresh each call;
        /// on screen the bitmap is built once at the current size and reused until invalidated.
        /// </summary>
        public void PaintMainView(IGraphics g, int x, int y, int width, int height) {
            if (width <= 0 || height <= 0) {
                return;
            }
            bool vector = !(g is CGraphics);
            if (vector) {
                CreateMainViewVector(g, x, y, width, height);
            } else {
                if (mainViewBuffer == null) {
                    CreateMainViewBitmap(x, y, width, height);
                }
                g.DrawImageUnscaled(mainViewBuffer.ToBitmap2(), 0, 0);
            }
        }

        /// <summary>
        /// Only clears the axis cell to white across RowHeaderWidth.
        /// </summary>
        public void PaintRowView(IGraphics g, int y, int height) {
            if (height <= 0) {
                return;
            }
            Brush2 background = new Brush2(Color2.White);
            g.FillRectangle(background, 0, 0, RowHeaderWidth, height);
        }

        public void PaintColumnView(IGraphics g, int x, int width) {
            if (width <= 0) {
                return;
            }
            bool vector = !(g is CGraphics);
            if (vector) {
                CreateColumnViewVector(g, x, width);
            } else {
                if (columnViewBuffer == null) {
                    CreateColumnViewBitmap(x, width);
                }
                g.DrawImageUnscaled(columnViewBuffer.ToBitmap2(), 0, 0);
            }
        }

        /// <summary>
        /// Layer order matters: background, grid lines, profiles, boxes, then selected profiles
        /// last so they sit on top of everything.
        /// </summary>
        public void CreateMainViewVector(IGraphics g, int x, int y, int width, int height) {
            Brush2 background = new Brush2(Color2.White);
            g.FillRectangle(background, 0, 0, width, height);
            PaintGridLines(g, width, height);
            PaintProfiles(g, width);
            if (BoxPlotControl != null) {
                PaintBoxes(g, width);
            }
            PaintProfilesSelection(g, width);
        }

        /// <summary>
        /// Same layering as the vector path, but rendered antialiased into a new bitmap that
        /// replaces and disposes the previous one.
        /// </summary>
        public void CreateMainViewBitmap(int x, int y, int width, int height) {
            if (mainViewBuffer != null) {
                mainViewBuffer.Dispose();
            }
            mainViewBuffer = new Bitmap(width, height);
            var gdiGraphics = Graphics.FromImage(mainViewBuffer);
            gdiGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            CGraphics cGraphics = new CGraphics(gdiGraphics);
            Brush2 background = new Brush2(Color2.White);
            cGraphics.FillRectangle(background, 0, 0, width, height);
            PaintGridLines(cGraphics, width, height);
            PaintProfiles(cGraphics, width);
            if (BoxPlotControl != null) {
                PaintBoxes(cGraphics, width);
            }
            PaintProfilesSelection(cGraphics, width);
            gdiGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
            gdiGraphics.Dispose();
        }

        /// <summary>
        /// With both values present, a line joins the two mapped points. With only one, a short
        /// horizontal stub is drawn from that side, w = min(8, gap / 2 - 1): a 100 px gap gives 8,
        /// a 10 px gap gives 4. With neither, nothing is drawn.
        /// </summary>
        private void PaintProfile(IGraphics g, double p1, double p2, int x1, int x2, Pen2 p) {
            if (!double.IsNaN(p1) && !double.IsNaN(p2)) {
                int i1 = ToView(p1);
                int i2 = ToView(p2);
                g.DrawLine(p, x1, i1, x2, i2);
                return;
            }
            int w = Math.Min(8, (x2 - x1) / 2 - 1);
            if (!double.IsNaN(p1)) {
                int i1 = ToView(p1);
                g.DrawLine(p, x1, i1, x1 + w, i1);
            } else if (!double.IsNaN(p2)) {
                int i2 = ToView(p2);
                g.DrawLine(p, x2 - w, i2, x2, i2);
            }
        }

        /// <summary>
        /// Maps a value linearly so the zoom minimum lands at the bottom of the plot area and the
        /// maximum at 0. Example: Height 380 and header 80 give 300 px; with Min 0 and Max 10,
        /// value 5 maps to 150.
        /// </summary>
        private int ToView(double p) {
            return (int)(Height - ColumnHeaderHeight - (p - Min) / (Max - Min) * (Height - ColumnHeaderHeight));
        }

        /// <summary>
        /// Min and Max are the axis's current zoom limits, so zooming the axis rescales every drawn
        /// value.
        /// </summary>
        public float Min {
            get {
                return (float)rowView.ZoomMin;
            }
        }
        public float Max {
            get {
                return (float)rowView.ZoomMax;
            }
        }

        /// <summary>
        /// Draws connecting lines between consecutive visible columns only when line width is
        /// positive, then a symbol at each column center. Symbols are skipped for NaN values, a
        /// negative symbol type or a size of zero or less. The type indexes SymbolType.allSymbols.
        /// </summary>
        private void PaintProfile(IGraphics g, int width, BaseVector profile, Color2 lineColor, Color2 symbolColor, SymbolLineProperties slp) {
            int lineWidth = slp.LineProperties.Width;
            Pen2 line = new Pen2(lineColor, lineWidth);
            Pen2 symbol = new Pen2(symbolColor);
            Brush2 fillSymbol = new Brush2(symbolColor);
            double groupWidth = (double)width / (EndColExclusive - StartCol);
            if (lineWidth > 0) {
                for (int i = StartCol; i < EndColExclusive - 1; i++) {
                    int x1 = (int)((i - StartCol + 0.5) * groupWidth);
                    int x2 = (int)((i - StartCol + 1.5) * groupWidth);
                    PaintProfile(g, profile[i], profile[i + 1], x1, x2, line);
                }
            }
            for (int i = StartCol; i < EndColExclusive; i++) {
                int x = (int)((i - StartCol + 0.5) * groupWidth);
                double p = profile[i];
                if (double.IsNaN(p)) {
                    continue;
                }
                int typeInd = slp.SymbolProperties.Type;
                if (typeInd < 0) {
                    continue;
                }
                int y = ToView(p);
                SymbolType st = SymbolType.allSymbols[typeInd];
                int size = slp.SymbolProperties.Size;
                if (size <= 0) {
                    continue;
                }
                st.Draw(size, x, y, g, symbol, fillSymbol);
            }
        }

        /// <summary>
        /// Shares the label size test: fontSize is the column width minus 3, capped at
        /// BoxPlotControl.fontSize, and boxes are hidden below 2. Example: 400 px over 4 columns
        /// gives 97 before the cap. Each column's five values are mapped to pixels. A rectangle
        /// spans entries 3 to 1 between 30% and 70% of the column width, ticks sit at entries 0, 2
        /// and 4, and center whiskers join 0 to 1 and 3 to 4.
        /// </summary>
        private void PaintBoxes(IGraphics g, int width) {
            if (BoxPlotControl == null) {
                return;
            }
            if (ColumnCount == -1) {
                return;
            }
            int fontSize = (int)Math.Round((double)width / (EndColExclusive - StartCol)) - 3;
            fontSize = Math.Min(fontSize, BoxPlotControl.fontSize);
            if (fontSize < 2) {
                return;
            }
            double groupWidth = (double)width / (EndColExclusive - StartCol);
            float[][] box = BoxPlotControl.plotResult.boxValues;
            for (int col = StartCol; col < EndColExclusive; col++) {
                Pen2 pen = new Pen2(BoxPlotControl.GetColumnColor(col), BoxPlotControl.plotResult.boxPlotLineWidth);
                float[] values = box[col];
                // A NaN first entry marks a column with no box, and it is skipped entirely.
                if (float.IsNaN(values[0])) {
                    continue;
                }
                float[] val = ToView(values);
                int centerOne = (int)((col - StartCol + 0.3) * groupWidth);
                int center = (int)((col - StartCol + 0.5) * groupWidth);
                int centerTwo = (int)((col - StartCol + 0.7) * groupWidth);
                g.DrawRectangle(pen, centerOne, val[3], centerTwo - centerOne, val[1] - val[3]);
                g.DrawLine(pen, centerOne, val[2], centerTwo, val[2]);
                g.DrawLine(pen, centerOne, val[0], centerTwo, val[0]);
                g.DrawLine(pen, centerOne, val[4], centerTwo, val[4]);
                g.DrawLine(pen, center, val[0], center, val[1]);
                g.DrawLine(pen, center, val[3], center, val[4]);
            }
        }

        /// <summary>
        /// Element-wise ToView for the five box values.
        /// </summary>
        private float[] ToView(IList<float> x) {
            float[] result = new float[x.Count];
            for (int i = 0; i < x.Count; i++) {
                result[i] = ToView(x[i]);
            }
            return result;
        }
        /// <summary>
        /// Rows are drawn group by group in the order GetPaintIndices returns, so later groups
        /// overlay earlier ones.
        /// </summary>
        private void PaintProfiles(IGraphics g, int width) {
            if (BoxPlotControl == null) {
                return;
            }
            IMatrixData mdata = BoxPlotControl.plotResult.matrixData;
            IEnumerable<int[]> indices = GetPaintIndices(mdata);
            foreach (int[] a in indices) {
                foreach (int i in a) {
                    SymbolLineProperties slp = getPointProperties != null ? getPointProperties(i) : defaultProperties;
                    PaintProfile(g, width, mdata.Values.GetRow(i), slp.LineProperties.Color, slp.SymbolProperties.Color, slp);
                }
            }
        }

        /// <summary>
        /// Groups rows by their (line color, symbol color) pair, keeping ascending row order inside
        /// each group. The groups are then emitted by reversing the permutation ArrayUtils.Order
        /// returns for the group sizes.
        /// </summary>
        private IEnumerable<int[]> GetPaintIndices(IMatrixData mdata) {
            Dictionary<Tuple<Color2, Color2>, List<int>> dict = new Dictionary<Tuple<Color2, Color2>, List<int>>();
            for (int i = 0; i < mdata.RowCount; i++) {
                SymbolLineProperties slp = getPointProperties != null ? getPointProperties(i) : defaultProperties;
                Color2 lineColor = slp.LineProperties.Color;
                Color2 symbolColor = slp.SymbolProperties.Color;
                Tuple<Color2, Color2> props = new Tuple<Color2, Color2>(lineColor, symbolColor);
                if (!dict.ContainsKey(props)) {
                    dict.Add(props, new List<int>());
                }
                dict[props].Add(i);
            }
            List<int>[] list = dict.Values.ToArray();
            int[] counts = new int[list.Length];
            for (int i = 0; i < counts.Length; i++) {
                counts[i] = list[i].Count;
            }
            int[] order = ArrayUtils.Order(counts);
            Array.Reverse(order);
            int[][] indices = new int[order.Length][];
            for (int i = 0; i < indices.Length; i++) {
                indices[i] = list[order[i]].ToArray();
            }
            return indices;
        }

        /// <summary>
        /// Each selected row is redrawn with the selection color for both line and symbol, keeping
        /// its own line width, symbol shape and size. The flag array is indexed up to the matrix
        /// row count recorded by Init.
        /// </summary>
        private void PaintProfilesSelection(IGraphics g, int width) {
            if (BoxPlotControl == null) {
                return;
            }
            IMatrixData mdata = BoxPlotControl.plotResult.matrixData;
            if (selection != null) {
                for (int row = 0; row < mdata.RowCount; row++) {
                    if (selection[row]) {
                        SymbolLineProperties slp = getPointProperties != null ? getPointProperties(row) : defaultProperties;
                        PaintProfile(g, width, mdata.Values.GetRow(row), SelectionColor,
                            SelectionColor, slp);
                    }
                }
            }
        }
        /// <summary>
        /// One light gray vertical line at each visible column center. It is hidden when column
        /// width minus 3, capped at 10, falls below 2.
        /// </summary>
        private void PaintGridLines(IGraphics g, int width, int height) {
            Pen2 gridPen = Pens2.LightGray;
            if (ColumnCount == -1) {
                return;
            }
            int fontSize = (int)Math.Round((double)width / (EndColExclusive - StartCol)) - 3;
            fontSize = Math.Min(fontSize, 10);
            if (fontSize < 2) {
                return;
            }
            double groupWidth = (double)width / (EndColExclusive - StartCol);
            for (int col = StartCol; col < EndColExclusive; col++) {
                int x = (int)((col - StartCol + 0.5) * groupWidth);
                g.DrawLine(gridPen, x, 0, x, height);
            }
        }

        /// <summary>
        /// Allocates a header image of the given width by ColumnHeaderHeight, replacing and
        /// disposing the old one, and renders into it through the IGraphics overload.
        /// </summary>
        public void CreateColumnViewBitmap(int x, int width) {
            if (columnViewBuffer != null) {
                columnViewBuffer.Dispose();
            }
            columnViewBuffer = new Bitmap(width, ColumnHeaderHeight);
            Graphics gdiGraphics = Graphics.FromImage(columnViewBuffer);
            CreateColumnViewBitmap(new CGraphics(gdiGraphics), x, width);
            gdiGraphics.Dispose();
        }
        /// <summary>
        /// Draws the white header background and then antialiased names, restoring default
        /// smoothing afterwards.
        /// </summary>
        public void CreateColumnViewBitmap(IGraphics g, int x, int width) {
            Brush2 background = new Brush2(Color2.White);
            g.FillRectangle(background, 0, 0, width, ColumnHeaderHeight);
            g.SmoothingMode = SmoothingMode2.AntiAlias;
            PaintColumnNames(g, width);
            g.SmoothingMode = SmoothingMode2.Default;
        }
        /// <summary>
        /// Vector counterpart of the header rendering, leaving the target's smoothing mode
        /// untouched.
        /// </summary>
        public void CreateColumnViewVector(IGraphics g, int x, int width) {
            Brush2 background = new Brush2(Color2.White);
            g.FillRectangle(background, 0, 0, width, ColumnHeaderHeight);
            PaintColumnNames(g, width);
        }

        /// <summary>
        /// Uses the same size rule as the boxes, so labels and boxes appear and vanish together.
        /// Each name is drawn in its column's color, starting 0.6 font heights left of the column
        /// center.
        /// </summary>
        private void PaintColumnNames(IGraphics g, int width) {
            if (ColumnCount == -1) {
                return;
            }
            if (BoxPlotControl == null) {
                return;
            }
            int fontSize = (int)Math.Round((double)width / (EndColExclusive - StartCol)) - 3;
            fontSize = Math.Min(fontSize, BoxPlotControl.fontSize);
            if (fontSize < 2) {
                return;
            }
            StringFormat2 stringFormat = new StringFormat2(true);
            Font2 screenFont = new Font2("Arial", fontSize, FontStyle2.Regular);
            double groupWidth = (double)width / (EndColExclusive - StartCol);
            for (int col = StartCol; col < EndColExclusive; col++) {
                int x = (int)((col - StartCol + 0.5) * groupWidth) - (int)(0.6f * screenFont.Height);
                string text = columnNames[col];
                Brush2 textBrush = new Brush2(BoxPlotControl.GetColumnColor(col));
                g.DrawString(text, screenFont, textBrush, new Point2(x, 0), stringFormat);
            }
        }

        /// <summary>
        /// Disposes both caches; the next raster paint of each region rebuilds it at the size it is
        /// then given.
        /// </summary>
        public void InvalidateBackgroundImages() {
            if (columnViewBuffer != null) {
                columnViewBuffer.Dispose();
                columnViewBuffer = null;
            }
            if (mainViewBuffer != null) {
                mainViewBuffer.Dispose();
                mainViewBuffer = null;
            }
        }

        /// <summary>
        /// Explicit IMainView members forward to the Control invalidation methods.
        /// </summary>
        void IMainView.Invalidate() {
            Invalidate();
        }
        void IMainView.Invalidate(bool b) {
            Invalidate(b);
        }
        
        /// <summary>
        /// Ignored before Init. Without add, or with no prior selection, a fresh flag array
        /// replaces the old one. Listed rows are flagged, and duplicates are harmless. The control
        /// then repaints and raises SelectionChanged.
        /// </summary>
        public void SetSelection(int[] sel, bool add) {
            if (rowCount < 0) {
                return;
            }
            if (!add || selection == null) {
                selection = new bool[rowCount];
            }
            foreach (int i in sel) {
                selection[i] = true;
            }
            // The main bitmap is dropped so the selection overlay gets redrawn.
            mainViewBuffer?.Dispose();
            mainViewBuffer = null;
            Invalidate(true);
            FireSelectionChanged();
        }

        /// <summary>
        /// Prints the whole layout view at the hosting control's current size under the title
        /// "ProfilePlot".
        /// </summary>
        internal void Print() {
            BaseLib.Forms.Base.Printing.Print(tableLayoutView, "ProfilePlot", tableLayoutControl.Width, tableLayoutControl.Height);
        }

        /// <summary>
        /// Resets the visible range to all columns and records row count, enabling selection. It
        /// then scans every value for the range; NaN fails both comparisons and so never affects
        /// min or max.
        /// </summary>
        public void Init() {
            IMatrixData mdata = BoxPlotControl.plotResult.matrixData;
            ColumnCount = mdata.ColumnCount;
            StartCol = 0;
            EndColExclusive = ColumnCount;
            rowCount = mdata.RowCount;
            double min = double.MaxValue;
            double max = double.MinValue;
            for (int i = 0; i < mdata.RowCount; i++) {
                for (int j = 0; j < mdata.ColumnCount; j++) {
                    double v = mdata.Values.Get(i, j);
                    if (v < min) {
                        min = v;
                    }
                    if (v > max) {
                        max = v;
                    }
                }
            }
            // Pads both ends by 2% of the span: data from 0 to 10 gives an axis from -0.2 to 10.2,
            // set as both total and zoom range.
            double width = max - min;
            max += yAxisExtendFactor * width;
            min -= yAxisExtendFactor * width;
            rowView.TotalMin = min;
            rowView.ZoomMin = min;
            rowView.TotalMax = max;
            rowView.ZoomMax = max;
            columnNames = mdata.ColumnNames.ToArray();
        }
        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // BoxPlotView
            // 
            this.Name = "BoxPlotView";
            this.Size = new System.Drawing.Size(269, 255);
            this.ResumeLayout(false);

        }

        private BasicControl tableLayoutControl;
        private ScrollableControlMainViewAux mainView;
        /// <summary>
        /// The value axis; its zoom limits drive Min, Max and therefore every ToView call.
        /// </summary>
        public NumericAxisView rowView;
        private ScrollableControlColumnViewAux columnView;
        private int rowHeaderWidth = 40;
        protected int columnHeaderHeight = 80;
        private BasicView cornerView;

        /// <summary>
        /// Builds the grid with (column, row) placement. The corner sits at (0,0), column names at
        /// (1,0), the axis at (0,1) and the plot at (1,1). The first column and row have fixed
        /// sizes, and the second column and row fill the rest.
        /// </summary>
        private void InitializeComponent2() {
            tableLayoutView = new BasicTableLayoutView();
            mainView = new ScrollableControlMainViewAux(this);
            rowView = new NumericAxisView();
            columnView = new ScrollableControlColumnViewAux(this);
            cornerView = new BasicView();
            SuspendLayout();

            tableLayoutView.ColumnStyles.Add(new BasicColumnStyle(BasicSizeType.Sized, rowHeaderWidth));
            tableLayoutView.ColumnStyles.Add(new BasicColumnStyle(BasicSizeType.Relative, 100f));
            tableLayoutView.Add(mainView, 1, 1);
            tableLayoutView.Add(rowView, 0, 1);
            tableLayoutView.Add(columnView, 1, 0);
            tableLayoutView.Add(cornerView, 0, 0);
            tableLayoutView.RowStyles.Add(new BasicRowStyle(BasicSizeType.Sized, columnHeaderHeight));
            tableLayoutView.RowStyles.Add(new BasicRowStyle(BasicSizeType.Relative, 100f));

            rowView.Text = "";
            rowView.Positioning = AxisPositioning.Left;
            rowView.Reverse = true;
            rowView.BackColor = Color2.White;
            rowView.Configurable = true;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Inherit;
            tableLayoutControl = BasicControl.CreateControl(tableLayoutView);
            Controls.Add(tableLayoutControl);
            Name = "ProfilePlotView";
            Size = new System.Drawing.Size(409, 390);
            ResumeLayout(false);
        }

        /// <summary>
        /// Fills the top-left cell, sized by the header width and height, with white.
        /// </summary>
        public virtual void PaintCornerView(IGraphics g) {
            g.FillRectangle(Brushes2.White, 0, 0, RowHeaderWidth, ColumnHeaderHeight);
        }

        /// <summary>
        /// Cached images match the old size, so they are dropped before the base class handles the
        /// resize.
        /// </summary>
        protected override void OnResize(EventArgs e) {
            InvalidateBackgroundImages();
            base.OnResize(e);
        }
    }
}
