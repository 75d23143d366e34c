/*
 * Drives the shown main window through the Window helper. Each test writes the same small matrix
 * file and loads it, or loads it and runs a row-average imputation from the ribbon. It then checks
 * the workflow model's nodes and edges, or the table model behind a matrix tab. RibbonItem and
 * Table find controls by walking the control tree with Window.FindAll. WithOk confirms the
 * parameter dialog that opens, and WaitFor pumps messages until the worker's result has arrived as
 * a new tab. Every test rewrites the one temp file; Window.cs disables parallel test runs for the
 * assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BaseLib.Forms.Scroll;
using BaseLib.Forms.Table;
using BaseLibS.Table;
using PerseusLib.Forms;
using PerseusLibS.Data;
using PerseusLibS.Workflow;
using Xunit;

namespace PerseusLib.Tests
{
    /// <summary>
    /// The jobs of the window: start, load a matrix, run a processing from the ribbon, selection.
    /// </summary>
    public class MainFormTests
    {
        /// <summary>
        /// Writes a header row and a #!{Type} row, then three data rows. The type row marks A, B
        /// and C as main columns (E), G as a category column (C) and Id as a text column (T). The
        /// empty cells (C of r1, B of r2) are read as missing values, which is what the imputation
        /// test fills in.
        /// </summary>
        private static string WriteMatrix()
        {
            // The file stem "m" becomes the data node's name and the tab's title, as the load test
            // checks.
            string file = Path.Combine(Path.GetTempPath(), "perseuslib-tests", "m.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "A\tB\tC\tG\tId\n#!{Type}E\tE\tE\tC\tT\n1.5\t2\t\ta\tr1\n4\t\t6\tb\tr2\n7\t8\t9\ta\tr3\n");
            return file;
        }

        /// <summary>
        /// Single throws unless the tab holds exactly one TableView, so the test also fails if a
        /// tab shows a second table.
        /// </summary>
        private static ITableModel Table(DataMainControl tab) => Window.FindAll<TableView>(tab).Single().TableModel;

        /// <summary>
        /// With a null heading, the item is a section button whose tooltip starts with the name and
        /// then a carriage return. The "\r" stops a shorter name from matching a longer one. With a
        /// heading, the item is found by exact text in the drop-down of the menu with that heading.
        /// Every Single throws on a missing or duplicate entry, so a failed lookup fails the test
        /// before any NotNull check.
        /// </summary>
        private static ToolStripItem RibbonItem(Window w, string tab, string section, string heading, string name)
        {
            CommandControl ribbon = Window.FindAll<CommandControl>(w.Form).Single();
            CommandSectionControl s = ribbon.Tabs.Single(t => t.Text == tab).Panels.Single(p => p.Text == section);
            return heading == null
                ? s.Buttons.Single(b => b.ToolTipText.StartsWith(name + "\r"))
                : s.Menues.Single(m => m.Text == heading).DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == name);
        }

        [Fact]
        public void StartShowsMenuRibbonPanelsAndVersion()
        {
            using (Window w = new Window())
            {
                // An unsaved session is titled "Untitled", with two spaces on each side of the
                // dash.
                Assert.Equal("Untitled  -  Perseus", w.Form.Text);
                Assert.Equal(new[] { "File", "Tools", "Window", "Help" },
                    Window.FindAll<MenuStrip>(w.Form).Single().Items.Cast<ToolStripItem>().Select(i => i.Text));
                CommandControl ribbon = Window.FindAll<CommandControl>(w.Form).Single();
                Assert.Equal(new[] { "Load", "Processing", "Analysis", "Export" }, ribbon.Tabs.Single(t => t.Text == "Matrix").Panels.Select(p => p.Text));
                Assert.NotNull(RibbonItem(w, "Matrix", "Analysis", "Clustering/PCA", "Independent component analysis"));
                Assert.NotNull(RibbonItem(w, "Matrix", "Load", null, "Generic matrix upload"));
                Assert.NotNull(RibbonItem(w, "Matrix", "Processing", "Imputation", "Row average imputation"));
                Assert.StartsWith("Version ", w.Main.versionLabel.Text);
                // Only tab pages whose title contains a space are compared, so every one-word page
                // of every TabControl in the main control is ignored.
                Assert.Equal(new[] { "Task control", "Region manager" },
                    Window.FindAll<TabControl>(w.Main).SelectMany(t => t.TabPages.Cast<TabPage>()).Select(p => p.Text).Where(t => t.Contains(' ')));
            }
        }

        /// <summary>
        /// The Main placement of every button and menu means no command was moved out of the
        /// ribbon. The Export panel lies past the right edge of the Matrix tab until it is scrolled
        /// to.
        /// </summary>
        [Fact]
        public void MatrixRibbonShowsEveryCommandAndScrollsToExport()
        {
            using (Window w = new Window())
            {
                CommandTabControl matrix = Window.FindAll<CommandControl>(w.Form).Single().Tabs.Single(t => t.Text == "Matrix");
                Assert.All(matrix.Panels.SelectMany(p => p.Buttons.Cast<ToolStripItem>().Concat(p.Menues)),
                    i => Assert.Equal(ToolStripItemPlacement.Main, i.Placement));
                CommandSectionControl export = matrix.Panels.Single(p => p.Text == "Export");
                Assert.True(export.Right > matrix.ClientSize.Width);
                matrix.ScrollControlIntoView(export);
                // After scrolling, the panel's right edge must lie within 0 to the tab's client
                // width.
                Assert.InRange(export.Right, 0, matrix.ClientSize.Width);
            }
        }

        [Fact]
        public void LoadAddsLoadAndDataNodesAndMatrixTab()
        {
            using (Window w = new Window())
            {
                DataMainControl tab = w.Load(WriteMatrix());
                // Load only waits for the new tab; this also waits until every load node has
                // stopped running before the graph is read.
                w.WaitFor(() => w.Model.nodes.OfType<LoadNode>().All(n => !n.running));
                LoadNode load = w.Model.nodes.OfType<LoadNode>().Single();
                DataNode data = w.Model.nodes.OfType<DataNode>().Single();
                Assert.Equal("m", data.Name);
                // The tab and the data node share an id, which is how a node and its tab find each
                // other.
                Assert.Equal(tab.Id, data.id);
                // The load node's single successor is the data node, which proves the edge between
                // them.
                Assert.Same(data, w.Model.GetSuccessors(load).Single());
                Assert.Equal("m", w.Main.resultsControl.TabItems.Single().Text);
                ITableModel table = Table(tab);
                // Main columns keep their names. Other columns get a type letter and ": " in
                // front, so G becomes "C: G" and Id becomes "T: Id".
                Assert.Equal(new[] { "A", "B", "C", "C: G", "T: Id" }, Enumerable.Range(0, table.ColumnCount).Select(table.GetColumnName));
                // Row index 1 is "4, empty, 6, b, r2". Main values come back as doubles and the
                // empty cell as NaN.
                Assert.Equal(new object[] { 4.0, double.NaN, 6.0, "b", "r2" }, Enumerable.Range(0, 5).Select(c => table.GetEntry(1, c)));
            }
        }

        [Fact]
        public void ProcessingFromRibbonAddsNodesAndTab()
        {
            using (Window w = new Window())
            {
                w.Load(WriteMatrix());
                w.WithOk(() => RibbonItem(w, "Matrix", "Processing", "Imputation", "Row average imputation").PerformClick());
                // The second tab appears only once the processed matrix exists.
                w.WaitFor(() => w.Tabs.Length == 2);
                ITableModel table = Table(w.Tabs[1]);
                // Row average imputation fills a missing cell with the mean of the row's valid
                // main values. For r1, (1.5 + 2) / 2 = 1.75 fills C.
                Assert.Equal(new object[] { 1.5, 2.0, 1.75 }, Enumerable.Range(0, 3).Select(c => table.GetEntry(0, c)));
                // For r2, (4 + 6) / 2 = 5 fills B.
                Assert.Equal(new object[] { 4.0, 5.0, 6.0 }, Enumerable.Range(0, 3).Select(c => table.GetEntry(1, c)));
                // load > data > processing > data
                WorkflowNode node = w.Model.nodes.OfType<LoadNode>().Single();
                // The walk starts at the load node and skips the first entry. Each further step
                // requires exactly one successor of the expected type.
                Type[] chain = { typeof(LoadNode), typeof(DataNode), typeof(ProcessingNode), typeof(DataNode) };
                foreach (Type type in chain.Skip(1))
                {
                    node = w.Model.GetSuccessors(node).Single();
                    Assert.IsType(type, node);
                }
                // The last node of the chain is the data node behind the second tab.
                Assert.Equal(w.Tabs[1].Id, ((DataNode)node).id);
            }
        }

        [Fact]
        public void ClickOnNodeShowsItsTabAndPropertiesAndTabSelectsNode()
        {
            using (Window w = new Window())
            {
                w.Load(WriteMatrix());
                w.WithOk(() => RibbonItem(w, "Matrix", "Processing", "Imputation", "Row average imputation").PerformClick());
                w.WaitFor(() => w.Tabs.Length == 2);
                ISimpleScrollableControlModel panel = w.Main.workflowPanelControl.Client;
                // The mouse-down lands 5 pixels inside the node's top-left corner, so the hit test
                // finds that node.
                void Click(WorkflowNode n) => panel.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, n.X + 5, n.Y + 5, 0));
                // The name filter picks the loaded matrix's node rather than the processed one.
                DataNode first = w.Model.nodes.OfType<DataNode>().Single(n => n.Name == "m");
                Click(first);
                // Clicking a data node activates its tab.
                Assert.Equal(first.id, ((DataMainControl)w.Main.resultsControl.ActiveChild).Id);
                // The properties grid holds a single control, whose type depends on the node: data
                // properties for a data node, activity properties for a processing node.
                Assert.IsType<DataPropertiesControl>(w.Main.propertiesGrid.Controls.Cast<Control>().Single());
                Click(w.Model.nodes.OfType<ProcessingNode>().Single());
                Assert.IsType<ActivityPropertiesControl>(w.Main.propertiesGrid.Controls.Cast<Control>().Single());
                // The reverse direction: activating a tab selects its data node as the only
                // selected node.
                w.Main.resultsControl.ActivateChild(w.Tabs[1]);
                Assert.Equal(w.Tabs[1].Id, ((DataNode)w.Model.selectedNodes.Single()).id);
            }
        }
    }
}
