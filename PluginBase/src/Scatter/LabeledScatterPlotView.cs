/*
 * A user control that docks a ScatterPlotView under a tool strip and passes most plot properties
 * and calls straight through to that view. The tool strip's combo box reports label-column choices
 * to a callback set by SetLabelOptions. Its button opens a colour dialog, stores the chosen colour
 * on the view, repaints the view and raises SelectionColorChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BaseLib.Graphic;
using BaseLibS.Graph;
using BaseLibS.Symbol;
using Utils.Util;

namespace PluginBase.Scatter
{
    /// <summary>
    /// A <see cref="ScatterPlotView"/> (<see cref="mainView"/>) under a tool strip that chooses the
    /// label column and the selection colour.
    /// </summary>
    public class LabeledScatterPlotView : UserControl
    {
        public readonly ScatterPlotView mainView = new ScatterPlotView {Dock = DockStyle.Fill};
        private readonly ToolStripComboBox labelBox = new ToolStripComboBox {DropDownStyle = ComboBoxStyle.DropDownList};
        private Action<int> labelChange;

        public LabeledScatterPlotView()
        {
            ToolStripButton selectionColorButton = new ToolStripButton("Selection color");
            selectionColorButton.Click += (s, e) =>
            {
                ColorDialog d = new ColorDialog {Color = SelectionColor.ToColor()};
                // Cancelling the dialog leaves the colour unchanged and raises no event.
                if (d.ShowDialog() != DialogResult.OK) return;
                SelectionColor = d.Color.ToColor2();
                SelectionColorChanged?.Invoke(SelectionColor);
            };
            // The handler reads labelChange when the event fires, not when it is attached, so
            // SetLabelOptions can replace the callback later.
            labelBox.SelectedIndexChanged += (s, e) => labelChange?.Invoke(labelBox.SelectedIndex);
            ToolStrip toolStrip = new ToolStrip();
            toolStrip.Items.Add(new ToolStripLabel("Labels"));
            toolStrip.Items.Add(labelBox);
            toolStrip.Items.Add(selectionColorButton);
            // The filling view is added before the tool strip, which docks at the top by default.
            // The tool strip therefore takes its band first, and the view fills what is left.
            Controls.Add(mainView);
            Controls.Add(toolStrip);
        }

        /// <summary>
        /// Called with the new colour when the user chooses a selection colour.
        /// </summary>
        public Action<Color2> SelectionColorChanged { get; set; }

        public Color2 SelectionColor
        {
            get => mainView.SelectionColor;
            set
            {
                mainView.SelectionColor = value;
                // Passing true also repaints the view's child controls.
                mainView.Invalidate(true);
            }
        }

        public int[] Selection { get => mainView.Selection; set => mainView.Selection = value; }
        public string XLabel { get => mainView.XLabel; set => mainView.XLabel = value; }
        public string YLabel { get => mainView.YLabel; set => mainView.YLabel = value; }
        public ScatterPlotValues XValues { get => mainView.XValues; set => mainView.XValues = value; }
        public ScatterPlotValues YValues { get => mainView.YValues; set => mainView.YValues = value; }
        public Func<int, SymbolProperties> GetPointProperties { get => mainView.GetPointProperties; set => mainView.GetPointProperties = value; }
        public Func<int, PolygonProperties> GetPolygonProperties { get => mainView.GetPolygonProperties; set => mainView.GetPolygonProperties = value; }
        public Func<int> GetPolygonCount { get => mainView.GetPolygonCount; set => mainView.GetPolygonCount = value; }
        public Func<int, PolygonData> GetPolygon { get => mainView.GetPolygon; set => mainView.GetPolygon = value; }
        public void InitScatterPlotData() => mainView.InitScatterPlotData();
        public void InvalidateData() => mainView.InvalidateData();
        public bool IsSelected(int i) => mainView.IsSelected(i);
        public void SetLabels(IList<string> labels) => mainView.SetLabels(labels);

        /// <summary>
        /// Offers the label columns; choosing one calls onChange with its index.
        /// </summary>
        public void SetLabelOptions(IList<string> names, int selectedIndex, Action<int> onChange)
        {
            // Clearing the callback first means that SelectedIndexChanged events raised by Clear
            // and by setting the index reach no caller. The new callback sees only choices the
            // user makes afterwards.
            labelChange = null;
            labelBox.Items.Clear();
            foreach (string name in names) labelBox.Items.Add(name);
            // An index outside the list leaves no item selected.
            if (selectedIndex >= 0 && selectedIndex < names.Count) labelBox.SelectedIndex = selectedIndex;
            labelChange = onChange;
        }
    }
}
