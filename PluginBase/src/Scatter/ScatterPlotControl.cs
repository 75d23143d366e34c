/*
 * A user control that puts a scatter plot view beside a tab strip holding one or more data-layer
 * panels followed by a single "Curves" tab. The constructor wires the view's delegates for colors,
 * color range, point and polygon properties and equation drawing to this control and to the result
 * object. Label settings, color lookups, range updates and selection sync all go through the first
 * panel, dataPanels[0], so that panel must always exist. Extra layers are added and removed at
 * runtime, keeping the Curves tab last and the "DataN" tab titles consecutive.
 */
using System;
using System.Windows.Forms;
using BaseLibS.Graph;
using Utils.Util;
using System.Collections.Generic;
using PerseusApi.Generic;
using System.ComponentModel;
using BaseLibS.Calc;
using BaseLibS.Symbol;
using Color = BaseLibS.Graph.Color2;
using DashStyle = BaseLibS.Graph.DashStyle2;

namespace PluginBase.Scatter {
	public class ScatterPlotControl : UserControl, IScatterPlotParent {
		/// <summary>
		/// Callback handed in by the host; kept here for the child views that reach back through
		/// ScatterPlotControl.
		/// </summary>
		internal readonly Action<IData> createNewMatrix;
		/// <summary>
		/// Panels in tab order; page i of dataTabControl holds panel i, and the Curves page sits at
		/// index Count.
		/// </summary>
		private readonly List<ScatterPlotDataView> dataPanels = new List<ScatterPlotDataView>();
		internal readonly ScatterPlotResult result;
		private IContainer components = null;
		private SplitContainer splitContainer1;
		internal ScatterPlotView scatterPlotView;
		private TabControl dataTabControl;

		public ScatterPlotControl(ScatterPlotResult result, Action<IData> createNewMatrix) {
			InitializeComponent();
			scatterPlotView.AddXAxisTypeButtons();
			scatterPlotView.AddYAxisTypeButtons();
			// Data-layer buttons are added only in non-public builds.
			if (!Utils.BuildType.publicVersion) {
				scatterPlotView.AddDataLayerButtons();
			}
			this.result = result;
			this.createNewMatrix = createNewMatrix;
			var scatterPlotLinesControl = new ScatterPlotLinesControl();
			var newPanel = CreateDataPanel();
			newPanel.Dock = DockStyle.Fill;
			newPanel.Margin = new Padding(0);
			dataPanels.Add(newPanel);
			var dataPage = new TabPage { Text = "Data" };
			dataPage.Controls.Add(newPanel);
			dataTabControl.TabPages.Add(dataPage);
			var curvePage = new TabPage { Text = "Curves" };
			curvePage.Controls.Add(scatterPlotLinesControl);
			scatterPlotLinesControl.Dock = DockStyle.Fill;
			scatterPlotLinesControl.Margin = new Padding(0);
			dataTabControl.TabPages.Add(curvePage);
			scatterPlotLinesControl.ScatterPlotControl = this;
			scatterPlotLinesControl.Init();
			scatterPlotView.ScatterPlotControl = this;
			// With no data columns the view gets empty X and Y value sets so it can initialise
			// before any column is chosen.
			if (result.dataColumnNames.Length == 0) {
				scatterPlotView.XValues =
					new Utils.Util.ScatterPlotValues(new double[] { });
				scatterPlotView.YValues =
					new Utils.Util.ScatterPlotValues(new double[] { });
				scatterPlotView.InitScatterPlotData();
			}
			scatterPlotView.SetLabels(result.labelNameInfo.GetRowNames());
			scatterPlotView.scatterPlotWf.scatterPlotPlane.getColor =
				GetColor;
			scatterPlotView.scatterPlotWf.scatterPlotPlane.setMinMax =
				SetMinMax;
			scatterPlotView.SelectionChanged +=
				PlotDataSelectionChanged;
			scatterPlotView.GetPointProperties = result.GetPointProperties;
			scatterPlotView.GetPolygonProperties =
				result.GetPolygonProperties;
			scatterPlotView.GetPolygonCount = result.GetPolygonCount;
			scatterPlotView.GetPolygon = result.GetPolygon;
			scatterPlotView.DrawFunctions = DrawFunctions;
			// Runs initialisation again once the delegates above are assigned, so the empty plot
			// is built with them in place.
			if (result.dataColumnNames.Length == 0) {
				scatterPlotView.InitScatterPlotData();
			}
		}

		/// <summary>
		/// These label settings come from the first panel only, whatever the number of layers.
		/// </summary>
		public bool CutLabels => dataPanels[0].CutLabels;

		public bool ShowSelectedLabels => dataPanels[0].ShowSelectedLabels;

		public float LabelFontSize => dataPanels[0].LabelFontSize;

		public FontStyle2 LabelFontStyle => dataPanels[0].LabelFontStyle;

		public void ProvideXData() {
			dataPanels[0].XDataComboBoxSelectedIndexChanged();
		}

		public void ProvideYData() {
			dataPanels[0].YDataComboBoxSelectedIndexChanged();
		}

		/// <summary>
		/// Creates a panel bound to this control, fills its label choices and seeds its color
		/// scale; the caller places it on a tab.
		/// </summary>
		private ScatterPlotDataView CreateDataPanel() {
			var scatterPlotDataView = new ScatterPlotDataView();
			scatterPlotDataView.ScatterPlotControl = this;
			scatterPlotDataView.Init();
			scatterPlotDataView.SetLabelOptions(result.labelColumNames);
			// Six color stops at positions 0 to 1; the first stop has alpha 0, so the lowest
			// values draw transparent.
			scatterPlotDataView.ColorsForm.ColorScale?.InitColors(new[] {
				Color.FromArgb(0, 0, 255, 0),
				Color.Yellow,
				Color.Orange,
				Color.Red,
				Color.Blue,
				Color.Cyan
			}, new double[] { 0, 0.05, 0.1, 0.25, 0.5, 1 });
			// Recoloring the plot plane on scale changes is hooked up only when the panel has a
			// color scale.
			if (scatterPlotDataView.ColorsForm.ColorScale != null) {
				scatterPlotDataView.ColorsForm.ColorScale.OnColorChange +=
					scatterPlotView.scatterPlotWf.scatterPlotPlane.UpdateColor;
			}
			return scatterPlotDataView;
		}

		/// <summary>
		/// Maps a value to a color using the first panel's scale; the plot plane calls it through
		/// getColor.
		/// </summary>
		internal Color GetColor(double x) {
			return dataPanels[0].ColorsForm.ColorScale.GetColor(x);
		}

		internal void SetMinMax(double min, double max) {
			if (dataPanels[0].ColorsForm.ColorScale != null) {
				// A locked scale ignores one range update: that call only unlocks it, and the next
				// call sets Min and Max.
				if (dataPanels[0].ColorsForm.ColorScale.Locked) {
					dataPanels[0].ColorsForm.ColorScale.Locked = false;
				} else {
					dataPanels[0].ColorsForm.ColorScale.Max = max;
					dataPanels[0].ColorsForm.ColorScale.Min = min;
				}
			}
		}

		/// <summary>
		/// Draws every equation from the result over the plot, using the view's model/view
		/// coordinate converters.
		/// </summary>
		private void DrawFunctions(IGraphics g, int width, int height,
			Func<double, int, int> modelToViewX,
			Func<double, int, int> modelToViewY,
			Func<int, int, double> viewToModelX,
			Func<int, int, double> viewToModelY) {
			int functionCnt = result.GetEquationCount();
			for (int f = 0; f < functionCnt; f++) {
				Function function = result.GetEquation(f);
				EquationProperties properties =
					result.GetEquationProperties(f);
				// Defaults used when an equation has no properties: width 1, black, solid.
				int lineWidth = 1;
				Color lineColor = Color.Black;
				DashStyle lineDash = DashStyle.Solid;
				if (properties != null) {
					lineWidth = properties.LineWidth;
					lineColor = properties.LineColor;
					lineDash = properties.LineDashStyle;
				}
				// A width of 0 hides the curve.
				if (lineWidth == 0) {
					continue;
				}
				bool inverse = properties.Inverse;
				// Inverse curves are traced with the Y view-to-model converter, normal ones with
				// the X converter.
				if (inverse) {
					DrawUtil.DrawFunctionInverse(function, g, width, height,
						lineColor, lineWidth, lineDash,
						properties.MinX, properties.MaxX,
						modelToViewX, modelToViewY, viewToModelY);
				} else {
					DrawUtil.DrawFunction(function, g, width, height, lineColor,
						lineWidth, lineDash, properties.MinX, properties.MaxX,
						modelToViewX, modelToViewY, viewToModelX);
				}
			}
		}

		/// <summary>
		/// Pushes the plot's selected rows into the first data panel.
		/// </summary>
		private void PlotDataSelectionChanged(object sender, EventArgs e) {
			dataPanels[0].SetSelectedRowsAndMove(
				scatterPlotView.Selection);
		}

		public void AddDataLayer() {
			// Going from one layer to two renames the lone "Data" tab to "Data1" and enables
			// removal.
			if (dataPanels.Count == 1) {
				dataTabControl.TabPages[0].Text = "Data1";
				scatterPlotView.removeDataLayerButton.Enabled = true;
			}
			var scatterPlotDataView = CreateDataPanel();
			dataPanels.Add(scatterPlotDataView);
			var page = new TabPage { Text = "Data" + dataPanels.Count };
			page.Controls.Add(scatterPlotDataView);
			// Inserts just before the Curves tab; with two panels the new page lands at index 1
			// and Curves moves to 2.
			dataTabControl.TabPages.Insert(dataPanels.Count - 1, page);
		}

		public void RemoveDataLayer() {
			if (dataPanels.Count == 1) {
				return;
			}
			// The selected tab decides which layer is removed.
			int layer = dataTabControl.SelectedIndex;
			// Index equal to the panel count is the Curves tab, which is never removed.
			if (layer == dataPanels.Count) {
				return;
			}
			dataTabControl.TabPages.RemoveAt(layer);
			dataPanels.RemoveAt(layer);
			if (dataPanels.Count == 1) {
				dataTabControl.TabPages[0].Text = "Data";
			} else {
				// Renumbers every tab except the last (Curves); removing index 1 from Data1,
				// Data2, Data3 yields Data1, Data2.
				for (int i = 0; i < dataTabControl.TabPages.Count - 1; i++) {
					dataTabControl.TabPages[i].Text = "Data" + (i + 1);
				}
			}
			// With one layer left the remove button is disabled again, matching the first check in
			// this method.
			if (dataPanels.Count == 1) {
				scatterPlotView.removeDataLayerButton.Enabled = false;
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: a split container with the plot view on the left (401 px) and the tab
		/// control on the right.
		/// </summary>
		private void InitializeComponent() {
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(ScatterPlotControl));
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.scatterPlotView = new PluginBase.Scatter.ScatterPlotView();
			this.dataTabControl = new System.Windows.Forms.TabControl();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.scatterPlotView);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.dataTabControl);
			this.splitContainer1.Size = new System.Drawing.Size(670, 463);
			this.splitContainer1.SplitterDistance = 401;
			this.splitContainer1.TabIndex = 0;
			// 
			// scatterPlotView
			// 
			this.scatterPlotView.AxisModeX = AxisMode.Linear;
			this.scatterPlotView.AxisModeY = AxisMode.Linear;
			this.scatterPlotView.ColorLabel = null;
			this.scatterPlotView.ColorMax = double.NaN;
			this.scatterPlotView.ColorMin = double.NaN;
			this.scatterPlotView.ColorValues = null;
			this.scatterPlotView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.scatterPlotView.Labels = null;
			this.scatterPlotView.Location = new System.Drawing.Point(0, 0);
			this.scatterPlotView.Margin = new System.Windows.Forms.Padding(0);
			this.scatterPlotView.Name = "scatterPlotView";
			this.scatterPlotView.ScatterPlotControl = null;
			this.scatterPlotView.Selection = new int[0];
			this.scatterPlotView.SelectionColor = BaseLibS.Graph.Color2.DarkOrange;
			this.scatterPlotView.Size = new System.Drawing.Size(401, 463);
			this.scatterPlotView.TabIndex = 0;
			this.scatterPlotView.XLabel = "x";
			this.scatterPlotView.XValues = null;
			this.scatterPlotView.YLabel = "y";
			this.scatterPlotView.YValues = null;
			this.scatterPlotView.ZLabel = "y";
			// 
			// dataTabControl
			// 
			this.dataTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataTabControl.Location = new System.Drawing.Point(0, 0);
			this.dataTabControl.Margin = new System.Windows.Forms.Padding(0);
			this.dataTabControl.Name = "dataTabControl";
			this.dataTabControl.SelectedIndex = 0;
			this.dataTabControl.Size = new System.Drawing.Size(265, 463);
			this.dataTabControl.TabIndex = 0;
			// 
			// ScatterPlotControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer1);
			this.Name = "ScatterPlotControl";
			this.Size = new System.Drawing.Size(670, 463);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}
