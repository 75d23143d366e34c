/*
 * Connects the workflow model to the screen: a tab area with one DataMainControl per data item, a
 * workflow graph panel, a properties panel and a status strip. Init builds ribbon tabs from the
 * loaded plugins, and each click finds its plugin by name and calls a handler. Each handler reads
 * the active tab's data, asks for parameters in a dialog and passes the work to WorkflowModel with
 * callbacks for status, progress, new data, redraws and messages. Tabs and the model's
 * repositories share the (id, data type) key, and the model's removal events take tabs away again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BaseLib.Forms.Base;
using BaseLib.Forms.Scroll;
using BaseLib.Graphic;
using BaseLib.Param;
using BaseLibS.Api;
using BaseLibS.Data;
using BaseLibS.Graph;
using BaseLibS.Param;
using BaseLibS.Util;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Network;
using PerseusLib.DrawingEvent;
using PerseusLib.Properties;
using PerseusLibS;
using PerseusLibS.Api;
using PerseusLibS.Api.PluginApi;
using PerseusLibS.Api.SequenceApi;
using PerseusLibS.Data;
using PerseusLibS.Workflow;
using Utils;
using Bitmap = System.Drawing.Bitmap;

namespace PerseusLib.Forms
{
    /// <summary>
    /// Implements IMainWindow so the workflow panel can call back into this control; the
    /// constructor hands itself to WorkflowPanelModel as MainWindow.
    /// </summary>
    public class PerseusMainControl: UserControl, IMainWindow
    {
        /// <summary>
        /// Ribbon drop-down sizes in pixels; AddToSubMenu gives every heading menu a 100 by 20
        /// button.
        /// </summary>
        internal const int ribbonItemHeight = 20;
        internal const int ribbonMenuWidth = 100;

        /// <summary>
        /// Window whose title is refreshed together with the main form's title when a dropped
        /// session file changes the session name.
        /// </summary>
        internal PerseusAuxForm auxWindow;
        internal PerseusParameterAuxForm parameterWindow;

        /// <summary>
        /// A single instance reused for every data node; WorkflowSelectionChanged re-initialises it
        /// and puts it back into the properties panel, and ClearSessionInfo resets it.
        /// </summary>
        private readonly DataPropertiesControl dataPropertiesControl;
        /// <summary>
        /// Created on first use and then kept; while it is visible, ActivateDataForm passes it each
        /// newly activated data node so its input follows the selection.
        /// </summary>
        private MultiProcessingInputForm multiProcessingWindow;
        private VisualizationInputForm visualizationWindow;

        public PerseusWorkflowModel WorkflowModel { get; }
        /// <summary>
        /// Data objects keyed by (id, type); the same pair is how a DataMainControl tab is matched
        /// to its data through Id and DataType.
        /// </summary>
        private Dictionary<(int,DataType2), IData2> DataRepository => WorkflowModel.dataRepository;
        /// <summary>
        /// Analysis results per data object; Analysis adds to this list when a run finishes, and
        /// ClearSessionInfo empties it.
        /// </summary>
        private Dictionary<IData2, List<IAnalysisResult>> AnalysisRepository => WorkflowModel.analysisRepository;

        /// <summary>
        /// Scrollable panel that draws the workflow graph; its client is the WorkflowPanelModel set
        /// up in the constructor.
        /// </summary>
        internal readonly ISimpleScrollableControl workflowPanelControl;
        /// <summary>
        /// Holds the result tabs; every child added here is a DataMainControl, which
        /// GetResultControlAt and ActiveMainControl rely on when they cast.
        /// </summary>
        internal readonly MultiTabControl resultsControl;
        internal PerseusMainForm mainForm;

        internal SplitContainer splitContainer1;
        internal Panel multiTabControlPlaceholder;
        internal SplitContainer splitContainer2;
        internal Panel workflowGrid;
        private ToolStrip toolStrip1;
        private ToolStripButton reLayoutButton;
        private ToolStripButton stopButton;
        private ToolStripButton removeNodesButton;
        private ToolStripButton completeDownstreamButton;
        private ToolStripButton completeUpstreamButton;
        private ToolStripButton exportGraphicsButton;
        internal ToolStripButton useAlternativeNamesButton;
        internal SplitContainer splitContainer3;
        internal Panel propertiesGrid;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel statusLabel;
        private ToolStripProgressBar progressBar;
        internal ToolStripStatusLabel versionLabel;
        private ToolStripStatusLabel dummyLabel;
        internal Panel propertiesWindowContainer;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        internal ThreadControl threadControl;
        private RegionControl regionControl1;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The order matters: InitializeComponent creates workflowGrid, multiTabControlPlaceholder,
        /// progressBar and tabControl1, so they cannot be used before it runs.
        /// </summary>
        public PerseusMainControl(PerseusWorkflowModel workflowModel, PerseusMainForm mainForm)
        {
            WorkflowModel = workflowModel;
            InitializeComponent();
            workflowPanelControl = new SimpleScrollableControl {Dock = DockStyle.Fill};
            workflowGrid.Controls.Add((SimpleScrollableControl) workflowPanelControl);
            var wpModel = new WorkflowPanelModel {MainWindow = this};
            workflowPanelControl.Client = wpModel;
            resultsControl = new MultiTabControl {Dock = DockStyle.Fill, Margin = new Padding(0)};
            multiTabControlPlaceholder.Controls.Add(resultsControl);
            dataPropertiesControl = new DataPropertiesControl {Dock = DockStyle.Fill, Margin = new Padding(0)};
            // Clicking the progress bar forces a full garbage collection.
            progressBar.MouseDown += (_, args) => GC.Collect();
            this.mainForm = mainForm;
            // Model removal events are mapped to tab updates; the tuple items are passed on as
            // data type, id and, for analyses, the analysis index.
            workflowModel.AnalysisRemoved += (_, analysis) => RemoveAnalysisTabFromDataMainControl(analysis.Item1, analysis.Item2, analysis.Item3);
            workflowModel.DataRemoved += (_, data) => RemoveDataMainControl(data.Item1, data.Item2);
            // Public builds hide the lower tab area that holds the task control and the region
            // manager.
            if (BuildType.publicVersion)
            {
                tabControl1.Visible = false;
            }
        }

        /// <summary>
        /// Fills the properties panel for exactly one selected node, and clears it for none or
        /// several. For data nodes, selectedIndex 0 means the data itself and k ≥ 1 means analysis
        /// k−1. For example, 2 shows the parameters, name and time of analysis index 1.
        /// </summary>
        internal void WorkflowSelectionChanged(bool updateTable, int selectedIndex)
        {
            var nodes = WorkflowModel.selectedNodes;
            if (nodes.Count == 0 || nodes.Count > 1)
            {
                propertiesGrid.Controls.Clear();
                return;
            }
            // The selection is copied into an array only to take its single element.
            var node = nodes.ToArray()[0];
            if (node is ActivityNode actNode)
            {
                propertiesGrid.Controls.Clear();
                propertiesGrid.Controls.Add(new ActivityPropertiesControl(actNode.parameters, actNode.TypeName,
                    actNode.Name, actNode.timeSpan));
            }
            else if (node is VisualizationDataNode visualizationNode)
            {
                propertiesGrid.Controls.Clear();
                propertiesGrid.Controls.Add(new ActivityPropertiesControl(visualizationNode.parameters, "visualization",
                    visualizationNode.Name, visualizationNode.timeSpan));
                if (updateTable)
                {
                    ActivateDataForm(visualizationNode);
                }
            }
            else
            {
                // Any node that is neither an activity nor a visualization is treated as a data
                // node through this cast.
                var dataNode = (DataNode)node;
                // A disabled data node returns at once and leaves the panel as it was, not
                // cleared.
                if (dataNode.IsDisabled)
                {
                    return;
                }
                // When the table is to be updated, the tab is brought forward first and an
                // existing sub-tab choice is kept, with selectedIndex used only when none is set
                // (negative). Otherwise selectedIndex always replaces it.
                if (updateTable)
                {
                    ActivateDataForm(dataNode);
                    if (dataNode.selectedComponent < 0)
                    {
                        dataNode.selectedComponent = selectedIndex;
                    }
                }
                else
                {
                    dataNode.selectedComponent = selectedIndex;
                }
                // Component 0 or below shows the data properties; if the repository has no entry
                // for the node, the panel stays empty.
                if (dataNode.selectedComponent <= 0)
                {
                    propertiesGrid.Controls.Clear();
                    if (DataRepository.TryGetValue((dataNode.id, dataNode.DataType), out var obj))
                    {
                        dataPropertiesControl.Init(obj, dataNode);
                        propertiesGrid.Controls.Add(dataPropertiesControl);
                    }
                }
                else
                {
                    propertiesGrid.Controls.Clear();
                    // The analysis lists are indexed one below selectedComponent because component
                    // 0 is the data itself, so selectedComponent 1 reads element 0.
                    var analysisPropertiesControl = new ActivityPropertiesControl(dataNode.analysisParameters[dataNode.selectedComponent - 1], "Analysis",
                        dataNode.analysisNames[dataNode.selectedComponent - 1], dataNode.analysisTimeSpans[dataNode.selectedComponent - 1]);
                    propertiesGrid.Controls.Add(analysisPropertiesControl);
                }
            }
        }

        /// <summary>
        /// For visualization nodes this only brings the tab forward, with no sub-tab switch and no
        /// update of the input windows.
        /// </summary>
        private void ActivateDataForm(VisualizationDataNode dataNode)
        {
            var mc = GetDataNodeControl(dataNode.id, dataNode.DataType);
            if (mc == null)
            {
                return;
            }
            resultsControl.ActivateChild(mc);
        }

        /// <summary>
        /// Brings the node's tab forward, opens its sub-tab selectedComponent, then feeds the node
        /// to whichever input windows are visible.
        /// </summary>
        private void ActivateDataForm(DataNode dataNode)
        {
            var mc = GetDataNodeControl(dataNode.id, dataNode.DataType);
            if (mc == null)
            {
                return;
            }
            resultsControl.ActivateChild(mc);
            mc.ShowTab(dataNode.selectedComponent);
            if (multiProcessingWindow != null && multiProcessingWindow.Visible)
            {
                multiProcessingWindow.SetInput(dataNode);
            }
            if (visualizationWindow != null && visualizationWindow.Visible)
            {
                visualizationWindow.SetInput(dataNode);
            }
        }

        /// <summary>
        /// Linear scan over all result tabs; the first tab whose type and id both match wins, and
        /// null means no tab exists for that node.
        /// </summary>
        private DataMainControl GetDataNodeControl(int id, DataType2 type)
        {
            for (var i = 0; i < ResultCount; i++)
            {
                var rc = GetResultControlAt(i);
                if (rc.DataType != type)
                {
                    continue;
                }
                if (rc.Id == id)
                {
                    return rc;
                }
            }
            return null;
        }

        /// <summary>
        /// Invoke runs the redraw on the control's own thread and waits for it, so this method can
        /// be passed to WorkflowModel as a callback and called from any thread. The overview is
        /// invalidated together with the main panel.
        /// </summary>
        private void InvalidateWorkflowDisplay()
        {
            Invoke(new Action(
                () =>
                {
                    workflowPanelControl.InvalidateOverview();
                    workflowPanelControl.Invalidate();
                }));
        }

        /// <summary>
        /// Each toolbar handler changes the model first and then redraws, so the graph shows the
        /// changed state.
        /// </summary>
        private void ReLayoutButton_OnClick(object sender, EventArgs e)
        {
            WorkflowModel.Relayout();
            InvalidateWorkflowDisplay();
        }

        private void StopButton_OnClick(object sender, EventArgs e)
        {
            // The confirm delegate returns true only when the user presses OK in the confirmation
            // box; errors go through ShowMessage.
            WorkflowModel.CancelSelectedActivity(ShowMessage, x => MessageBox.Show(x, Loc.PleaseConfirm, MessageBoxButtons.OKCancel) == DialogResult.OK);
            InvalidateWorkflowDisplay();
        }

        private void RemoveNodesButton_OnClick(object sender, EventArgs e)
        {
            WorkflowModel.RemoveSelectedNodes(ShowMessage, x => MessageBox.Show(x, Loc.PleaseConfirm, MessageBoxButtons.OKCancel) == DialogResult.OK);
            InvalidateWorkflowDisplay();
        }

        /// <summary>
        /// Handler for the model's DataRemoved event: the tab is taken out and its control
        /// disposed. If no tab matches, nothing happens.
        /// </summary>
        private void RemoveDataMainControl(DataType2 dataType, int id)
        {
            var mc = GetDataMainControl(dataType, id);
            if (mc == null)
            {
                return;
            }
            resultsControl.RemoveControl(mc);
            mc.Dispose();
        }

        /// <summary>
        /// Same lookup as GetDataNodeControl, with the arguments in the other order.
        /// </summary>
        private DataMainControl GetDataMainControl(DataType2 dataType, int id)
        {
            for (var i = 0; i < ResultCount; i++)
            {
                var rc = GetResultControlAt(i);
                if (rc.DataType != dataType || rc.Id != id)
                {
                    continue;
                }
                return rc;
            }
            return null;
        }

        /// <summary>
        /// Handler for AnalysisRemoved. Tab 0 of a DataMainControl is the data itself, so analysis
        /// index 0 is tab 1; this is the same offset WorkflowSelectionChanged uses. Only the first
        /// matching control is changed.
        /// </summary>
        private void RemoveAnalysisTabFromDataMainControl(DataType2 dataType, int id, int analysisIndex)
        {
            for (var i = 0; i < ResultCount; i++)
            {
                var rc = GetResultControlAt(i);
                if (rc.DataType != dataType || rc.Id != id)
                {
                    continue;
                }
                rc.RemoveTab(1 + analysisIndex);
                return;
            }
        }

        private void CompleteDownstreamButton_OnClick(object sender, EventArgs e)
        {
            WorkflowModel.CompleteSetectionDownstream();
            InvalidateWorkflowDisplay();
        }

        private void CompleteUpstreamButton_OnClick(object sender, EventArgs e)
        {
            WorkflowModel.CompleteSelectionUpstream();
            InvalidateWorkflowDisplay();
        }

        /// <summary>
        /// Read straight from the toolbar toggle, which starts checked.
        /// </summary>
        public bool UseAlternativeNames => useAlternativeNamesButton.Checked;
        
        /// <summary>
        /// Opens the properties dialog at the given point, truncated to whole pixels, for all
        /// selected data nodes. The title names a node only when exactly one is selected. The
        /// alternative name and description are the values common to all nodes, the colours come
        /// from the first node, and cancelling changes nothing.
        /// </summary>
        public void EditProperties(float top, float left)
        {
            var dataNodes = WorkflowModel.GetSelectedDataNodes();
            if (dataNodes.Length == 0)
            {
                return;
            }
            var f = new PropertiesForm {Top = (int) top, Left = (int) left};
            if (dataNodes.Length == 1)
            {
                f.Text = dataNodes[0].Name + " - " + Resources.PerseusMainControl_EditProperties_Properties;
            }
            f.AltName = WorkflowModel.GetCommonAltName(dataNodes);
            f.Description = WorkflowModel.GetCommonDescription(dataNodes);
            f.FillColor = dataNodes[0].FillColor.ToColor();
            f.LineColor = dataNodes[0].LineColor.ToColor();
            if (f.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // Tabs are refreshed and a selection change is fired once unconditionally, then again
            // after the name and description group if it changed.
            foreach (var dataNode in dataNodes)
            {
                SetTabTitle(dataNode, f);
            }
            WorkflowModel.FireSelectionChange(false, 0);
            // Alternative name and description are written both to the repository's data object
            // and to the node so that both hold the same values; the repository entry is cast to
            // InternalData.
            if (f.AltNameHasChanged || f.DescriptionHasChanged)
            {
                foreach (var dataNode in dataNodes)
                {
                    var data = (InternalData) DataRepository[(dataNode.id, dataNode.DataType)];
                    data.AltName = f.AltName;
                    data.Description = f.Description;
                    dataNode.altName = f.AltName;
                    dataNode.description = f.Description;
                    SetTabTitle(dataNode, f);
                }
                WorkflowModel.FireSelectionChange(false, 0);
            }
            // A new fill colour also repaints each tab's background through SetTabTitle. A new
            // line colour only changes the node, so the tabs are not touched.
            if (f.FillColorHasChanged)
            {
                foreach (var dataNode in dataNodes)
                {
                    dataNode.FillColor = GraphUtils.ToColor2(f.FillColor);
                    SetTabTitle(dataNode, f);
                }
            }
            if (f.LineColorHasChanged)
            {
                foreach (var dataNode in dataNodes)
                {
                    dataNode.LineColor = GraphUtils.ToColor2(f.LineColor);
                }
            }
        }

        /// <summary>
        /// Reads the first control on each tab page as its DataMainControl and returns the page
        /// whose type and id match, or null.
        /// </summary>
        private TabPage GetTabPage(DataType2 dataType, int id)
        {
            foreach (TabPage tp in resultsControl.TabItems)
            {
                var dmc = (DataMainControl) tp.Controls[0];
                if (dmc.DataType != dataType || dmc.Id != id)
                {
                    continue;
                }
                return tp;
            }
            return null;
        }

        /// <summary>
        /// The tab text follows the alternative-names toggle, the background takes the node's fill
        /// colour, and the tooltip is the description wrapped at 75 characters and joined with
        /// newlines.
        /// </summary>
        private void SetTabTitle(DataNode dataNode, PropertiesForm f)
        {
            var tp = GetTabPage(dataNode.DataType, dataNode.id);
            var fillColor = dataNode.FillColor.ToColor();
            tp.Text = dataNode.GetDisplayName(UseAlternativeNames);
            tp.BackColor = fillColor;
            tp.ToolTipText = StringUtils.Concat("\n", StringUtils.Wrap(dataNode.description, 75));
        }

        /// <summary>
        /// Sets the label on the UI thread. In non-public builds it also appends "process id, tab,
        /// time, tab, text" to status.log in the working directory. Any exception, from Invoke or
        /// from the file, is swallowed, so a status update never fails its caller.
        /// </summary>
        internal void SetStatusString(string text)
        {
            try
            {
                Invoke(new Action(() => statusLabel.Text = text));
                if (!BuildType.publicVersion)
                {
                    using (var sw = File.AppendText("status.log"))
                    {
                        var pid = Process.GetCurrentProcess().Id;
                        var now = DateTime.Now;
                        sw.WriteLine($"{pid}\t{now}\t{text}");
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Runs on the UI thread; a value the bar rejects, for example one outside its range,
        /// throws inside the try and is ignored.
        /// </summary>
        internal void SetProgress(int value)
        {
            try
            {
                Invoke(new Action(() => progressBar.Value = value));
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Invoke is synchronous, so the calling thread waits until the message box is closed;
        /// failures are ignored.
        /// </summary>
        public void ShowMessage(string x)
        {
            try
            {
                Invoke(new Action(() => MessageBox.Show(x)));
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// With CheckOnClick the toggle state has already flipped when this runs, so every data
        /// node's tab is renamed to match the new state; nodes without a tab are skipped.
        /// </summary>
        private void UseAlternativeNamesButton_OnClick(object sender, EventArgs e)
        {
            foreach (DataNode node in WorkflowModel.nodes.OfType<DataNode>())
            {
                TabPage tp = GetTabPage(node.DataType, node.id);
                if (tp != null) tp.Text = node.GetDisplayName(UseAlternativeNames);
            }
            InvalidateWorkflowDisplay();
        }

        /// <summary>
        /// Returns true at once when there are no parameters. Otherwise it shows the dialog, whose
        /// help action opens the plugin's URL or a fixed web address if none is given. A non-empty
        /// file is dropped on the first drop target so the dialog opens with it filled in. Only OK
        /// returns true.
        /// </summary>
        private static bool QueryParameters(Parameters parameters, string name, string description, string helpOutput,
            IList<string> helpSupplTables, string url, string file)
        {
            if (parameters.Count > 0)
            {
                var parameterForm = new ParameterForm(parameters, name, description, helpOutput, helpSupplTables,
                    () =>
                        Process.Start(string.IsNullOrEmpty(url) ? "http://google.com" : url))
                { Icon = Resources.Perseus1, Width = 1100 };
                parameterForm.FocusOkButton();
                if (!string.IsNullOrEmpty(file))
                {
                    var targets = parameters.GetDropTargets();
                    if (targets.Length > 0)
                    {
                        targets[0].Drop(file);
                    }
                }
                if (parameterForm.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// All GetParameters overloads follow one pattern: get the plugin's parameters, show any
        /// error and return null, otherwise return them only if the dialog is accepted. Callers
        /// treat null as "stop" for both error and cancel.
        /// </summary>
        private static Parameters GetParameters(IExport export, InternalData mdata)
        {
            string error = null;
            var parameters = mdata.GetExportParameters(export, ref error);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error);
                return null;
            }
            return QueryParameters(parameters, export.Name, export.Description, null, null, export.Url, null) ? parameters : null;
        }

        private static Parameters GetParameters(IUpload upload, string file)
        {
            string error = null;
            var parameters = upload.GetParameters(ref error);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error);
                return null;
            }
            // Upload parameters are wrapped by PerseusUploadMatrixParamWf.ForUpload before they
            // are shown.
            parameters = PerseusUploadMatrixParamWf.ForUpload(parameters);
            return QueryParameters(parameters, upload.Name, upload.Description, null, null, upload.Url, file) ? parameters : null;
        }

        private static Parameters GetParameters(IProcessing processing, InternalData mdata)
        {
            string error = null;
            var parameters = mdata.GetProcessingParameters(processing, ref error);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error);
                return null;
            }
            return QueryParameters(parameters, processing.Name, processing.Description, processing.HelpOutput,
                processing.HelpSupplTables, processing.Url, null) ? parameters : null;
        }

        private static Parameters GetParameters(IToMatrix processing, InternalData mdata)
        {
            string error = null;
            var parameters = mdata.GetToMatrixParameters(processing, ref error);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error);
                return null;
            }
            return QueryParameters(parameters, processing.Name, processing.Description, processing.HelpOutput,
                processing.HelpSupplTables, processing.Url, null) ? parameters : null;
        }

        private static Parameters GetParameters(IMergeWithMatrix processing, InternalData data, IMatrixData mdata)
        {
            string error = null;
            var parameters = data.GetMergeWithMatrixParameters(mdata, processing, ref error);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error);
                return null;
            }
            return QueryParameters(parameters, processing.Name, processing.Description, processing.HelpOutput,
                processing.HelpSupplTables, processing.Url, null) ? parameters : null;
        }

        private static Parameters GetParameters(IFromMatrix fromMatrix, IMatrixData mdata, InternalData dataOut)
        {
            string error = null;
            var parameters = dataOut.GetFromMatrixParameters(mdata, fromMatrix, ref error);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error);
                return null;
            }
            return QueryParameters(parameters, fromMatrix.Name, fromMatrix.Description, fromMatrix.HelpOutput,
                    fromMatrix.HelpSupplTables, fromMatrix.Url, null)
                ? parameters
                : null;
        }
        
        /// <summary>
        /// An empty input array is reported and gives null; the first input builds the parameters
        /// for all inputs.
        /// </summary>
        private static Parameters GetParameters(IMultiProcessing processing, InternalData[] mdata)
        {
            if (mdata.Length == 0)
            {
                MessageBox.Show(Resources.PerseusMainControl_GetParameters_No_input_data_);
                return null;
            }
            string error = null;
            var parameters = mdata[0].GetMultiProcessingParameters(mdata, processing, ref error);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error);
                return null;
            }
            return QueryParameters(parameters, processing.Name, processing.Description, processing.HelpOutput,
                processing.HelpSupplTables, processing.Url, null) ? parameters : null;
        }
        
        private static Parameters GetParameters(IVisualization processing, InternalData[] mdata)
        {
            if (mdata.Length == 0)
            {
                MessageBox.Show(Resources.PerseusMainControl_GetParameters_No_input_data_);
                return null;
            }
            string error = null;
            var parameters = GetVisualizationParameters(mdata, processing, ref error);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error);
                return null;
            }
            return QueryParameters(parameters, processing.Name, processing.Description, null, null, processing.Url, null) ? parameters : null;
        }

        /// <summary>
        /// Public so that other classes can get visualization parameters; it only forwards to the
        /// plugin.
        /// </summary>
        public static Parameters GetVisualizationParameters(InternalData[] inputData, IVisualization processing, ref string errorString)
        {
            return processing.GetParameters(inputData, ref errorString);
        }

        private static Parameters GetParameters(IAnalysis analysis, InternalData mdata)
        {
            string error = null;
            var parameters = mdata.GetAnalysisParameters(analysis, ref error);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error);
                return null;
            }
            return QueryParameters(parameters, analysis.Name, analysis.Description, null, null, analysis.Url, null) ? parameters : null;
        }

        /// <summary>
        /// Acts only when the active tab holds a matrix. The output object of the requested type is
        /// created before the dialog because its parameters are built from it.
        /// </summary>
        private void FromMatrix(IFromMatrix fromMatrix, DataType2 type)
        {
            var baseData = ActiveData;
            if (baseData == null || baseData.DataType2!=DataType2.Matrix)
            {
                return;
            }
            InternalData dataOut = PerseusFactoryOld.Create(type);
            var parameters = GetParameters(fromMatrix, (PerseusLibS.Data.Matrix.MatrixData)baseData, dataOut);
            if (parameters == null)
            {
                return;
            }
            // AddNewData is the callback through which the new output tab appears; the redraw
            // afterwards shows the model's changed graph.
            WorkflowModel.AddFromMatrix(SetStatusString, SetProgress, (PerseusLibS.Data.Matrix.MatrixData) baseData, fromMatrix, parameters, AddNewData, InvalidateWorkflowDisplay, ShowMessage, type, dataOut);
            InvalidateWorkflowDisplay();
        }

        /// <summary>
        /// Returns without a message when no tab is active or its data is not of the plugin's type.
        /// </summary>
        private void Processing(IProcessing processing, DataType2 type)
        {
            var baseData = ActiveData;
            if (baseData == null || baseData.DataType2 != type)
            {
                return;
            }
            var parameters = GetParameters(processing, baseData);
            if (parameters == null)
            {
                return;
            }
            WorkflowModel.AddProcessing(SetStatusString, SetProgress, baseData, processing, parameters, AddNewData,
                InvalidateWorkflowDisplay, ShowMessage, type);
            InvalidateWorkflowDisplay();
        }

        private void ToMatrix(IToMatrix processing, DataType2 type)
        {
            var baseData = ActiveData;
            if (baseData == null || baseData.DataType2 != type)
            {
                return;
            }
            var parameters = GetParameters(processing, baseData);
            if (parameters == null)
            {
                return;
            }
            WorkflowModel.AddToMatrix(SetStatusString, SetProgress, baseData, processing, parameters, AddNewData,
                InvalidateWorkflowDisplay, ShowMessage, type);
            InvalidateWorkflowDisplay();
        }

        /// <summary>
        /// Null when no tab is active, since casting null gives null.
        /// </summary>
        private DataMainControl ActiveMainControl => (DataMainControl)resultsControl.ActiveChild;

        /// <summary>
        /// The data behind the active tab, looked up in the repository by the tab's (Id, DataType).
        /// </summary>
        private InternalData ActiveData
        {
            get
            {
                var mc = ActiveMainControl;
                return mc == null ? null : (InternalData) DataRepository[(mc.Id, mc.DataType)];
            }
        }

        /// <summary>
        /// Needs the active data to be of the plugin's type and exactly one selected matrix node,
        /// whose data is fetched by the node's name. Either failure is reported with a message.
        /// </summary>
        private void MergeWithMatrix(IMergeWithMatrix processing, DataType2 type)
        {
            var baseData = ActiveData;
            if (baseData == null || baseData.DataType2 != type)
            {
                ShowMessage($"Can only be run on {type}");
                return;
            }
            var dataNodeMatrix = WorkflowModel.GetSelectedDataNodes(DataType2.Matrix);
            if (dataNodeMatrix == null || dataNodeMatrix.Length < 1 || dataNodeMatrix.Length > 1)
            {
                ShowMessage("Please select two elements");
                return;
            }
            var matrixNode = dataNodeMatrix[0];
            var mdata = WorkflowModel.GetMatrixData(matrixNode.Name);
            var parameters = GetParameters(processing, baseData, mdata);
            if (parameters == null)
            {
                return;
            }
            WorkflowModel.AddMergeWithMatrix(SetStatusString, SetProgress, baseData, mdata, processing, parameters, AddNewData,
                InvalidateWorkflowDisplay, ShowMessage, type);
            InvalidateWorkflowDisplay();
        }

        /// <summary>
        /// Gets no AddNewData callback, unlike the other runs, because an export adds no data to
        /// the workflow.
        /// </summary>
        private void Export(IExport export, DataType2 type)
        {
            var baseData = ActiveData;
            if (baseData == null || baseData.DataType2 != type)
            {
                return;
            }
            var parameters = GetParameters(export, baseData);
            if (parameters == null)
            {
                return;
            }
            WorkflowModel.AddExport(SetStatusString, SetProgress, baseData, export, parameters, InvalidateWorkflowDisplay, ShowMessage);
            InvalidateWorkflowDisplay();
        }

        /// <summary>
        /// A menu upload starts from an empty data object of the given type and no prefilled file.
        /// </summary>
        private void Upload(IUpload upload, DataType2 dataType)
        {
            Upload(upload, PerseusFactoryOld.Create(dataType), null);
        }

        /// <summary>
        /// file is non-null only for dropped files, where QueryParameters drops it into the dialog.
        /// </summary>
        private void Upload(IUpload upload, InternalData data, string file)
        {
            var parameters = GetParameters(upload, file);
            if (parameters == null)
            {
                return;
            }
            WorkflowModel.AddUpload(SetStatusString, SetProgress, data, upload, parameters, AddNewData, InvalidateWorkflowDisplay,
                ShowMessage);
            InvalidateWorkflowDisplay();
        }

        /// <summary>
        /// Needs at least one selected node of the type and an active tab whose data has that type.
        /// </summary>
        private void Analysis(IAnalysis analysis, DataType2 type)
        {
            if (WorkflowModel.GetSelectedDataNodes(type).Length == 0)
            {
                return;
            }
            var matrixControl = ActiveMainControl;
            if (matrixControl == null)
            {
                return;
            }
            // The tab's result count at launch becomes this analysis's index. For example, with
            // two earlier results the new result's derived data are filed under index 2.
            var resultCount = matrixControl.ResultCount;
            var mdata = ActiveData;
            if (mdata == null || mdata.DataType2 != type)
            {
                return;
            }
            var parameters = GetParameters(analysis, mdata);
            if (parameters == null)
            {
                return;
            }
            // Runs on the UI thread once the analysis is finished. It adds the result to the
            // repository, creating the list on the first result, and installs it in the tab. The
            // nested callback passes data produced by the result view to SetResultControl with the
            // index captured above.
            Action<IAnalysisResult> analysisFinished = result => Invoke(new Action(
                () =>
                {
                    workflowPanelControl.Invalidate();
                    if (AnalysisRepository.TryGetValue(mdata, out var analysisSet))
                    {
                        analysisSet.Add(result);
                    }
                    else
                    {
                        AnalysisRepository[mdata] = new List<IAnalysisResult> {result};
                    }
                    matrixControl.SetResultControl(result, data => SetResultControl(data, WorkflowModel.GetDataNode(mdata.Id, type), resultCount));
                }));
            WorkflowModel.AddAnalysis(SetStatusString, SetProgress, mdata, analysis, parameters, analysisFinished, InvalidateWorkflowDisplay, ShowMessage, type);
            InvalidateWorkflowDisplay();
        }
        
        /// <summary>
        /// Needs at least one result tab, then opens the input form with the currently selected
        /// data nodes.
        /// </summary>
        private void Visualization(IVisualization visualization)
        {
            if (ResultCount < 1)
            {
                ShowMessage("There is no suitable data.");
            }
            else
            {
                StartVisualizationInputForm(visualization, WorkflowModel.GetSelectedDataNodes());
            }
        }

        /// <summary>
        /// Needs some data of the type in the model; the input form opens with the selected nodes
        /// of that type.
        /// </summary>
        private void MultiProcessing(IMultiProcessing processing, DataType2 type)
        {
            if (!WorkflowModel.HasDataOfType(type))
            {
                ShowMessage("There is no suitable data.");
            }
            else
            {
                StartMultiProcessingInputForm(processing, type, WorkflowModel.GetSelectedDataNodes(type));
            }
        }

        /// <summary>
        /// One form is reused: it is initialised again for each call, restored if minimised, then
        /// shown on top and focused.
        /// </summary>
        private void StartMultiProcessingInputForm(IMultiProcessing processing, DataType2 type, DataNode[] dataNodes)
        {
            if (multiProcessingWindow == null)
            {
                multiProcessingWindow = new MultiProcessingInputForm();
            }
            multiProcessingWindow.Init(processing, type, dataNodes, this);
            if (multiProcessingWindow.WindowState == FormWindowState.Minimized)
            {
                multiProcessingWindow.WindowState = FormWindowState.Normal;
            }
            multiProcessingWindow.Show();
            multiProcessingWindow.TopMost = true;
            multiProcessingWindow.Focus();
        }

        private void StartVisualizationInputForm(IVisualization visualization, DataNode[] dataNodes)
        {
            if (visualizationWindow == null)
            {
                visualizationWindow = new VisualizationInputForm();
            }
            visualizationWindow.Init(visualization, dataNodes, this);
            if (visualizationWindow.WindowState == FormWindowState.Minimized)
            {
                visualizationWindow.WindowState = FormWindowState.Normal;
            }
            visualizationWindow.Show();
            visualizationWindow.TopMost = true;
            visualizationWindow.Focus();
        }

        /// <summary>
        /// Called back by the input form with the chosen data names; from here it continues like
        /// the single-input handlers.
        /// </summary>
        internal void ContinueMultiProcessing(IMultiProcessing multiProcessing, string[] names, DataType2 type)
        {
            var mdata = WorkflowModel.GetMultiProcessingData(names, type);
            var parameters = GetParameters(multiProcessing, mdata);
            if (parameters == null)
            {
                return;
            }
            WorkflowModel.AddMultiProcessing(SetStatusString, SetProgress, mdata, multiProcessing, parameters, AddNewData,
                InvalidateWorkflowDisplay, ShowMessage, type);
            InvalidateWorkflowDisplay();
        }

        /// <summary>
        /// The visualization version of ContinueMultiProcessing, with no data type.
        /// </summary>
        internal void ContinueVisualization(IVisualization visualization, string[] names)
        {
            var mdata = WorkflowModel.GetVisualizationData(names);
            var parameters = GetParameters(visualization, mdata);
            if (parameters == null)
            {
                return;
            }
            WorkflowModel.AddVisualization(SetStatusString, SetProgress, mdata, visualization, parameters, AddNewData,
                InvalidateWorkflowDisplay, ShowMessage);
            InvalidateWorkflowDisplay();
        }
        
        /// <summary>
        /// Looks for a node with the same id among the nodes made by analysis resultIndex of
        /// inNode. If one is found, it gets the new data. If not, the data becomes a new node
        /// linked to that analysis.
        /// </summary>
        private void SetResultControl(IData2 data, DataNode inNode, int resultIndex)
        {
            var activeWorkflowDataNode = inNode.AnalysisResults(resultIndex).SingleOrDefault(target => target.id == data.Id);
            if (activeWorkflowDataNode != null)
            {
                activeWorkflowDataNode.SetData(data);
            }
            else
            {
                AddNewData(data);
                WorkflowModel.AddDataFromAnalysis(data, inNode, resultIndex);
            }
        }

        /// <summary>
        /// Registers the data with the model first, then builds its tab on the UI thread, titled
        /// data.Name and coloured with the default fill colour for its data type.
        /// </summary>
        private void AddNewData(IData2 data)
        {
            WorkflowModel.AddNewData(data, ShowMessage);
            Invoke(new Action(() =>
            {
                var mc = new DataMainControl(data)
                {
                    Margin = new Padding(0),
                    Padding = new Padding(0),
                    Dock = DockStyle.Fill
                };
                mc.SetStatusLabel(SetStatusString);
                resultsControl.AddControl(mc, data.Name, PerseusConstants.GetFillColor(data.DataType2).ToColor());
            }));
        }

        /// <summary>
        /// Chooses by file extension, in lower case, so ".CSV" matches as well. Text tables go to
        /// the generic matrix upload with the file prefilled, session files load a session, and
        /// other extensions are ignored.
        /// </summary>
        internal void LoadDrop(string file)
        {
            switch (Path.GetExtension(file).ToLower())
            {
                case ".txt":
                case ".tsv":
                case ".csv":
                    Upload(
                        PerseusConstants.GetPluginByName<IMatrixUpload>("Generic matrix upload"),
                        PerseusFactoryOld.Create(DataType2.Matrix), file);
                    break;
                case ".dontKnow":
                    Upload(
                        PerseusConstants.GetPluginByName<INetworkUpload>("Generic network upload"),
                        PerseusFactoryOld.Create(DataType2.Network), file);
                    break;
                case ".dontKnow3":
                    Upload(
                        PerseusConstants.GetPluginByName<ISequenceUpload>("Generic sequence upload"),
                        PerseusFactoryOld.Create(DataType2.Sequence), file);
                    break;
                case ".dontKnow4":
                    Upload(
                        PerseusConstants.GetPluginByName<IDocumentUpload>("Generic document upload"),
                        PerseusFactoryOld.Create(DataType2.Document), file);
                    break;
                case ".sps":
                    LoadSession(file);
                    // The form's title changes only when the session name differs; the folder path
                    // is always updated.
                    var fileName = Path.GetFileNameWithoutExtension(file);
                    if (!fileName.Equals(mainForm.FileName))
                    {
                        mainForm.FileName = fileName;
                        mainForm.SetTitle();
                        auxWindow?.SetTitle();
                    }
                    mainForm.FolderPath = Path.GetDirectoryName(file);
                    break;
            }
        }
        
        /// <summary>
        /// Accepts two layouts: a version header followed by session info, or session info alone.
        /// If a header is read but the session is not, the message compares the saved version with
        /// the running assembly's version. Without a header the file is read again from the start
        /// with a new stream.
        /// </summary>
        internal void LoadSession(string fileName)
        {
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                if (PerseusConstants.TryDeserializeVersion(fs, out var version))
                {
                    if (!PerseusConstants.TryDeserializeSessionInfo(fs, out var si))
                    {
                        var expectedVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        ShowMessage(!version.Equals(expectedVersion) ?
                            $"Failed to read session potentially due to version mismatch:\n{version} Saved\n{expectedVersion} Current" :
                            "Failed to read session.");
                        return;
                    }
                    // Closed first: saving before the load may write this very file.
                    fs.Close();
                    FillSessionInfo(si);
                    return;
                }
            }
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                if (!PerseusConstants.TryDeserializeSessionInfo(fs, out var si))
                {
                    ShowMessage("Failed to read session!");
                    return;
                }
                // Closed before filling the session, as in the branch with a version header.
                fs.Close();
                FillSessionInfo(si);
            }
        }

        private int ResultCount => resultsControl.Children.Length;

        private DataMainControl GetResultControlAt(int ind)
        {
            return (DataMainControl) resultsControl.Children[ind];
        }

        /// <summary>
        /// If tabs exist, asks Yes/No/Cancel: Cancel stops everything, Yes saves first, No
        /// discards. After that the serial counter is set to zero, and the model, properties panel
        /// and both repositories are cleared before the redraw.
        /// </summary>
        internal void ClearSessionInfo()
        {
            if (resultsControl.HasChildControls)
            {
                var d = MessageBox.Show(Loc.DoYouReallyWantToDiscardPerseusSessionNewSession,
                Loc.PleaseConfirm, MessageBoxButtons.YesNoCancel);
                if (d == DialogResult.Cancel)
                {
                    return;
                }
                if (d == DialogResult.Yes)
                {
                    mainForm.SaveSession();
                }
                resultsControl.Clear();
            }
            DataInfo.serial = 0;
            WorkflowModel.Clear();
            dataPropertiesControl.Clear();
            DataRepository.Clear();
            AnalysisRepository.Clear();
            workflowPanelControl.Invalidate();
        }

        /// <summary>
        /// Same prompt as ClearSessionInfo. The model is filled first so the data nodes exist
        /// before their tabs are rebuilt; data without a node is skipped and is reported only in
        /// non-public builds.
        /// </summary>
        internal void FillSessionInfo(SessionInfo si)
        {
            if (resultsControl.HasChildControls)
            {
                var c = MessageBox.Show(Loc.DoYouReallyWantToDiscardPerseusSessionLoadSession,
                Loc.PleaseConfirm, MessageBoxButtons.YesNoCancel);
                if (c == DialogResult.Cancel)
                {
                    return;
                }
                if (c == DialogResult.Yes)
                {
                    mainForm.SaveSession();
                }
                resultsControl.Clear();
            }
            WorkflowModel.InitData(si);
            foreach (var info in si.DataInfos)
            {
                if (!WorkflowModel.TryGetDataNode(info.Data.Id, info.Data.DataType2, out var dnode))
                {
                    if (!BuildType.publicVersion)
                    {
                        ShowMessage($"Could not find data node for {info.Data.Name}:{info.Data.DataType2}:{info.Data.Id}.");
                    }
                    continue;
                }
                WorkflowModel.AddData(info);
                var mc = new DataMainControl(info.Data)
                {
                    Dock = DockStyle.Fill,
                    Margin = new Padding(0),
                    Padding = new Padding(0)
                };
                mc.SetStatusLabel(SetStatusString);
                // Each saved result is installed again with its own index.
                for (var i = 0; i < info.Results.Count; i++)
                {
                    var result = info.Results[i];
                    // The loop variable is copied so each lambda keeps its own index; with three
                    // results they keep 0, 1 and 2 instead of sharing the final value.
                    var i1 = i;
                    mc.SetResultControl(result, data => SetResultControl(data, dnode, i1));
                }
                // Unlike AddNewData, restored tabs take the node's display name and the node's own
                // fill colour.
                resultsControl.AddControl(mc, dnode.GetDisplayName(UseAlternativeNames), dnode.FillColor.ToColor());
            }
        }

        /// <summary>
        /// Switches the results area and the workflow side between side by side and stacked.
        /// </summary>
        public void ChangeOrientation()
        {
            splitContainer1.Orientation =
                splitContainer1.Orientation == Orientation.Vertical
                    ? Orientation.Horizontal
                    : Orientation.Vertical;
        }

        /// <summary>
        /// Shows clipboard text in an editable load dialog with no help link. Only after OK does
        /// the model parse the possibly edited text into a matrix, which then gets a tab.
        /// </summary>
        internal void Paste()
        {
            var t = Clipboard.GetText();
            var parameters = new Parameters(new PerseusPasteMatrixParamWf("Load", t));
            var parameterForm = new ParameterForm(parameters, "Load", "", "", new List<string>(), null)
            { Icon = Resources.Perseus1, Width = 1100 };
            parameterForm.FocusOkButton();
            if (parameterForm.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            var param = (PerseusPasteMatrixParamWf)parameters.GetParam("Load");
            var matrixData = WorkflowModel.Paste(SetStatusString, SetProgress, param, param.Text);
            AddNewData(matrixData);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Adds one ribbon tab per data type, only if it has plugins. Sections are Load,
        /// Processing, From matrix, To matrix, Merge with matrix, Analysis, Multi-proc. and Export.
        /// Load and Export are flat, the rest are grouped by headings whose order file is named
        /// from type and kind, for example perseus/headingOrderMatrixProcessing.txt.
        /// </summary>
        private static void AddStandardActivities(IActivity[] activities, CommandControl commander,
            string dataTypeName, Action<object> clickUpload, Action<object> clickProcessing, Action<object> clickFromMatrix,
            Action<object> clickToMatrix, Action<object> clickMergeWithMatrix, Action<object> clickAnalysis,
            Action<object> clickMultiProcessing, Action<object> clickExport, float sfX)
        {
            if (!activities.Any())
            {
                return;
            }
            var tab = new CommandTabControl {Text = dataTypeName};
            commander.AddTab(tab);
            var plugins = FileUtils.GetPluginsOfType<IUpload>(activities);
            AddActivities(plugins, tab, clickUpload, "Load", new Bitmap(Resources.import, 30, 30));
            var processings = FileUtils.GetPluginsOfType<IProcessing>(activities);
            AddActivitiesWithHeading(processings, tab, clickProcessing, "Processing", new Bitmap(Resources.processing, 30, 30),
                Path.Combine("perseus", "headingOrder" + dataTypeName + "Processing" + ".txt"), sfX);
            var fromMatrixs = FileUtils.GetPluginsOfType<IFromMatrix>(activities);
            AddActivitiesWithHeading(fromMatrixs, tab, clickFromMatrix, "From matrix", new Bitmap(Resources.processing, 30, 30), Path.Combine("perseus", "headingOrder" + dataTypeName + "FromMatrix" + ".txt"), sfX);
            var toMatrixes = FileUtils.GetPluginsOfType<IToMatrix>(activities);
            AddActivitiesWithHeading(toMatrixes, tab, clickToMatrix, "To matrix", new Bitmap(Resources.processing, 30, 30), Path.Combine("perseus", "headingOrder" + dataTypeName + "ToMatrix" + ".txt"), sfX);
            var mergWithMatrices = FileUtils.GetPluginsOfType<IMergeWithMatrix>(activities);
            AddActivitiesWithHeading(mergWithMatrices, tab, clickMergeWithMatrix, "Merge with matrix", new Bitmap(Resources.processing, 30, 30), Path.Combine("perseus", "headingOrder" + dataTypeName + "MergeWithMatrix" + ".txt"), sfX);
            var analyses = FileUtils.GetPluginsOfType<IAnalysis>(activities);
            AddActivitiesWithHeading(analyses, tab, clickAnalysis, "Analysis", new Bitmap(Resources.multProc, 30, 30), Path.Combine("perseus", "headingOrder" + dataTypeName + "Analysis" + ".txt"), sfX);
            var multis = FileUtils.GetPluginsOfType<IMultiProcessing>(activities);
            AddActivitiesWithHeading(multis, tab, clickMultiProcessing, "Multi-proc.", new Bitmap(Resources.multProc, 30, 30), Path.Combine("perseus", "headingOrder" + dataTypeName + "MultiProcessing" + ".txt"), sfX);
            var exports = FileUtils.GetPluginsOfType<IExport>(activities);
            AddActivities(exports, tab, clickExport, "Export", new Bitmap(Resources.export, 30, 30));
        }

        /// <summary>
        /// Flat section: only active plugins with HasButton give a button, and no menu item is
        /// placed because the menu is null.
        /// </summary>
        private static void AddActivities(IActivity[] activities, CommandTabControl tab, Action<object> click,
            string header, System.Drawing.Image image)
        {
            if (!activities.Any())
            {
                return;
            }
            var panel = new CommandSectionControl
            {
                Text = header,
                Image = image,
                Width = 100,
                Dock = DockStyle.Fill,
                Margin = new Padding(0)
            };
            tab.Panels.Add(panel);
            var buttons = new List<ToolStripButton>();
            foreach (var a in activities)
            {
                var button = AddActivity(a, click, null);
                if (button != null)
                {
                    buttons.Add(button);
                }
            }
            AddButtons(buttons, panel);
        }

        /// <summary>
        /// One drop-down per heading in the order given by the heading file, then a "Misc."
        /// drop-down for plugins without a heading. Buttons from all menus are gathered into the
        /// section.
        /// </summary>
        private static void AddActivitiesWithHeading(IList<IActivityWithHeading> activities, CommandTabControl tab, Action<object> click,
            string header, System.Drawing.Image image, string headingFile, float sfX)
        {
            if (!activities.Any())
            {
                return;
            }
            var panel = new CommandSectionControl
            {
                Text = header,
                Image = image,
                Width = 100,
                Dock = DockStyle.Fill,
                Margin = new Padding(0)
            };
            tab.Panels.Add(panel);
            var buttons = new List<ToolStripButton>();
            var headings = PerseusConstants.GetAllHeadings(activities, headingFile);
            foreach (var heading in headings)
            {
                buttons.AddRange(AddToSubMenu(heading, panel,
                    PerseusConstants.GetActivitiesByHeading(heading, activities), click, sfX));
            }
            var remaining = PerseusConstants.GetActivitiesWithoutHeading(activities);
            buttons.AddRange(AddSubMenuRemaining(remaining, click, panel, sfX));
            AddButtons(buttons, panel);
        }
        
        /// <summary>
        /// Inactive plugins give nothing. A failing DisplayImage is ignored, and the icon is scaled
        /// to 14×14 or left blank at that size. The menu item is always made, but a button only
        /// when HasButton. Its tooltip puts the name before "\r", which GetName relies on.
        /// </summary>
        private static ToolStripButton AddActivity(IActivity activity, Action<object> click, ToolStripDropDownItem menu)
        {
            if (!activity.IsActive)
            {
                return null;
            }
            Bitmap2 di = null;
            try
            {
                di = activity.DisplayImage;
            }
            catch (Exception)
            {
                // ignored
            }
            var display = di.ToBitmap();
            display = display != null ? new System.Drawing.Bitmap(display, 14, 14) : new System.Drawing.Bitmap(14, 14);
            var item = new ToolStripMenuItem
            {
                Text = activity.Name,
                ToolTipText = StringUtils.ReturnAtWhitespace(activity.Description),
                Image = display
            };
            // The click passes the sender, a menu item or button, on to the caller's handler,
            // which gets the plugin name from it through GetName.
            item.Click += (sender, args) => click(sender);
            menu?.DropDownItems.Add(item);
            if (!activity.HasButton)
            {
                return null;
            }
            var button = new ToolStripButton
            {
                ToolTipText = activity.Name + "\r" + StringUtils.ReturnAtWhitespace(activity.Description),
                Size = new System.Drawing.Size(20, 20),
                Image = display
            };
            button.Click += (sender, args) => click(sender);
            return button;
        }

        private static void AddButtons(IList<ToolStripButton> buttons, CommandSectionControl section)
        {
            foreach (var button in buttons)
            {
                section.Buttons.Add(button);
            }
        }

        /// <summary>
        /// The font scales with sfX: 8.1 pt at sfX 1, and 10.125 pt at sfX 1.25.
        /// </summary>
        private static List<ToolStripButton> AddToSubMenu(string header, CommandSectionControl section, IEnumerable<IActivity> activities, Action<object> click, float sfX)
        {
            var menu = new ToolStripDropDownButton
            {
                Text = header,
                AutoToolTip = false,
                Size = new System.Drawing.Size(ribbonMenuWidth, ribbonItemHeight),
                BackColor = System.Drawing.Color.AliceBlue,
                Margin = new Padding(1),
                Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, (float)(8.10*sfX))
            };
            section.Menues.Add(menu);
            var buttons = new List<ToolStripButton>();
            foreach (var a in activities)
            {
                var button = AddActivity(a, click, menu);
                if (button != null)
                {
                    buttons.Add(button);
                }
            }
            return buttons;
        }

        /// <summary>
        /// "Misc." is added only when some plugins have no heading; otherwise the list is empty.
        /// </summary>
        private static IEnumerable<ToolStripButton> AddSubMenuRemaining(IEnumerable<IActivity> activities, Action<object> click,
            CommandSectionControl section, float sfX)
        {
            return !activities.Any() ? new List<ToolStripButton>() : AddToSubMenu("Misc.", section, activities, click, sfX);
        }

        /// <summary>
        /// Builds a single visualization tab with headed drop-downs the same way as
        /// AddActivitiesWithHeading; every click looks up the plugin by name and opens the
        /// visualization input form.
        /// </summary>
        private void AddVisualization(IVisualization[] activities, CommandControl commander, float sfX)
        {
            if (!activities.Any())
            {
                return;
            }

            var tab = new CommandTabControl {Text = Resources.PerseusMainControl_AddVisualization_Visualization};
            commander.AddTab(tab);
            var panel = new CommandSectionControl
            {
                Text = Resources.PerseusMainControl_AddVisualization_Visualization,
                Image = Resources.processing,
                Width = 100,
                Dock = DockStyle.Fill,
                Margin = new Padding(0)
            };
            tab.Panels.Add(panel);
            var buttons = new List<ToolStripButton>();
            var headings = PerseusConstants.GetAllHeadings(activities, Path.Combine("perseus", "headingOrderVisualization.txt"));
            void click(object sender) => Visualization(PerseusConstants.GetPluginByName<IVisualization>(GetName(sender)));
            foreach (var heading in headings)
            {
                buttons.AddRange(AddToSubMenu(heading, panel,
                    PerseusConstants.GetActivitiesByHeading(heading, activities), click, sfX));
            }
            var remaining = PerseusConstants.GetActivitiesWithoutHeading(activities);
            buttons.AddRange(AddSubMenuRemaining(remaining, click, panel, sfX));
            AddButtons(buttons, panel);
        }

        /// <summary>
        /// For toolbar buttons the name is the tooltip text before the first "\r", so
        /// "Name\rDescription" gives "Name". Other senders use ToString, which for menu items is
        /// their text.
        /// </summary>
        private static string GetName(object sender)
        {
            if (sender is ToolStripButton b)
            {
                var t = b.ToolTipText;
                return t.Substring(0, t.IndexOf('\r'));
            }
            return sender.ToString();
        }
        
        /// <summary>
        /// Links tab selection back to the workflow selection, with any exception ignored. Then it
        /// builds the Matrix, Network, Sequence and Document tabs from the named plugins, each with
        /// eight click handlers that look up the plugin by name and type and call the matching
        /// handler. The visualization tab is added only in non-public builds.
        /// </summary>
        internal void Init(CommandControl commandControl1, float sfX)
        {
            resultsControl.SelectionChanged += () =>
            {
                try
                {
                    var activeMainControl = ActiveMainControl;
                    if (activeMainControl == null)
                    {
                        return;
                    }
                    SelectFromData(activeMainControl, activeMainControl.SelectedIndex);
                }
                catch (Exception)
                {
                    // ignored
                }
            };

            // A copy of the configured plugin name list is passed to the loader.
            var pluginNames = new List<string>(PerseusConstants.pluginNames);
            var activities = FileUtils.GetPlugins<IActivity>(pluginNames, true);

            {
                var allPlugins = FileUtils.GetPluginsOfType<IMatrixActivity>(activities);
                AddStandardActivities(allPlugins, commandControl1, "Matrix",
                    (sender) =>
                        Upload(
                            PerseusConstants.GetPluginByName<IMatrixUpload>(GetName(sender)),
                            DataType2.Matrix),
                    (sender) =>
                        Processing(PerseusConstants.GetPluginByName<IMatrixProcessing>(GetName(sender)),
                            DataType2.Matrix),
                    (sender) =>
                        FromMatrix(
                            PerseusConstants.GetPluginByName<PerseusLibS.Data.Matrix.IMatrixFromMatrix>(GetName(sender)),
                            DataType2.Matrix),
                    (sender) =>
                        ToMatrix(PerseusConstants.GetPluginByName<PerseusLibS.Data.Matrix.IMatrixToMatrix>(GetName(sender)),
                            DataType2.Matrix),
                    (sender) =>
                        MergeWithMatrix(
                            PerseusConstants.GetPluginByName<PerseusLibS.Data.Matrix.IMatrixMergeWithMatrix>(GetName(sender)),
                            DataType2.Matrix),
                    (sender) =>
                        Analysis(
                            PerseusConstants.GetPluginByName<IMatrixAnalysis>(GetName(sender)),
                            DataType2.Matrix),
                    (sender) =>
                        MultiProcessing(PerseusConstants.GetPluginByName<IMatrixMultiProcessing>(GetName(sender)),
                            DataType2.Matrix), (sender) =>
                        Export(PerseusConstants.GetPluginByName<IMatrixExport>(GetName(sender)),
                            DataType2.Matrix), sfX);
            }
            {
                var allPlugins = FileUtils.GetPluginsOfType<INetworkActivity>(activities);
                AddStandardActivities(allPlugins, commandControl1, "Network",
                    (sender) =>
                        Upload(PerseusConstants.GetPluginByName<INetworkUpload>(GetName(sender)),
                            DataType2.Network),
                    (sender) =>
                        Processing(PerseusConstants.GetPluginByName<INetworkProcessing>(GetName(sender)),
                            DataType2.Network),
                    (sender) =>
                        FromMatrix(
                            PerseusConstants.GetPluginByName<INetworkFromMatrix>(GetName(sender)),
                            DataType2.Network),
                    (sender) =>
                        ToMatrix(PerseusConstants.GetPluginByName<INetworkToMatrix>(GetName(sender)),
                            DataType2.Network),
                    (sender) =>
                        MergeWithMatrix(
                            PerseusConstants.GetPluginByName<INetworkMergeWithMatrix>(GetName(sender)),
                            DataType2.Network),
                    (sender) =>
                        Analysis(
                            PerseusConstants.GetPluginByName<INetworkAnalysis>(GetName(sender)),
                            DataType2.Network),
                    (sender) =>
                        MultiProcessing(PerseusConstants.GetPluginByName<INetworkMultiProcessing>(GetName(sender)),
                            DataType2.Network), (sender) =>
                        Export(PerseusConstants.GetPluginByName<INetworkExport>(GetName(sender)),
                            DataType2.Network), sfX);
            }
            {
                var allPlugins = FileUtils.GetPluginsOfType<ISequenceActivity>(activities);
                AddStandardActivities(allPlugins, commandControl1, "Sequence",
                    (sender) =>
                        Upload(PerseusConstants.GetPluginByName<ISequenceUpload>(GetName(sender)),
                            DataType2.Sequence),
                    (sender) =>
                        Processing(PerseusConstants.GetPluginByName<ISequenceProcessing>(GetName(sender)),
                            DataType2.Sequence),
                    (sender) =>
                        FromMatrix(
                            PerseusConstants.GetPluginByName<ISequenceFromMatrix>(GetName(sender)),
                            DataType2.Sequence),
                    (sender) =>
                        ToMatrix(PerseusConstants.GetPluginByName<ISequenceToMatrix>(GetName(sender)),
                            DataType2.Sequence),
                    (sender) =>
                        MergeWithMatrix(
                            PerseusConstants.GetPluginByName<ISequenceMergeWithMatrix>(GetName(sender)),
                            DataType2.Sequence),
                    (sender) =>
                        Analysis(
                            PerseusConstants.GetPluginByName<ISequenceAnalysis>(GetName(sender)),
                            DataType2.Sequence),
                    (sender) =>
                        MultiProcessing(PerseusConstants.GetPluginByName<ISequenceMultiProcessing>(GetName(sender)),
                            DataType2.Sequence), (sender) =>
                        Export(PerseusConstants.GetPluginByName<ISequenceExport>(GetName(sender)),
                            DataType2.Sequence), sfX);
            }
            {
                var allPlugins = FileUtils.GetPluginsOfType<IDocumentActivity>(activities);
                AddStandardActivities(allPlugins, commandControl1, "Document",
                    (sender) =>
                        Upload(PerseusConstants.GetPluginByName<IDocumentUpload>(GetName(sender)),
                            DataType2.Document),
                    (sender) =>
                        Processing(PerseusConstants.GetPluginByName<IDocumentProcessing>(GetName(sender)),
                            DataType2.Document),
                    (sender) =>
                        FromMatrix(
                            PerseusConstants.GetPluginByName<IDocumentFromMatrix>(GetName(sender)),
                            DataType2.Document),
                    (sender) =>
                        ToMatrix(PerseusConstants.GetPluginByName<IDocumentToMatrix>(GetName(sender)),
                            DataType2.Document),
                    (sender) =>
                        MergeWithMatrix(
                            PerseusConstants.GetPluginByName<IDocumentMergeWithMatrix>(GetName(sender)),
                            DataType2.Document),
                    (sender) =>
                        Analysis(
                            PerseusConstants.GetPluginByName<IDocumentAnalysis>(GetName(sender)),
                            DataType2.Document),
                    (sender) =>
                        MultiProcessing(PerseusConstants.GetPluginByName<IDocumentMultiProcessing>(GetName(sender)),
                            DataType2.Document), (sender) =>
                        Export(PerseusConstants.GetPluginByName<IDocumentExport>(GetName(sender)),
                            DataType2.Document), sfX);
            }
            if (!BuildType.publicVersion)
            {
                AddVisualization(FileUtils.GetPluginsOfType<IVisualization>(activities), commandControl1, sfX);
            }
        }

        /// <summary>
        /// Tells the model which data and sub-tab the user picked in the result tabs, then redraws
        /// the graph so the selection shows there.
        /// </summary>
        private void SelectFromData(DataMainControl mc, int selectedIndex)
        {
            if (mc == null)
            {
                return;
            }
            WorkflowModel.SelectFromData(mc.Id, mc.DataType, selectedIndex);
            workflowPanelControl.Invalidate();
        }

        /// <summary>
        /// Prints the whole workflow area, using the panel's full extent instead of the visible
        /// part, under the title "Workflow".
        /// </summary>
        private void exportGraphicsButton_Click(object sender, EventArgs e)
        {
            Printing.Print(workflowPanelControl, "Workflow", workflowPanelControl.Width1, workflowPanelControl.Height1);
            workflowPanelControl.Invalidate();
        }

        /// <summary>
        /// Layout: results on the left; on the right the toolbar and workflow grid above the
        /// properties panel; the task control and region manager tabs below it; the status strip at
        /// the bottom.
        /// </summary>
        private void InitializeComponent()
        {
            splitContainer1 = new SplitContainer();
            multiTabControlPlaceholder = new Panel();
            splitContainer2 = new SplitContainer();
            workflowGrid = new Panel();
            toolStrip1 = new ToolStrip();
            reLayoutButton = new ToolStripButton();
            stopButton = new ToolStripButton();
            removeNodesButton = new ToolStripButton();
            completeDownstreamButton = new ToolStripButton();
            completeUpstreamButton = new ToolStripButton();
            exportGraphicsButton = new ToolStripButton();
            useAlternativeNamesButton = new ToolStripButton();
            propertiesWindowContainer = new Panel();
            statusStrip1 = new StatusStrip();
            statusLabel = new ToolStripStatusLabel();
            dummyLabel = new ToolStripStatusLabel();
            progressBar = new ToolStripProgressBar();
            versionLabel = new ToolStripStatusLabel();
            splitContainer3 = new SplitContainer();
            propertiesGrid = new Panel();
            tabControl1 = new TabControl();
            tabPage2 = new TabPage();
            threadControl = new ThreadControl();
            tabPage1 = new TabPage();
            regionControl1 = new RegionControl();
            ((System.ComponentModel.ISupportInitialize) splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) splitContainer2).BeginInit();
            splitContainer2.Panel1.SuspendLayout();
            splitContainer2.Panel2.SuspendLayout();
            splitContainer2.SuspendLayout();
            toolStrip1.SuspendLayout();
            propertiesWindowContainer.SuspendLayout();
            statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) splitContainer3).BeginInit();
            splitContainer3.Panel1.SuspendLayout();
            splitContainer3.Panel2.SuspendLayout();
            splitContainer3.SuspendLayout();
            tabControl1.SuspendLayout();
            tabPage2.SuspendLayout();
            tabPage1.SuspendLayout();
            SuspendLayout();
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.Location = new System.Drawing.Point(0, 0);
            splitContainer1.Margin = new Padding(0);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Panel1.Controls.Add(multiTabControlPlaceholder);
            splitContainer1.Panel2.Controls.Add(splitContainer2);
            splitContainer1.Size = new System.Drawing.Size(870, 582);
            splitContainer1.SplitterDistance = 341;
            splitContainer1.TabIndex = 1;
            // 
            // multiTabControlPlaceholder
            // 
            multiTabControlPlaceholder.Dock = DockStyle.Fill;
            multiTabControlPlaceholder.Location = new System.Drawing.Point(0, 0);
            multiTabControlPlaceholder.Margin = new Padding(0);
            multiTabControlPlaceholder.Name = "multiTabControlPlaceholder";
            multiTabControlPlaceholder.Size = new System.Drawing.Size(341, 582);
            multiTabControlPlaceholder.TabIndex = 2;
            // 
            // splitContainer2
            // 
            splitContainer2.Dock = DockStyle.Fill;
            splitContainer2.Location = new System.Drawing.Point(0, 0);
            splitContainer2.Name = "splitContainer2";
            splitContainer2.Panel1.Controls.Add(workflowGrid);
            splitContainer2.Panel1.Controls.Add(toolStrip1);
            splitContainer2.Panel2.Controls.Add(propertiesWindowContainer);
            splitContainer2.Size = new System.Drawing.Size(525, 582);
            splitContainer2.SplitterDistance = 203;
            splitContainer2.TabIndex = 0;
            // 
            // workflowGrid
            // 
            workflowGrid.Dock = DockStyle.Fill;
            workflowGrid.Location = new System.Drawing.Point(0, 25);
            workflowGrid.Margin = new Padding(0);
            workflowGrid.Name = "workflowGrid";
            workflowGrid.Size = new System.Drawing.Size(203, 557);
            workflowGrid.TabIndex = 3;
            // 
            // toolStrip1
            // 
            toolStrip1.ImageScalingSize = new System.Drawing.Size(17, 17);
            toolStrip1.Items.AddRange(new ToolStripItem[]
            {
                reLayoutButton, stopButton, removeNodesButton, completeDownstreamButton, completeUpstreamButton,
                exportGraphicsButton, useAlternativeNamesButton
            });
            toolStrip1.Location = new System.Drawing.Point(0, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new System.Drawing.Size(203, 25);
            toolStrip1.TabIndex = 2;
            toolStrip1.Text = "toolStrip1";
            // 
            // reLayoutButton
            // 
            reLayoutButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            reLayoutButton.Image = Resources.relayoutButton_Image;
            reLayoutButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            reLayoutButton.Name = "reLayoutButton";
            reLayoutButton.Size = new System.Drawing.Size(23, 22);
            reLayoutButton.ToolTipText = "Re-layout";
            reLayoutButton.Click += ReLayoutButton_OnClick;
            // 
            // stopButton
            // 
            stopButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            stopButton.Image = Resources.cancelButton_Image;
            stopButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            stopButton.Name = "stopButton";
            stopButton.Size = new System.Drawing.Size(23, 22);
            stopButton.ToolTipText = "Stop activity";
            stopButton.Click += StopButton_OnClick;
            // 
            // removeNodesButton
            // 
            removeNodesButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            removeNodesButton.Image = Resources.removeNodesButton_Image;
            removeNodesButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            removeNodesButton.Name = "removeNodesButton";
            removeNodesButton.Size = new System.Drawing.Size(23, 22);
            removeNodesButton.ToolTipText = "Remove selected nodes";
            removeNodesButton.Click += RemoveNodesButton_OnClick;
            // 
            // completeDownstreamButton
            // 
            completeDownstreamButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            completeDownstreamButton.Image = Resources.downstreamSelectionButton_Image;
            completeDownstreamButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            completeDownstreamButton.Name = "completeDownstreamButton";
            completeDownstreamButton.Size = new System.Drawing.Size(23, 22);
            completeDownstreamButton.ToolTipText = "Complete selection downstream";
            completeDownstreamButton.Click += CompleteDownstreamButton_OnClick;
            // 
            // completeUpstreamButton
            // 
            completeUpstreamButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            completeUpstreamButton.Image = Resources.upstreamSelectionButton_Image;
            completeUpstreamButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            completeUpstreamButton.Name = "completeUpstreamButton";
            completeUpstreamButton.Size = new System.Drawing.Size(23, 22);
            completeUpstreamButton.ToolTipText = "Complete selection upstream";
            completeUpstreamButton.Click += CompleteUpstreamButton_OnClick;
            // 
            // exportGraphicsButton
            // 
            exportGraphicsButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            exportGraphicsButton.Image = Resources.exportGraphicsButton_Image;
            exportGraphicsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            exportGraphicsButton.Name = "exportGraphicsButton";
            exportGraphicsButton.Size = new System.Drawing.Size(23, 22);
            exportGraphicsButton.ToolTipText = "Export graphics";
            exportGraphicsButton.Click += exportGraphicsButton_Click;
            // 
            // useAlternativeNamesButton
            // 
            useAlternativeNamesButton.Checked = true;
            useAlternativeNamesButton.CheckOnClick = true;
            useAlternativeNamesButton.CheckState = CheckState.Checked;
            useAlternativeNamesButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            useAlternativeNamesButton.Image = Resources.document;
            useAlternativeNamesButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            useAlternativeNamesButton.Name = "useAlternativeNamesButton";
            useAlternativeNamesButton.Size = new System.Drawing.Size(23, 22);
            useAlternativeNamesButton.ToolTipText = "Use alternative names";
            useAlternativeNamesButton.Click += UseAlternativeNamesButton_OnClick;
            // 
            // propertiesWindowContainer
            // 
            propertiesWindowContainer.Controls.Add(splitContainer3);
            propertiesWindowContainer.Dock = DockStyle.Fill;
            propertiesWindowContainer.Location = new System.Drawing.Point(0, 0);
            propertiesWindowContainer.Margin = new Padding(1);
            propertiesWindowContainer.Name = "propertiesWindowContainer";
            propertiesWindowContainer.Size = new System.Drawing.Size(318, 582);
            propertiesWindowContainer.TabIndex = 1;
            // 
            // statusStrip1
            // 
            statusStrip1.ImageScalingSize = new System.Drawing.Size(40, 40);
            statusStrip1.Items.AddRange(new ToolStripItem[] {statusLabel, dummyLabel, progressBar, versionLabel});
            statusStrip1.Location = new System.Drawing.Point(0, 582);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Size = new System.Drawing.Size(870, 22);
            statusStrip1.TabIndex = 2;
            statusStrip1.Text = "statusStrip1";
            // 
            // statusLabel
            // 
            statusLabel.Name = "statusLabel";
            statusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // dummyLabel
            // 
            dummyLabel.Name = "dummyLabel";
            dummyLabel.Size = new System.Drawing.Size(753, 17);
            dummyLabel.Spring = true;
            // 
            // progressBar
            // 
            progressBar.Name = "progressBar";
            progressBar.Size = new System.Drawing.Size(100, 16);
            // 
            // versionLabel
            // 
            versionLabel.Name = "versionLabel";
            versionLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // splitContainer3
            // 
            splitContainer3.Dock = DockStyle.Fill;
            splitContainer3.Location = new System.Drawing.Point(0, 0);
            splitContainer3.Margin = new Padding(0);
            splitContainer3.Name = "splitContainer3";
            splitContainer3.Orientation = Orientation.Horizontal;
            splitContainer3.Panel1.Controls.Add(propertiesGrid);
            splitContainer3.Panel2.Controls.Add(tabControl1);
            splitContainer3.Size = new System.Drawing.Size(318, 582);
            splitContainer3.SplitterDistance = 450;
            splitContainer3.TabIndex = 0;
            // 
            // propertiesGrid
            // 
            propertiesGrid.Dock = DockStyle.Fill;
            propertiesGrid.Location = new System.Drawing.Point(0, 0);
            propertiesGrid.Margin = new Padding(0);
            propertiesGrid.Name = "propertiesGrid";
            propertiesGrid.Size = new System.Drawing.Size(318, 450);
            propertiesGrid.TabIndex = 2;
            // 
            // tabControl1
            // 
            tabControl1.Alignment = TabAlignment.Bottom;
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new System.Drawing.Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(318, 128);
            tabControl1.TabIndex = 2;
            // 
            // tabPage2
            // 
            tabPage2.Controls.Add(threadControl);
            tabPage2.Location = new System.Drawing.Point(4, 4);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new Padding(3);
            tabPage2.Size = new System.Drawing.Size(310, 102);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "Task control";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // threadControl
            // 
            threadControl.Dock = DockStyle.Fill;
            threadControl.Location = new System.Drawing.Point(3, 3);
            threadControl.Margin = new Padding(0);
            threadControl.Name = "threadControl";
            threadControl.Size = new System.Drawing.Size(304, 96);
            threadControl.TabIndex = 2;
            // 
            // tabPage1
            // 
            tabPage1.Controls.Add(regionControl1);
            tabPage1.Location = new System.Drawing.Point(4, 4);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new Padding(3);
            tabPage1.Size = new System.Drawing.Size(310, 102);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "Region manager";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // regionControl1
            // 
            regionControl1.Dock = DockStyle.Fill;
            regionControl1.Location = new System.Drawing.Point(3, 3);
            regionControl1.Name = "regionControl1";
            regionControl1.Size = new System.Drawing.Size(304, 96);
            regionControl1.TabIndex = 0;
            // 
            // PerseusMainControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(splitContainer1);
            Controls.Add(statusStrip1);
            Name = "PerseusMainControl";
            Size = new System.Drawing.Size(870, 604);
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize) splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            splitContainer2.Panel1.ResumeLayout(false);
            splitContainer2.Panel1.PerformLayout();
            splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize) splitContainer2).EndInit();
            splitContainer2.ResumeLayout(false);
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            propertiesWindowContainer.ResumeLayout(false);
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            splitContainer3.Panel1.ResumeLayout(false);
            splitContainer3.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize) splitContainer3).EndInit();
            splitContainer3.ResumeLayout(false);
            tabControl1.ResumeLayout(false);
            tabPage2.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
