using System;
using System.Windows.Forms;
using BaseLibS.Graph;

namespace PluginBase.Box {
    /// <summary>
    /// Shows a BoxPlotView of the result under a tool strip that clears the selection and saves
    /// the plot as an image.
    /// </summary>
    public class BoxPlotControl : UserControl {
        internal readonly BoxPlotResult plotResult;
        internal int fontSize = 9;
        private readonly BoxPlotView view;

        public BoxPlotControl(BoxPlotResult plotResult) {
            this.plotResult = plotResult;
            view = new BoxPlotView {Dock = DockStyle.Fill, BoxPlotControl = this};
            view.Init();
            ToolStrip toolStrip = new ToolStrip();
            toolStrip.Items.Add(new ToolStripButton("Clear selection", null, (s, e) => ClearSelectionButtonClick()));
            toolStrip.Items.Add(new ToolStripButton("Export image", null, (s, e) => view.Print()));
            Controls.Add(view);
            Controls.Add(toolStrip);
        }

        public Color2 SelectionColor => Color2.Red;

        public void ClearSelectionButtonClick() {
            view.SetSelection(new int[0], false);
        }

        public Color2 GetColumnColor(int col) {
            return Color2.Black;
        }
    }
}
