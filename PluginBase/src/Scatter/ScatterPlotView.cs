/*
 * Holds the data, labels and appearance callbacks of one scatter plot and hosts a ScatterPlotWf
 * that draws them through its ScatterPlotPlane. Setting the value properties does not redraw, so
 * InitScatterPlotData must be called afterwards to recompute the ranges. The tool strip stays
 * hidden until axis-mode or data-layer buttons are added. Those buttons only call into
 * ScatterPlotControl and do nothing while it is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BaseLibS.Graph;
using BaseLibS.Symbol;
using Utils.Util;

namespace PluginBase.Scatter
{
    /// <summary>
    /// A scatter plot of XValues against YValues, with a tool strip for the axis modes and the data
    /// layers. How points, polygons and equations look comes from the callbacks.
    /// </summary>
    public class ScatterPlotView : UserControl
    {
        public readonly ScatterPlotWf scatterPlotWf;
        public ToolStripButton removeDataLayerButton;
        private readonly ToolStrip toolStrip = new ToolStrip {Visible = false};

        public ScatterPlotView()
        {
            // The child gets this view, and while painting it reads the values, labels and
            // callbacks from here.
            scatterPlotWf = new ScatterPlotWf(this) {Dock = DockStyle.Fill};
            Controls.Add(scatterPlotWf);
            Controls.Add(toolStrip);
        }

        public AxisMode AxisModeX { get; set; }
        public AxisMode AxisModeY { get; set; }
        public string XLabel { get; set; }
        public string YLabel { get; set; }
        public string ZLabel { get; set; }
        public string ColorLabel { get; set; }
        public ScatterPlotValues XValues { get; set; }
        public ScatterPlotValues YValues { get; set; }
        public ScatterPlotValues ColorValues { get; set; }

        /// <summary>
        /// The range of the colour scale; NaN takes it from the colour values.
        /// </summary>
        public double ColorMin { get; set; } = double.NaN;

        /// <summary>
        /// NaN takes the maximum from the colour values.
        /// </summary>
        public double ColorMax { get; set; } = double.NaN;
        public string[] Labels { get; set; }
        public IScatterPlotParent ScatterPlotControl { get; set; }
        public Color2 SelectionColor { get; set; } = Color2.DarkOrange;
        public Func<int, SymbolProperties> GetPointProperties { get; set; }
        public Func<int, PolygonProperties> GetPolygonProperties { get; set; }
        public Func<int> GetPolygonCount { get; set; }
        public Func<int, PolygonData> GetPolygon { get; set; }
        public DrawFunctionsDelegate DrawFunctions { get; set; }

        /// <summary>
        /// Raised when the user selects points in the plot.
        /// </summary>
        public event EventHandler SelectionChanged;

        internal void OnSelectionChanged() => SelectionChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Setting the selection repaints the plot but does not raise SelectionChanged.
        /// </summary>
        public int[] Selection
        {
            get => scatterPlotWf.scatterPlotPlane.Selection;
            set
            {
                scatterPlotWf.scatterPlotPlane.Selection = value;
                scatterPlotWf.Invalidate();
            }
        }

        public bool IsSelected(int i) => scatterPlotWf.scatterPlotPlane.IsSelected(i);

        /// <summary>
        /// Takes the ranges of new values and redraws.
        /// </summary>
        public void InitScatterPlotData()
        {
            scatterPlotWf.scatterPlotPlane.InitRanges();
            scatterPlotWf.Invalidate();
        }

        /// <summary>
        /// Redraws after the point properties changed.
        /// </summary>
        public void InvalidateData() => scatterPlotWf.Invalidate();

        public void SetLabels(IList<string> labels)
        {
            // A null list clears the labels, so no point text is drawn.
            Labels = labels?.ToArray();
            scatterPlotWf.Invalidate();
        }

        public void AddXAxisTypeButtons() => AddAxisTypeButton("X axis", m => AxisModeX = m, () => ScatterPlotControl?.ProvideXData());

        public void AddYAxisTypeButtons() => AddAxisTypeButton("Y axis", m => AxisModeY = m, () => ScatterPlotControl?.ProvideYData());

        private void AddAxisTypeButton(string text, Action<AxisMode> set, Action provide)
        {
            ToolStripDropDownButton b = new ToolStripDropDownButton(text);
            // One menu item is created per AxisMode value. Choosing one first stores the mode,
            // then asks the parent for that axis's data.
            foreach (AxisMode m in Enum.GetValues(typeof(AxisMode)))
            {
                b.DropDownItems.Add(m.ToString(), null, (s, e) =>
                {
                    set(m);
                    provide();
                });
            }
            toolStrip.Items.Add(b);
            toolStrip.Visible = true;
        }

        public void AddDataLayerButtons()
        {
            ToolStripButton add = new ToolStripButton("Add layer");
            add.Click += (s, e) => ScatterPlotControl?.AddDataLayer();
            // The button starts disabled. Because it is a public field, code outside this class
            // decides when it becomes usable.
            removeDataLayerButton = new ToolStripButton("Remove layer") {Enabled = false};
            removeDataLayerButton.Click += (s, e) => ScatterPlotControl?.RemoveDataLayer();
            toolStrip.Items.Add(add);
            toolStrip.Items.Add(removeDataLayerButton);
            toolStrip.Visible = true;
        }
    }
}
