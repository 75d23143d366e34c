/*
 * Paints a clustering result as a scrollable image: cells coloured from blue through white to red,
 * row labels on the right and rotated column labels below. The row tree sits on the left and the
 * column tree above, each with a band of cluster colours beside its leaves. All positions come
 * from fixed pixel sizes and the offsets MapX and MapY, which shrink when a tree is missing.
 * Screen rows map to data rows through GetRowModelInd, and tree leaves are placed through
 * ItemOrder.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BaseLib.Forms.Scroll;
using BaseLib.Graphic;
using BaseLibS.Graph;
using BaseLibS.Num.Cluster;

namespace PluginBase.Hclust
{
    /// <summary>
    /// Draws the heat map of a clustering result in view order (clustered columns first, then the
    /// display-only ones), the row tree on its left, the column tree above it, the clusters of a
    /// cut tree as coloured bands, and the row and column labels.
    /// </summary>
    internal class ClusterHeatMap : ISimpleScrollableControlModel
    {
        /// <summary>
        /// Pixel sizes of the layout: treeSize is the depth span from leaves to root, and bandSize
        /// is the cluster band between tree and map.
        /// </summary>
        private const int margin = 10;
        private const int treeSize = 120;
        private const int bandSize = 8;
        private const int cellWidth = 24;
        private const int cellHeight = 14;
        private const int rowLabelWidth = 150;
        private const int columnLabelHeight = 100;
        private readonly RowAndColumnClusterResult result;
        /// <summary>
        /// These are read once at construction, so the colour scale stays fixed for this object.
        /// </summary>
        private readonly double min, max;
        /// <summary>
        /// NaN means not cut yet, so DrawTree draws no dashed line.
        /// </summary>
        private double rowThreshold = double.NaN, columnThreshold = double.NaN;

        public ClusterHeatMap(RowAndColumnClusterResult result)
        {
            this.result = result;
            (min, max) = result.GetMinMaxValue();
        }

        public Action<string> ShowStatus { get; set; }

        /// <summary>
        /// An item order of null is treated as no tree: its area takes no space and nothing is
        /// drawn for it.
        /// </summary>
        private bool HasRowTree => result.RowClustering.ItemOrder != null;
        private bool HasColumnTree => result.ColumnClustering.ItemOrder != null;
        private int RowTreeWidth => HasRowTree ? treeSize + bandSize : 0;
        private int ColumnTreeHeight => HasColumnTree ? treeSize + bandSize : 0;
        private int MapX => margin + RowTreeWidth;
        private int MapY => margin + ColumnTreeHeight;

        /// <summary>
        /// For example, with a row tree MapX = 10 + 120 + 8 = 138; with 5 columns the total width
        /// is then 138 + 5·24 + 150 + 10 = 418.
        /// </summary>
        public int TotalWidth => MapX + result.ColumnCount * cellWidth + rowLabelWidth + margin;
        public int TotalHeight => MapY + result.RowCount * cellHeight + columnLabelHeight + margin;

        /// <summary>
        /// The largest merge distance of the row (or column) tree, NaN without a tree.
        /// </summary>
        internal double RootDistance(bool rows)
        {
            HierarchicalClusterNode[] nodes = (rows ? result.RowClustering : result.ColumnClustering).Nodes;
            double d = double.NaN;
            // The result is NaN when there are no nodes; the IsNaN test makes the first node's
            // distance the starting maximum.
            if (nodes == null) return d;
            foreach (HierarchicalClusterNode node in nodes)
            {
                if (double.IsNaN(d) || node.distance > d) d = node.distance;
            }
            return d;
        }

        internal void SetThreshold(bool rows, double threshold)
        {
            if (rows) rowThreshold = threshold;
            else columnThreshold = threshold;
        }

        public void Register(ISimpleScrollableControl control) { }

        public void OnPaint(Graphics g, int x, int y, int width, int height)
        {
            string[] columnNames = result.GetColumnNames();
            // Only rows inside y to y + height are drawn. With MapY 138 and y 200 the first row is
            // (200 - 138) / 14 = 4. A y above the map gives a quotient of zero or less, which is
            // clamped to 0.
            int firstRow = Math.Max(0, (y - MapY) / cellHeight);
            int lastRow = Math.Min(result.RowCount - 1, (y + height - MapY) / cellHeight);
            for (int i = firstRow; i <= lastRow; i++)
            {
                int row = result.GetRowModelInd(i);
                float[] values = result.GetExpressionRow(row);
                for (int j = 0; j < values.Length; j++)
                {
                    using (Brush b = new SolidBrush(GetColor(values[j]).ToColor()))
                    {
                        g.FillRectangle(b, MapX + j * cellWidth, MapY + i * cellHeight, cellWidth, cellHeight);
                    }
                    if (result.cellBorderLineWidth > 0)
                    {
                        using (Pen p = new Pen(result.cellBorderColor.ToColor(), result.cellBorderLineWidth))
                        {
                            g.DrawRectangle(p, MapX + j * cellWidth, MapY + i * cellHeight, cellWidth, cellHeight);
                        }
                    }
                }
                g.DrawString(GetRowLabel(row), SystemFonts.DefaultFont, Brushes.Black,
                    MapX + result.ColumnCount * cellWidth + 4, MapY + i * cellHeight);
            }
            for (int j = 0; j < columnNames.Length; j++)
            {
                // Each label starts at its column's lower right corner, 4 pixels below the map,
                // turned 90 degrees so it runs downward. Rotation and translation are undone in
                // reverse order, so the next label starts from the original transform.
                g.TranslateTransform(MapX + j * cellWidth + cellWidth, MapY + result.RowCount * cellHeight + 4);
                g.RotateTransform(90);
                g.DrawString(columnNames[j], SystemFonts.DefaultFont, Brushes.Black, 0, 0);
                g.RotateTransform(-90);
                g.TranslateTransform(-(MapX + j * cellWidth + cellWidth), -(MapY + result.RowCount * cellHeight + 4));
            }
            if (HasRowTree)
            {
                DrawTree(g, result.RowClustering, true, rowThreshold);
            }
            if (HasColumnTree)
            {
                DrawTree(g, result.ColumnClustering, false, columnThreshold);
            }
        }

        /// <summary>
        /// The first string column of the row, or its number when there is none.
        /// </summary>
        private string GetRowLabel(int row)
        {
            return result.StringColumnCount > 0 ? result.StringColumns[0][row] : (row + 1).ToString();
        }

        /// <summary>
        /// Blue at the smallest value of the clustered columns, white in the middle, red at the
        /// largest; invalid values in <see cref="RowAndColumnClusterResult.invalidColor"/>.
        /// </summary>
        private Color2 GetColor(float v)
        {
            if (float.IsNaN(v) || float.IsInfinity(v)) return result.invalidColor;
            // t is the value's place between min and max, clamped to 0..1, or 0.5 (white) when min
            // equals max. c falls from 255 at t 0.5 to 0 at either end. For example, t 0.25 gives
            // c 128 and light blue (128, 128, 255), while t 1 gives pure red.
            double t = max > min ? Math.Max(0, Math.Min(1, (v - min) / (max - min))) : 0.5;
            int c = (int)Math.Round(255 * (1 - Math.Abs(2 * t - 1)));
            return t < 0.5 ? Color2.FromArgb(c, c, 255) : Color2.FromArgb(255, c, c);
        }

        /// <summary>
        /// Draws a tree with its leaves along the heat map: the row tree to the left, growing
        /// leftwards, the column tree above, growing upwards. The band next to the leaves shows the
        /// clusters, and a dashed line the distance at which the tree was cut.
        /// </summary>
        private void DrawTree(Graphics g, ClusterResult clustering, bool rows, double threshold)
        {
            HierarchicalClusterNode[] nodes = clustering.Nodes;
            double maxDist = RootDistance(rows);
            // A zero or NaN root distance is replaced by 1 so that the division below is defined.
            if (!(maxDist > 0)) maxDist = 1;
            int cell = rows ? cellHeight : cellWidth;
            int start = rows ? MapY : MapX;
            // Leaves sit just short of the band: for rows x = 138 - 8 = 130. A node at the root
            // distance lands treeSize further out, at x = 10.
            int leafDepth = (rows ? MapX : MapY) - bandSize;
            float[] pos = new float[nodes.Length];
            float[] depth = new float[nodes.Length];
            // A child index of 0 or more is a leaf item, centred in the cell that ItemOrder gives
            // it. A negative index c means node -1 - c, whose position must already be set, so
            // every node must follow its child nodes in Nodes. For example, on the row tree a leaf
            // with ItemOrder 3 lies at MapY + 3.5·14.
            Func<int, float> posOf = c => c >= 0 ? start + (clustering.ItemOrder[c] + 0.5f) * cell : pos[-1 - c];
            Func<int, float> depthOf = c => c >= 0 ? leafDepth : depth[-1 - c];
            for (int k = 0; k < nodes.Length; k++)
            {
                HierarchicalClusterNode node = nodes[k];
                pos[k] = (posOf(node.left) + posOf(node.right)) / 2;
                depth[k] = leafDepth - (float)(node.distance / maxDist * treeSize);
                // Each merge is drawn as a crossbar at its own depth, plus one leg back to each
                // child's depth.
                DrawLine(g, rows, posOf(node.left), depth[k], posOf(node.right), depth[k]);
                DrawLine(g, rows, posOf(node.left), depth[k], posOf(node.left), depthOf(node.left));
                DrawLine(g, rows, posOf(node.right), depth[k], posOf(node.right), depthOf(node.right));
            }
            int n = 0;
            // Clusters are coloured by their order in ClusterIds. Each member item fills a
            // cell-sized piece of the band between tree and map.
            foreach (string id in clustering.ClusterIds)
            {
                using (Brush b = new SolidBrush(GraphUtil.GetPredefinedColor(n++).ToColor()))
                {
                    foreach (int item in clustering.DataIndicesFromCluster(id))
                    {
                        int p = start + clustering.ItemOrder[item] * cell;
                        if (rows) g.FillRectangle(b, leafDepth, p, bandSize, cell);
                        else g.FillRectangle(b, p, leafDepth, cell, bandSize);
                    }
                }
            }
            if (!double.IsNaN(threshold))
            {
                // A threshold above the root is drawn at the root, and the line spans the full
                // length of the map.
                float d = leafDepth - (float)(Math.Min(threshold, maxDist) / maxDist * treeSize);
                using (Pen p = new Pen(Color.Red) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                {
                    if (rows) g.DrawLine(p, d, start, d, start + result.RowCount * cell);
                    else g.DrawLine(p, start, d, start + result.ColumnCount * cell, d);
                }
            }
        }

        /// <summary>
        /// A line given along the leaves (pos) and across them (depth).
        /// </summary>
        private static void DrawLine(Graphics g, bool rows, float pos1, float depth1, float pos2, float depth2)
        {
            // On the row tree the leaves run vertically, so position becomes y and depth becomes
            // x.
            if (rows) g.DrawLine(Pens.Black, depth1, pos1, depth2, pos2);
            else g.DrawLine(Pens.Black, pos1, depth1, pos2, depth2);
        }

        public void OnMouseMove(MouseEventArgs e)
        {
            int i = (e.Y - MapY) / cellHeight;
            int j = (e.X - MapX) / cellWidth;
            // These are checked separately because integer division truncates toward zero, so a
            // pointer up to one cell left of or above the map would otherwise count as cell 0.
            if (e.Y < MapY || e.X < MapX || i >= result.RowCount || j >= result.ColumnCount) return;
            int row = result.GetRowModelInd(i);
            ShowStatus?.Invoke(GetRowLabel(row) + ", " + result.GetColumnNames()[j] + ": " + result.GetExpressionRow(row)[j]);
        }

        public void OnMouseDown(MouseEventArgs e) { }
        public void OnMouseUp(MouseEventArgs e) { }
        public void OnMouseDoubleClick(MouseEventArgs e) { }
    }
}
