/*
 * Keeps three parallel sequences: the list box items, entryNames and entryInds. One index in all
 * three picks one entry. The first entries are the regions, placed so that the entry at list index
 * mask - 1 is the region of that bit mask, where bit s stands for set s. A click on the diagram
 * turns a point into a mask and then into a list index. Each change of the list selection repaints
 * the diagram with that region in yellow. Every paint and every click recompute the circles from
 * the current size, so the drawing and the hit test always agree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PerseusApi.Generic;
using PerseusApi.Matrix;

namespace PluginBase.NumVenn {
    /// <summary>
    /// The Venn diagram of 2 or 3 sets: each set's name with its total count, and the count of
    /// rows in each region. A region is chosen by a click on it or in the list beside the diagram,
    /// which also offers whole sets and the rows in exactly k sets; "Export rows" passes the rows
    /// of the chosen entry on as a new matrix.
    /// </summary>
    public class VennControl : UserControl {
        /// <summary>
        /// Set s is drawn in colour s, so only sets 0 to 2 have a colour, which matches the layouts
        /// for two or three sets.
        /// </summary>
        private static readonly Color[] setColors = {Color.Red, Color.Green, Color.Blue};
        private readonly string[] colNames;
        private readonly bool[][] catCols;
        private readonly double[] countCol;
        private readonly int[] totalCounts;
        private readonly IMatrixData data;
        /// <summary>
        /// Indexed by bit mask; the region loops run from 1 up to its length, so with three sets
        /// they cover masks 1 to 7.
        /// </summary>
        private readonly int[][] combinationsInds;
        private readonly Action<IData> newMatrix;
        private readonly List<string> entryNames = new List<string>();
        private readonly List<int[]> entryInds = new List<int[]>();
        private readonly PictureBox diagram = new PictureBox {Dock = DockStyle.Fill, BackColor = Color.White};
        private readonly ListBox list = new ListBox {Dock = DockStyle.Fill};

        public VennControl(string[] colNames, bool[][] catCols, double[] countCol, int[] totalCounts, int[] exclusiveCounts,
            int[] countStat, IMatrixData data, int[][] totalsInds, int[][] exclusiveInds, int[][] occurenceInds,
            int[][] combinationsInds, Action<IData> newMatrix) {
            this.colNames = colNames;
            this.catCols = catCols;
            this.countCol = countCol;
            this.totalCounts = totalCounts;
            this.data = data;
            this.combinationsInds = combinationsInds;
            this.newMatrix = newMatrix;
            // Entry mask - 1 is the region of mask (mask 0, the rows in no set, is not listed).
            for (var mask = 1; mask < combinationsInds.Length; mask++) {
                // Masks 1, 2 and 4 have a single bit set, so they take the exclusive lists and
                // counts of sets 0, 1 and 2. Any other mask is named from its bits, so mask 5
                // becomes "A and C" for sets A, B, C.
                var single = Array.IndexOf(new[] {1, 2, 4}, mask);
                if (single >= 0) {
                    AddEntry(colNames[single] + " only", exclusiveInds[single], exclusiveCounts[single]);
                } else {
                    AddEntry(string.Join(" and ", SetNames(mask)), combinationsInds[mask], combinationsInds[mask].Length);
                }
            }
            // Whole-set and occurrence entries are added only after all region entries, so the
            // region at index mask - 1 stays in place.
            for (var s = 0; s < colNames.Length; s++) {
                AddEntry("All of " + colNames[s], totalsInds[s], totalCounts[s]);
            }
            for (var k = 0; k < occurenceInds.Length; k++) {
                // k starts at 0, so the first of these entries is the rows in no set.
                AddEntry("In exactly " + k + " sets", occurenceInds[k], countStat[k]);
            }
            var exportButton = new Button {Text = "Export rows", Dock = DockStyle.Bottom};
            exportButton.Click += (sender, e) => ExportSelected();
            var side = new Panel {Dock = DockStyle.Right, Width = 220};
            side.Controls.Add(list);
            side.Controls.Add(exportButton);
            diagram.Paint += (sender, e) => PaintDiagram(e.Graphics, diagram.Width, diagram.Height);
            diagram.MouseClick += (sender, e) => {
                var mask = MaskAt(e.X, e.Y, diagram.Width, diagram.Height);
                // Outside every circle the mask is 0, which gives -1 and clears the selection.
                // Setting SelectedIndex raises SelectedIndexChanged, which invalidates the diagram
                // and repaints the highlight.
                list.SelectedIndex = mask > 0 ? mask - 1 : -1;
            };
            list.SelectedIndexChanged += (sender, e) => diagram.Invalidate();
            Controls.Add(diagram);
            Controls.Add(side);
        }

        private void AddEntry(string name, int[] inds, int count) {
            entryNames.Add(name);
            entryInds.Add(inds);
            list.Items.Add(name + " (" + count + ")");
        }

        private IEnumerable<string> SetNames(int mask) {
            for (var s = 0; s < colNames.Length; s++) {
                if ((mask & (1 << s)) != 0) {
                    yield return colNames[s];
                }
            }
        }

        /// <summary>
        /// The rows of the chosen entry, with the number of sets each is in and their names.
        /// </summary>
        internal void ExportSelected() {
            var index = list.SelectedIndex;
            if (index < 0) {
                MessageBox.Show("Please choose a region or an entry of the list.");
                return;
            }
            var inds = entryInds[index];
            var result = (IMatrixData) data.Clone();
            result.ExtractRows(inds);
            // countCol and catCols are indexed by the row numbers in inds, so the new columns line
            // up with the extracted rows in the order of inds.
            var counts = new double[inds.Length];
            var sets = new string[inds.Length][];
            for (var i = 0; i < inds.Length; i++) {
                counts[i] = countCol[inds[i]];
                var names = new List<string>();
                // A row's set names follow the order of colNames; a row in sets 0 and 2 gets both
                // names.
                for (var s = 0; s < catCols.Length; s++) {
                    if (catCols[s][inds[i]]) {
                        names.Add(colNames[s]);
                    }
                }
                sets[i] = names.ToArray();
            }
            result.AddNumericColumn("Number of sets", "", counts);
            result.AddCategoryColumn("Sets", "", sets);
            result.Name = entryNames[index];
            newMatrix(result);
        }

        /// <summary>
        /// Circle centres and radius: 2 sets side by side, 3 sets as a triangle.
        /// </summary>
        private PointF[] Centers(int width, int height, out float r) {
            // With a 400 by 300 view, r = 81 and the two-set centres are (151.4, 150) and (248.6,
            // 150). That puts them 1.2r apart, so the circles overlap.
            r = Math.Min(width, height) * 0.27f;
            float cx = width / 2f, cy = height / 2f;
            return colNames.Length == 2
                ? new[] {new PointF(cx - 0.6f * r, cy), new PointF(cx + 0.6f * r, cy)}
                : new[] {new PointF(cx - 0.6f * r, cy - 0.35f * r), new PointF(cx + 0.6f * r, cy - 0.35f * r), new PointF(cx, cy + 0.65f * r)};
        }

        private int MaskAt(float x, float y, int width, int height) {
            var centers = Centers(width, height, out var r);
            var mask = 0;
            for (var s = 0; s < centers.Length; s++) {
                // Distances are compared squared and the boundary counts as inside. In the two-set
                // example, the point (200, 150) lies in both circles and gives mask 3.
                if ((x - centers[s].X) * (x - centers[s].X) + (y - centers[s].Y) * (y - centers[s].Y) <= r * r) {
                    mask |= 1 << s;
                }
            }
            return mask;
        }

        private void PaintDiagram(Graphics g, int width, int height) {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            var centers = Centers(width, height, out var r);
            // A view with zero width or height gives r = 0, and then nothing is drawn.
            if (r <= 0) {
                return;
            }
            // List index i maps to mask i + 1. Only values below combinationsInds.Length are
            // regions, so whole-set and occurrence entries get no highlight.
            var selected = list.SelectedIndex + 1;
            using (var font = new Font("Arial", 10))
            using (var bold = new Font("Arial", 10, FontStyle.Bold)) {
                if (selected > 0 && selected < combinationsInds.Length) {
                    // Starting from the whole view, the region is intersected with each circle
                    // whose bit is set and has every other circle cut out, which leaves exactly
                    // the area of that mask. It is filled before the circles so their translucent
                    // fills lie over it.
                    using (var region = new Region(new RectangleF(0, 0, width, height))) {
                        for (var s = 0; s < centers.Length; s++) {
                            using (var path = new GraphicsPath()) {
                                path.AddEllipse(centers[s].X - r, centers[s].Y - r, 2 * r, 2 * r);
                                if ((selected & (1 << s)) != 0) {
                                    region.Intersect(path);
                                } else {
                                    region.Exclude(path);
                                }
                            }
                        }
                        g.FillRegion(Brushes.Yellow, region);
                    }
                }
                for (var s = 0; s < centers.Length; s++) {
                    // Alpha 50 keeps the fills translucent, so overlaps mix their colours and the
                    // yellow still shows through.
                    using (var brush = new SolidBrush(Color.FromArgb(50, setColors[s])))
                    using (var pen = new Pen(setColors[s], 2)) {
                        g.FillEllipse(brush, centers[s].X - r, centers[s].Y - r, 2 * r, 2 * r);
                        g.DrawEllipse(pen, centers[s].X - r, centers[s].Y - r, 2 * r, 2 * r);
                    }
                    var label = colNames[s] + " (" + totalCounts[s] + ")";
                    var size = g.MeasureString(label, bold);
                    // Circles in the upper half get their label above them, others below; in the
                    // three-set layout the bottom circle is labelled underneath.
                    var above = centers[s].Y <= height / 2f;
                    g.DrawString(label, bold, Brushes.Black, centers[s].X - size.Width / 2,
                        above ? centers[s].Y - r - size.Height - 2 : centers[s].Y + r + 2);
                }
                for (var mask = 1; mask < combinationsInds.Length; mask++) {
                    var p = RegionCenter(mask, width, height);
                    // The number drawn in a region is the length of combinationsInds for that
                    // mask.
                    var text = combinationsInds[mask].Length.ToString();
                    var size = g.MeasureString(text, font);
                    g.DrawString(text, font, Brushes.Black, p.X - size.Width / 2, p.Y - size.Height / 2);
                }
            }
        }

        /// <summary>
        /// A point of the region near its centre, from a grid of points over the view.
        /// </summary>
        private PointF RegionCenter(int mask, int width, int height) {
            var points = new List<PointF>();
            // Samples an 80 by 80 grid; each sample runs MaskAt, which recomputes the centres.
            // This is done for every region on every paint.
            for (var x = 0f; x < width; x += width / 80f) {
                for (var y = 0f; y < height; y += height / 80f) {
                    if (MaskAt(x, y, width, height) == mask) {
                        points.Add(new PointF(x, y));
                    }
                }
            }
            // When no sample falls in the region, the label is placed at (0, 0).
            if (points.Count == 0) {
                return PointF.Empty;
            }
            float mx = 0, my = 0;
            foreach (var p in points) {
                mx += p.X / points.Count;
                my += p.Y / points.Count;
            }
            // The mean of a crescent-shaped region can lie outside it, so the label goes at the
            // sampled point nearest the mean, which is always inside the region.
            var best = points[0];
            foreach (var p in points) {
                if (Dist(p, mx, my) < Dist(best, mx, my)) {
                    best = p;
                }
            }
            return best;
        }

        /// <summary>
        /// Squared distance is enough because it is only used for comparisons.
        /// </summary>
        private static float Dist(PointF p, float x, float y) {
            return (p.X - x) * (p.X - x) + (p.Y - y) * (p.Y - y);
        }
    }
}
