using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BaseLib.Forms.Table;
using BaseLib.Param;
using BaseLibS.Graph;
using BaseLibS.Param;
using BaseLibS.Table;
using BaseLibS.Util;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using PerseusCmdLib;
using PerseusCmdLib.Api;
using PerseusCmdLib.Impl;
using PerseusLib.Forms;
using PerseusLibS;
using PerseusLibS.Data;
using PerseusLibS.Workflow;
using Xunit;

namespace PerseusLib.Tests
{
    /// <summary>
    /// Sessions, workflow files and paste through the real window.
    /// </summary>
    public class SessionTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "perseuslib-tests", Guid.NewGuid().ToString());

        public SessionTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        [Serializable]
        private class RowCountResult : IAnalysisResult
        {
            public RowCountResult(int rows) => Rows = rows;
            public int Rows { get; }
            public string Heading => "Row count";
            public object CreateUiElement(Action<string> updateStatus, Action<IData> newData) => new Label { Text = Rows.ToString() };
        }

        /// <summary>
        /// The smallest analysis: the number of rows.
        /// </summary>
        private class RowCount : IMatrixAnalysis
        {
            public string Name => "Row count";
            public string Description => "";
            public bool HasButton => false;
            public Bitmap2 DisplayImage => null;
            public bool IsActive => true;
            public float DisplayRank => 0;
            public string Url => "";
            public string Heading => "";
            public int GetMaxThreads(Parameters parameters) => 1;
            public Parameters GetParameters(IMatrixData mdata, ref string errString) => new Parameters();
            public IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param, ProcessInfo processInfo) => new RowCountResult(mdata.RowCount);
        }

        private class Plugins : IPluginManager
        {
            public T GetActivity<T>(string name) where T : IActivity =>
                name == "Row count" ? (T)(object)new RowCount() : new PerseusConstantsPluginManager().GetActivity<T>(name);
        }

        /// <summary>
        /// Runs a command; every question it asks is answered with the button. Any other message
        /// box is closed and fails the test.
        /// </summary>
        private static void Answer(string button, Action command)
        {
            bool other = false;
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name == "MessageBoxForm").ToArray())
                    {
                        Button[] buttons = f.Controls.OfType<Button>().ToArray();
                        Button b = buttons.FirstOrDefault(x => x.Text.Replace("&", "") == button);
                        other |= b == null && buttons.Length > 0;
                        (b ?? buttons.FirstOrDefault())?.PerformClick();
                    }
                };
                timer.Start();
                command();
            }
            Assert.False(other, "unexpected message");
        }

        /// <summary>
        /// Loads a matrix, replaces its missing values by the row mean and counts the rows of the
        /// result: the window then shows two matrix tabs, the second with a result tab.
        /// </summary>
        private void LoadProcessAnalyze(Window w)
        {
            string file = Path.Combine(folder, "m.txt");
            File.WriteAllText(file, "A\tB\tC\tId\n#!{Type}E\tE\tE\tT\n1\t\t3\tr1\n4\t5\t6\tr2\n");
            w.Load(file);
            w.WithOk(() => ((ToolStripItem)Window.FindAll<CommandControl>(w.Form).Single().Tabs.Single(t => t.Text == "Matrix").Panels
                .Single(p => p.Text == "Processing").Menues.Single(m => m.Text == "Imputation").DropDownItems.Cast<ToolStripItem>()
                .Single(i => i.Text == "Row average imputation")).PerformClick());
            w.WaitFor(() => w.Tabs.Length == 2 && w.Model.nodes.OfType<ActivityNode>().All(n => !n.running));
            w.Main.resultsControl.ActivateChild(w.Tabs[1]);
            typeof(PerseusMainControl).GetMethod("Analysis", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(w.Main, new object[] { new RowCount(), DataType2.Matrix });
            w.WaitFor(() => w.Tabs[1].ResultCount == 1);
        }

        /// <summary>
        /// What the window shows: per tab its title, its table and its results.
        /// </summary>
        private static string[] Shown(Window w) => w.Tabs.Select(tab =>
        {
            ITableModel t = Window.FindAll<TableView>(tab).First().TableModel;
            string page = w.Main.resultsControl.TabItems.Single(p => p.Controls[0] == tab).Text;
            return page + ": " + string.Join(" ", Enumerable.Range(0, t.RowCount).SelectMany(r =>
                Enumerable.Range(0, t.ColumnCount).Select(c => t.GetEntry(r, c)))) + " | " +
                string.Join(" ", w.Model.analysisRepository.TryGetValue(w.Model.dataRepository[(tab.Id, tab.DataType)], out var rs)
                    ? rs.Cast<RowCountResult>().Select(r => r.Heading + "=" + r.Rows) : new string[0]) + " | " + tab.ResultCount;
        }).ToArray();

        private static string[] Graph(IWorkflow g) =>
            g.Select(n => $"{n.GetType().Name}:{n.Name}:{(n as DataNode)?.analysisNames.Count}").OrderBy(s => s)
                .Concat(g.Edges.Select(e => $"{e.from.Name}>{e.to.Name}:{e.index}").OrderBy(s => s)).ToArray();

        [Fact]
        public void SaveNewAndOpenGiveBackDataAndResults()
        {
            using (Window w = new Window())
            {
                LoadProcessAnalyze(w);
                string[] shown = Shown(w);
                Assert.Equal("Row average imputation: 1 2 3 r1 4 5 6 r2 | Row count=2 | 1", shown[1]);
                string[] graph = Graph(w.Model);
                w.Form.FileName = "run1";
                w.Form.FolderPath = folder;
                w.Form.SaveMenuItem_OnClick(null, EventArgs.Empty);
                string session = Path.Combine(folder, "run1.sps");
                Assert.True(File.Exists(session));
                // New, saving first: the tabs go with the data (gui.md 4.1 fault 1)
                File.Delete(session);
                Answer("Yes", () => w.Main.ClearSessionInfo());
                Assert.True(File.Exists(session));
                Assert.Empty(w.Tabs);
                Assert.Empty(w.Model.nodes);
                w.Form.FileName = "other";
                w.Main.LoadDrop(session);
                Assert.Equal("run1  -  Perseus", w.Form.Text);
                Assert.Equal(shown, Shown(w));
                Assert.Equal(graph, Graph(w.Model));
                // Open again, saving first: the loaded tabs replace the old ones
                Answer("Yes", () => w.Main.LoadDrop(session));
                Assert.Equal(shown, Shown(w));
            }
        }

        [Fact]
        public void ExportRunOpenAndImportKeepTheGraph()
        {
            using (Window w = new Window())
            {
                LoadProcessAnalyze(w);
                string[] graph = Graph(w.Model);
                string[] shown = Shown(w);
                // the latest autosave snapshot holds the graph
                w.WaitFor(() =>
                {
                    string latest = Directory.GetFiles(Path.Combine(FileUtils.executablePath, "workflows"), "*.xml", SearchOption.AllDirectories)
                        .OrderBy(File.GetLastWriteTimeUtc).Last();
                    try { return Graph(Helper.ReadWorkflow(latest)).SequenceEqual(graph); }
                    catch (InvalidOperationException) { return false; }
                });
                string file = Path.Combine(folder, "w.xml");
                w.Model.WorkflowExport(file);
                // the command-line runner: the session it writes has no version header
                WorkflowData workflow = Helper.ReadWorkflow(file);
                DataRepository data = new DataRepository();
                AnalysisRepository analyses = new AnalysisRepository();
                Helper.RunWorkflow(workflow, data, analyses, new Plugins()).Wait();
                Helper.SaveSession(workflow, data, analyses, file + ".sps");
                Answer("No", () => w.Main.LoadDrop(file + ".sps"));
                Assert.Equal(shown, Shown(w));
                Assert.Equal(graph, Graph(w.Model));
                typeof(PerseusMainForm).GetMethod("WorkflowImport", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w.Form, new object[] { file });
                Assert.Equal(graph, Graph(w.Model));
                Assert.All(w.Model.nodes.OfType<DataNode>(), n => Assert.True(n.IsDisabled));
                Assert.Empty(w.Tabs);
            }
        }

        [Theory]
        // no Type row: the groups are guessed from the names
        [InlineData("Name\tX\tY\na\t1\t2\n", null, "Name;X;Y|1;2|||0|", "X Y T: Name", "1 2 a")]
        // comma-separated, with a Type row
        [InlineData("Id,X,G\n#!{Type}T,E,C\nr1,1.5,a;b\n", null, "Id;X;G|1||2|0|", "X C: G T: Id", "1.5 a;b r1")]
        // a file dropped on the dialog is read instead of the clipboard (gui.md 4.1 fault 6)
        [InlineData("ignored\n", "P\tQ\n#!{Type}E\tN\n3\t4\n", "P;Q|0|1|||", "P N: Q", "3 4")]
        public void PasteMakesMatrixNodeAndTab(string clipboard, string dropped, string columns, string header, string row)
        {
            string file = Path.Combine(folder, "dropped.txt");
            if (dropped != null) File.WriteAllText(file, dropped);
            using (Window w = new Window())
            using (Timer drop = new Timer { Interval = 20 })
            {
                drop.Tick += (s, e) =>
                {
                    ParameterForm form = Application.OpenForms.OfType<ParameterForm>().LastOrDefault(f => f.Visible);
                    if (form == null) return;
                    ParameterPanel panel = Window.FindAll<ParameterPanel>(form).First();
                    drop.Stop();
                    if (dropped != null) panel.Drop(file);
                    PerseusPasteMatrixControl control = Window.FindAll<PerseusPasteMatrixControl>(panel).Single();
                    form.AcceptButton.PerformClick();
                    Assert.Equal(columns, string.Join("|", control.Value));
                };
                drop.Start();
                Clipboard.SetText(clipboard);
                w.Main.Paste();
                Assert.Equal("Pasted matrix", w.Model.nodes.OfType<DataNode>().Single().Name);
                ITableModel t = Window.FindAll<TableView>(w.Tabs.Single()).Single().TableModel;
                Assert.Equal(header, string.Join(" ", Enumerable.Range(0, t.ColumnCount).Select(t.GetColumnName)));
                Assert.Equal(row, string.Join(" ", Enumerable.Range(0, t.ColumnCount).Select(c => t.GetEntry(0, c))));
            }
        }

        [Theory]
        [InlineData(0, 0, "r1 r2 r3")]
        [InlineData(2, 0, "r1 r3")]
        [InlineData(1, 1, "r2 r3")]
        public void PasteKeepsRowsWithEnoughValidValues(int minMain, int minNumerical, string rows)
        {
            PerseusPasteMatrixParam param = new PerseusPasteMatrixParam("Load", "")
            {
                Value = new[] { "Id;X;Y;S", "1;2", "3", "", "0", "" },
                FilterParameterValues = new[] { minMain, minNumerical }.Select(v =>
                    new[] { new Parameters(new NumFilterParams("Min. valid values", new string[0]) { Value = v }) }).ToList()
            };
            IMatrixData m = (IMatrixData)new PerseusWorkflowModel().Paste(s => { }, p => { }, param, "Id\tX\tY\tS\nr1\t1\t2\t\nr2\t\t5\t6\nr3\t7\t8\t9\n");
            Assert.Equal(rows, string.Join(" ", m.StringColumns[0]));
        }
    }
}
