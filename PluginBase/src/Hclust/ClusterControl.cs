/*
 * Hosts the clustering heat map in a scroll control under a tool strip. A typed threshold cuts the
 * row or column tree into clusters, which the heat map then draws as bands with a dashed cut line.
 * The export buttons hand the clusters to the given callback as a new matrix. Status text from
 * hovering and cutting goes out through UpdateStatusLabel.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using BaseLib.Forms.Scroll;
using PerseusApi.Generic;

namespace PluginBase.Hclust
{
    /// <summary>
    /// The view of a clustering result: the heat map with its trees, a threshold at which a tree
    /// is cut into clusters, and the export of the row or column clusters as a new matrix.
    /// </summary>
    public class ClusterControl : UserControl
    {
        private readonly ClusterHeatMap heatMap;
        private readonly SimpleScrollableControl heatMapControl;
        private readonly ToolStripTextBox thresholdBox;
        internal readonly ToolStripButton cutRowsButton;
        internal readonly ToolStripButton cutColumnsButton;
        internal readonly ToolStripButton exportRowsButton;
        internal readonly ToolStripButton exportColumnsButton;

        public ClusterControl(RowAndColumnClusterResult result, Action<IData> newMatrix)
        {
            // The lambda reads UpdateStatusLabel only when it runs, so a handler assigned after
            // construction still gets hover messages.
            heatMap = new ClusterHeatMap(result) { ShowStatus = s => UpdateStatusLabel?.Invoke(s) };
            heatMapControl = new SimpleScrollableControl { Dock = DockStyle.Fill, Client = heatMap };
            // The text is written and parsed in invariant culture, so the default survives a round
            // trip in any locale.
            thresholdBox = new ToolStripTextBox { Text = GetDefaultThreshold().ToString("G4", CultureInfo.InvariantCulture) };
            // Cutting needs a tree. A clustering without an item order gets a disabled button,
            // just as the heat map draws no tree for it.
            cutRowsButton = new ToolStripButton("Cut rows") { Enabled = result.RowClustering.ItemOrder != null };
            cutColumnsButton = new ToolStripButton("Cut columns") { Enabled = result.ColumnClustering.ItemOrder != null };
            exportRowsButton = new ToolStripButton("Export rows");
            exportColumnsButton = new ToolStripButton("Export columns");
            cutRowsButton.Click += (sender, e) => Cut(result.RowClustering, true);
            cutColumnsButton.Click += (sender, e) => Cut(result.ColumnClustering, false);
            exportRowsButton.Click += (sender, e) => result.ExportRowClusters(newMatrix);
            exportColumnsButton.Click += (sender, e) => result.ExportColumnClusters(newMatrix);
            ToolStrip toolStrip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden, LayoutStyle = ToolStripLayoutStyle.Flow };
            toolStrip.Items.AddRange(new ToolStripItem[]
            {
                new ToolStripLabel("Threshold"), thresholdBox, cutRowsButton, cutColumnsButton, new ToolStripSeparator(),
                exportRowsButton, exportColumnsButton
            });
            // The filling heat map is added before the top-docked tool strip, so docking gives the
            // strip its space first and the map takes the rest.
            Controls.Add(heatMapControl);
            Controls.Add(toolStrip);
        }

        public Action<string> UpdateStatusLabel { get; set; }

        /// <summary>
        /// Half the root distance of the row tree, or else of the column tree.
        /// </summary>
        private double GetDefaultThreshold()
        {
            // If the row tree's root merge lies at 8.4, the box starts at 4.2. With neither tree
            // the result is NaN.
            double root = heatMap.RootDistance(true);
            return (double.IsNaN(root) ? heatMap.RootDistance(false) : root) / 2;
        }

        private void Cut(ClusterResult clustering, bool rows)
        {
            if (!double.TryParse(thresholdBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double threshold))
            {
                MessageBox.Show("Please enter a number as threshold.");
                return;
            }
            // Clusters are defined before the status count is read and before Invalidate repaints
            // the bands and cut line, so both reflect the new threshold.
            clustering.DefineClusters(threshold);
            heatMap.SetThreshold(rows, threshold);
            UpdateStatusLabel?.Invoke(clustering.ClusterIds.Count() + (rows ? " row" : " column") + " clusters");
            heatMapControl.Invalidate();
        }
    }
}
