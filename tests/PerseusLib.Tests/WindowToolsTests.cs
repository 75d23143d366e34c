/*
 * Drives the shown main window through Window. Run, a UI-thread timer, hands each form that
 * becomes visible to handler functions until one claims it, so commands that wait in modal dialogs
 * can return. On claims forms of one type, Press answers message boxes, and SaveAs fills the save
 * dialog. Plugin commands are called by reflection on private methods of the main control, with
 * the small activities at the end, which share one base of fixed metadata. LoadAndImpute gives
 * load, data, processing and data nodes, and Click hits a node 5 pixels inside its corner. Every
 * test uses the one "tools" temp folder and rewrites its matrix file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BaseLib.Forms.Scroll;
using BaseLib.Forms.Table;
using BaseLib.Graphic;
using BaseLib.Query;
using BaseLibS.Graph;
using BaseLibS.Num.Matrix;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using PerseusLib.Forms;
using PerseusLibS.Api;
using PerseusLibS.Api.PluginApi;
using PerseusLibS.Data;
using PerseusLibS.Workflow;
using Xunit;

namespace PerseusLib.Tests
{
    /// <summary>
    /// The window menu, the workflow toolbar, node properties, the input forms of multi-processing
    /// and visualization, and the tools, each through the real window.
    /// </summary>
    public class WindowToolsTests
    {
        /// <summary>
        /// A single folder shared by all tests here; nothing deletes it.
        /// </summary>
        private static readonly string folder = Path.Combine(Path.GetTempPath(), "perseuslib-tests", "tools");

        /// <summary>
        /// Columns A, B and C are main, G is category and Id is text. Rows r1 and r2 each miss one
        /// main value.
        /// </summary>
        private static string WriteMatrix()
        {
            string file = Path.Combine(folder, "m.txt");
            Directory.CreateDirectory(folder);
            File.WriteAllText(file, "A\tB\tC\tG\tId\n#!{Type}E\tE\tE\tC\tT\n1.5\t2\t\ta\tr1\n4\t\t6\tb\tr2\n7\t8\t9\ta\tr3\n");
            return file;
        }

        /// <summary>
        /// Runs a command; each form that shows meanwhile is given (once) to the handlers until
        /// one of them takes it.
        /// </summary>
        private static void Run(Action command, params Func<Form, bool>[] handlers)
        {
            // Forms already claimed are never offered again, even if still visible on the next
            // tick. Forms that no handler takes are offered again on each tick.
            HashSet<Form> done = new HashSet<Form>();
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // The list is copied because handlers close forms and so change OpenForms.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !done.Contains(f)).ToArray())
                    {
                        // Any stops at the first handler that returns true.
                        if (handlers.Any(h => h(f))) done.Add(f);
                    }
                };
                timer.Start();
                command();
            }
        }

        private static Func<Form, bool> On<T>(Action<T> act) where T : Form => f =>
        {
            if (!(f is T t)) return false;
            act(t);
            return true;
        };

        /// <summary>
        /// Answers a message box with one of its buttons.
        /// </summary>
        private static Func<Form, bool> Press(string button) => f =>
        {
            // Unlike the session tests' Answer, the button text must match exactly, and Single
            // throws if it is missing.
            if (f.GetType().Name != "MessageBoxForm") return false;
            f.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
            return true;
        };

        /// <summary>
        /// Answers a save-file dialog with a file name. Mono's dialog hangs when Save is pressed
        /// in its first half second, so the answer waits until it has been shown for a while.
        /// </summary>
        private static Func<Form, bool> SaveAs(string file)
        {
            // The stopwatch lives in the closure and starts on the first tick that sees the
            // dialog. Until 1500 ms have passed the handler returns false, so Run offers the
            // dialog again on later ticks.
            System.Diagnostics.Stopwatch shown = null;
            return f =>
            {
                // The file-name box is a plain ComboBox in DropDown style; the exact type check
                // excludes derived combo boxes. A form without one is not the save dialog.
                ComboBox name = f.Controls.OfType<ComboBox>().FirstOrDefault(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
                if (name == null) return false;
                shown = shown ?? System.Diagnostics.Stopwatch.StartNew();
                if (shown.ElapsedMilliseconds < 1500) return false;
                name.Text = file;
                f.AcceptButton.PerformClick();
                return true;
            };
        }

        /// <summary>
        /// The item text only needs to contain the given words, but the match must be unique in
        /// that menu.
        /// </summary>
        private static ToolStripMenuItem MenuItem(Window w, string menu, string text) =>
            Window.FindAll<MenuStrip>(w.Form).Single().Items.OfType<ToolStripMenuItem>().Single(i => i.Text == menu)
                .DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text.Contains(text));

        /// <summary>
        /// Searches the items of every ToolStrip in the main control for an exact tooltip match.
        /// </summary>
        private static ToolStripItem ToolButton(Window w, string tip) =>
            Window.FindAll<ToolStrip>(w.Main).SelectMany(t => t.Items.Cast<ToolStripItem>()).Single(i => i.ToolTipText == tip);

        private static void Click(Window w, WorkflowNode n) =>
            w.Main.workflowPanelControl.Client.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, n.X + 5, n.Y + 5, 0));

        private static DataNode Node(Window w, string name) => w.Model.nodes.OfType<DataNode>().Single(n => n.Name == name);

        private static void Invoke(Window w, string method, params object[] args) =>
            typeof(PerseusMainControl).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w.Main, args);

        private static void LoadAndImpute(Window w)
        {
            w.Load(WriteMatrix());
            // Afterwards the graph holds the load node, data node "m", the processing node and the
            // imputed data node, with two tabs.
            CommandSectionControl processing = Window.FindAll<CommandControl>(w.Form).Single().Tabs.Single(t => t.Text == "Matrix")
                .Panels.Single(p => p.Text == "Processing");
            w.WithOk(() => processing.Menues.Single(m => m.Text == "Imputation").DropDownItems.Cast<ToolStripItem>()
                .Single(i => i.Text == "Row average imputation").PerformClick());
            w.WaitFor(() => w.Tabs.Length == 2 && w.Model.nodes.OfType<ActivityNode>().All(a => !a.running));
        }

        [Fact]
        public void WindowMenuRenamesTurnsSplitsAndJoins()
        {
            using (Window w = new Window())
            {
                Run(() => MenuItem(w, "Window", "Rename session").PerformClick(), On<StringQueryForm>(f =>
                {
                    f.Controls.OfType<TextBox>().Single().Text = "exp2";
                    f.AcceptButton.PerformClick();
                }));
                Assert.Equal("exp2  -  Perseus", w.Form.Text);
                Orientation orientation = w.Main.splitContainer1.Orientation;
                // Each click of the orientation item toggles the orientation of the main split
                // container.
                MenuItem(w, "Window", "orientation").PerformClick();
                Assert.NotEqual(orientation, w.Main.splitContainer1.Orientation);
                ToolStripMenuItem results = MenuItem(w, "Window", "join results");
                ToolStripMenuItem properties = MenuItem(w, "Window", "join properties");
                // The first click of each join item moves the results and the properties into
                // their own windows, and the titles gain "workflow", "results" and "parameters".
                results.PerformClick();
                properties.PerformClick();
                PerseusAuxForm aux = w.Main.auxWindow;
                PerseusParameterAuxForm parameters = w.Main.parameterWindow;
                Assert.Same(aux.mainView, w.Main.resultsControl.Parent);
                Assert.Same(parameters.mainView, w.Main.splitContainer3.Parent);
                Assert.Equal(new[] { "exp2  -  Perseus workflow", "exp2  -  Perseus results", "exp2  -  Perseus parameters" },
                    new[] { w.Form.Text, aux.Text, parameters.Text });
                // The second click joins them back: both windows are cleared and hidden, the
                // controls return to their placeholders and the title loses its suffix.
                results.PerformClick();
                properties.PerformClick();
                Assert.True(w.Main.auxWindow == null && w.Main.parameterWindow == null && !aux.Visible && !parameters.Visible);
                Assert.Same(w.Main.multiTabControlPlaceholder, w.Main.resultsControl.Parent);
                Assert.Same(w.Main.propertiesWindowContainer, w.Main.splitContainer3.Parent);
                Assert.Equal("exp2  -  Perseus", w.Form.Text);
            }
        }

        [Fact]
        public void ToolbarCompletesSelectionAndRemovesNodesWithTheirTabs()
        {
            using (Window w = new Window())
            {
                LoadAndImpute(w);
                DataNode raw = Node(w, "m");
                // Downstream from raw selects everything but the load node. Both sides are ordered
                // by Y, so the order of selection does not matter.
                Click(w, raw);
                ToolButton(w, "Complete selection downstream").PerformClick();
                Assert.Equal(w.Model.nodes.Where(n => !(n is LoadNode)).OrderBy(n => n.Y), w.Model.selectedNodes.OrderBy(n => n.Y));
                Click(w, w.Model.nodes.OfType<ProcessingNode>().Single());
                // Upstream from the processing node selects it, the raw data node and the load
                // node: 3 nodes.
                ToolButton(w, "Complete selection upstream").PerformClick();
                Assert.Equal(3, w.Model.selectedNodes.Count);
                // Clicking raw alone replaces the selection before removal.
                Click(w, raw);
                Run(() => ToolButton(w, "Remove selected nodes").PerformClick(), Press("OK"));
                Assert.DoesNotContain(raw, w.Model.nodes);
                // The graph drops from 4 nodes to 3. Raw's tab and stored data go, while the
                // imputed tab and data stay.
                Assert.Equal(3, w.Model.nodes.Count());
                Assert.Single(w.Tabs);
                Assert.Single(w.Model.dataRepository);
            }
        }

        [Fact]
        public void StopActivityAbortsTheSelectedRunningStep()
        {
            using (Window w = new Window())
            {
                w.Load(WriteMatrix());
                // Endless never returns, so its node keeps running until it is stopped.
                Invoke(w, "Processing", new Endless(), DataType2.Matrix);
                ProcessingNode step = w.Model.nodes.OfType<ProcessingNode>().Single();
                Click(w, step);
                Run(() => ToolButton(w, "Stop activity").PerformClick(), Press("OK"));
                w.WaitFor(() => !step.running);
                // A stopped step carries the error "Stopped." and adds no tab.
                Assert.Equal("Stopped.", step.error);
                Assert.Single(w.Tabs);
            }
        }

        [Fact]
        public void SaveAsImageWritesTheWholeGraph()
        {
            using (Window w = new Window())
            {
                LoadAndImpute(w);
                string file = Path.Combine(folder, "graph.png");
                // Deleting first means the image read below can only be the one this run wrote.
                File.Delete(file);
                Run(() => MenuItem(w, "File", "Save as image").PerformClick(), SaveAs(file));
                DataNode last = w.Model.nodes.OfType<DataNode>().OrderBy(n => n.Y).Last();
                using (Bitmap image = new Bitmap(file))
                {
                    // The image has the model's full width and height, not the visible panel's
                    // size.
                    Assert.Equal(new Size(w.Model.Width, w.Model.Height), image.Size);
                    // A pixel 10 pixels right and 5 pixels down from the corner of the lowest data
                    // node must have the matrix fill colour.
                    Assert.Equal(PerseusLibS.PerseusConstants.GetFillColor(DataType2.Matrix).ToColor().ToArgb(),
                        image.GetPixel(last.X + 10, last.Y + 5).ToArgb());
                }
            }
        }

        [Fact]
        public void EditGestureChangesNamesAndColoursOfTabAndNode()
        {
            using (Window w = new Window())
            {
                w.Load(WriteMatrix());
                DataNode raw = Node(w, "m");
                Click(w, raw);
                Run(() => w.Main.workflowPanelControl.Client.OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, raw.X + 5, raw.Y + 5, 0)),
                    On<PropertiesForm>(f =>
                    {
                        Assert.Equal("m - Properties", f.Text);
                        // The first TextBox is the name and the second the description; the first
                        // button's back colour is the node colour.
                        TextBox[] texts = Window.FindAll<TextBox>(f).ToArray();
                        texts[0].Text = "raw data";
                        texts[1].Text = "as measured";
                        Window.FindAll<Button>(f).First().BackColor = Color.Red;
                        f.AcceptButton.PerformClick();
                    }));
                TabPage tab = w.Main.resultsControl.TabItems.Single();
                // The name goes to the tab's text and the node's altName; the description goes to
                // the tab's tooltip and the node's description.
                Assert.Equal(new[] { "raw data", "as measured", "raw data", "as measured" },
                    new[] { tab.Text, tab.ToolTipText, raw.altName, raw.description });
                Assert.Equal("raw data", w.Model.dataRepository.Values.Single().AltName);
                Assert.Equal(Color.Red.ToArgb(), tab.BackColor.ToArgb());
                Assert.Equal(Color.Red.ToArgb(), raw.FillColor.ToColor().ToArgb());
                // The button switches the tab title between the original name "m" and the
                // alternative name.
                w.Main.useAlternativeNamesButton.PerformClick();
                Assert.Equal("m", tab.Text);
                w.Main.useAlternativeNamesButton.PerformClick();
                Assert.Equal("raw data", tab.Text);
            }
        }

        /// <summary>
        /// A removed analysis takes its tab and its place in the result count; the next one gets
        /// the next tab.
        /// </summary>
        [Fact]
        public void ChosenAnalysisTabSelectsItsComponentAndIsRemovedAlone()
        {
            using (Window w = new Window())
            {
                DataMainControl tab = w.Load(WriteMatrix());
                DataNode raw = Node(w, "m");
                Invoke(w, "Analysis", new RowCount(), DataType2.Matrix);
                w.WaitFor(() => tab.ResultCount == 1);
                // The tab's first TabControl holds the "Data" page followed by one page per
                // result.
                TabControl inner = Window.FindAll<TabControl>(tab).First();
                // Selecting result page 1 sets the node's selectedComponent to 1 and shows
                // activity properties, so Remove acts on the analysis and not on the node.
                inner.SelectedIndex = 1;
                Assert.Equal(1, raw.selectedComponent);
                Assert.IsType<ActivityPropertiesControl>(w.Main.propertiesGrid.Controls.Cast<Control>().Single());
                Run(() => ToolButton(w, "Remove selected nodes").PerformClick(), Press("OK"));
                // Only the Data page is left, the result count is 0 and the node lists no
                // analysis.
                Assert.Equal(new[] { "Data" }, inner.TabPages.Cast<TabPage>().Select(p => p.Text));
                Assert.Equal(0, tab.ResultCount);
                Assert.Empty(raw.analysisNames);
                // Clicking raw selects it again before the next analysis.
                Click(w, raw);
                Invoke(w, "Analysis", new RowCount(), DataType2.Matrix);
                w.WaitFor(() => tab.ResultCount == 1);
                // RowCount's result over the three data rows titles its page "3 rows".
                Assert.Equal(new[] { "Data", "3 rows" }, inner.TabPages.Cast<TabPage>().Select(p => p.Text));
                Assert.Same(raw, w.Model.nodes.OfType<DataNode>().Single());
            }
        }

        [Fact]
        public void InputFormsTakeTheChosenNodesAndRunThePlugins()
        {
            using (Window w = new Window())
            {
                w.Load(WriteMatrix());
                // The file is loaded twice; the second data node shows as "m (2)", so Node(w, "m")
                // still finds one node.
                w.Load(WriteMatrix());
                // MultiProcessing leaves its input form open and returns, so the form is found in
                // OpenForms.
                Invoke(w, "MultiProcessing", new SumOfMatrices(), DataType2.Matrix);
                MultiProcessingInputForm form = Application.OpenForms.OfType<MultiProcessingInputForm>().Single();
                // Clicking node "m" while the form is open adds it to the form's list, next to "m
                // (2)".
                Click(w, Node(w, "m"));
                Assert.Equal(new[] { "m (2)", "m" }, Window.FindAll<ListBox>(form).Single().Items.Cast<string>());
                Window.FindAll<Button>(form).Single(b => b.Text == "OK").PerformClick();
                w.WaitFor(() => w.Tabs.Length == 3 && w.Model.nodes.OfType<ActivityNode>().All(a => !a.running));
                // The sum of two copies of the matrix: row r1 gives A = 1.5 + 1.5 = 3 and B = 2 +
                // 2 = 4.
                Assert.Equal(new[] { 3.0, 4 }, new[] { w.Tabs[2].Id }.Select(id => (IMatrixData)w.Model.dataRepository[(id, DataType2.Matrix)])
                    .SelectMany(m => new[] { m.Values.Get(0, 0), m.Values.Get(0, 1) }));
                Assert.Equal(2, w.Model.GetPredecessors(w.Model.nodes.OfType<MultiProcessingNode>().Single()).Length);
                Click(w, Node(w, "m"));
                Invoke(w, "Visualization", new Picture());
                VisualizationInputForm vis = Application.OpenForms.OfType<VisualizationInputForm>().Single();
                Window.FindAll<Button>(vis).Single(b => b.Text == "OK").PerformClick();
                w.WaitFor(() => w.Tabs.Length == 4);
                Assert.Equal(DataType2.Visualization, w.Tabs[3].DataType);
                Assert.Single(w.Model.nodes.OfType<VisualizationDataNode>());
                // Both input forms stay open after OK, so they are disposed here.
                form.Dispose();
                vis.Dispose();
            }
        }

        [Fact]
        public void AnnotationDownloadFetchesTheSettingsAddressIntoTheAnnotationFolder()
        {
            string source = Path.Combine(folder, "server", "mainAnnot.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            // The annotation file's first column name is its base name; the other column names are
            // the annotations it offers.
            File.WriteAllText(source, "UniProt\tGene name\tProtein names\nP1\tG1\tProtein 1\n");
            // Removing the earlier copy ensures the file checked below was downloaded in this run.
            File.Delete(Path.Combine(PerseusUtils.AnnotationFolder, "mainAnnot.txt"));
            // The settings address points to the local source as a file URI, so the download reads
            // from disk.
            Properties.Settings.Default.AnnotationUrl = new Uri(source).AbsoluteUri;
            using (Window w = new Window())
            {
                Run(() => MenuItem(w, "Tools", "Annotation download").PerformClick(), On<DownloadAnnotationForm>(f =>
                {
                    f.AcceptButton.PerformClick();
                    f.Close();
                }));
            }
            // The three arrays run in parallel: the entry of the downloaded file gives its base
            // name and its annotation names.
            string[][] annots = PerseusUtils.GetAvailableAnnots(out string[] baseNames, out string[] files);
            int i = Array.IndexOf(files, Path.Combine(PerseusUtils.AnnotationFolder, "mainAnnot.txt"));
            Assert.Equal("UniProt", baseNames[i]);
            Assert.Equal(new[] { "Gene name", "Protein names" }, annots[i]);
        }

        /// <summary>
        /// Cancel keeps the window open and writes nothing. No closes it without saving. Yes saves
        /// to the folder as "exit.sps" and closes.
        /// </summary>
        [Theory]
        [InlineData("Cancel", true, false)]
        [InlineData("No", false, false)]
        [InlineData("Yes", false, true)]
        public void ExitAsksWhetherToSaveFirst(string answer, bool staysOpen, bool saves)
        {
            string session = Path.Combine(folder, "exit.sps");
            File.Delete(session);
            using (Window w = new Window())
            {
                w.Form.FileName = "exit";
                w.Form.FolderPath = folder;
                Run(() => MenuItem(w, "File", "Exit").PerformClick(), Press(answer));
                Assert.Equal(staysOpen, w.Form.Visible);
                Assert.Equal(saves, File.Exists(session));
            }
        }

        /// <summary>
        /// Fixed metadata shared by the test activities under the heading "Test". Each subclass
        /// adds its name and declares its own plugin interface.
        /// </summary>
        private class Activity
        {
            public string Description => "";
            public bool HasButton => false;
            public Bitmap2 DisplayImage => null;
            public bool IsActive => true;
            public float DisplayRank => 0;
            public string Url => "";
            public string Heading => "Test";
            public int GetMaxThreads(Parameters parameters) => 1;
            public string HelpOutput => "";
            public string[] HelpSupplTables => new string[0];
            public int NumSupplTables => 0;
            public string[] HelpDocuments => new string[0];
            public int NumDocuments => 0;
        }

        private class RowCount : Activity, IMatrixAnalysis
        {
            public string Name => "Row count";
            public Parameters GetParameters(IMatrixData mdata, ref string errString) => new Parameters();
            public IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param, ProcessInfo processInfo) => new Result(mdata.RowCount + " rows");
        }

        /// <summary>
        /// A processing that runs until it is stopped.
        /// </summary>
        private class Endless : Activity, IMatrixProcessing
        {
            public string Name => "Endless";
            public Parameters GetParameters(IMatrixData mdata, ref string errString) => new Parameters();

            /// <summary>
            /// Loops forever; only the window's stop can end it.
            /// </summary>
            public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables, ref IDocumentData[] documents,
                ProcessInfo processInfo)
            {
                while (true) System.Threading.Thread.Sleep(10);
            }
        }

        private class Result : IAnalysisResult
        {
            public Result(string heading) => Heading = heading;
            public string Heading { get; }
            public object CreateUiElement(Action<string> updateStatus, Action<IData> newData) => new Label { Text = Heading };
        }

        /// <summary>
        /// The cell-wise sum of the main values of the matrices.
        /// </summary>
        private class SumOfMatrices : Activity, IMatrixMultiProcessing
        {
            public string Name => "Sum of matrices";
            public Parameters GetParameters(IMatrixData[] inputData, ref string errString) => new Parameters();

            public IMatrixData ProcessData(IMatrixData[] inputData, Parameters param, ref IMatrixData[] supplTables,
                ref IDocumentData[] documents, ProcessInfo processInfo)
            {
                // The first input is reused as the output with its values replaced, so the other
                // columns (G, Id) come from it.
                IMatrixData sum = inputData[0];
                double[,] values = new double[sum.RowCount, sum.ColumnCount];
                for (int i = 0; i < sum.RowCount; i++)
                    for (int j = 0; j < sum.ColumnCount; j++)
                        values[i, j] = inputData.Sum(m => m.Values.Get(i, j));
                sum.Values = new DoubleMatrixIndexer(values);
                return sum;
            }
        }

        /// <summary>
        /// Minimal visualization data, marked with the Visualization type so the fourth tab takes
        /// that type.
        /// </summary>
        [Serializable]
        private class Drawing : InternalData
        {
            public override DataType2 DataType2 => DataType2.Visualization;
        }

        private class Picture : Activity, IVisualization
        {
            public string Name => "Picture";
            public Parameters GetParameters(InternalData[] inputData, ref string errString) => new Parameters();
            /// <summary>
            /// Returns a new empty Drawing whatever the input.
            /// </summary>
            public IData2 CreateVisualization(InternalData[] inputData, Parameters param, ProcessInfo processInfo) => new Drawing();
        }
    }
}
