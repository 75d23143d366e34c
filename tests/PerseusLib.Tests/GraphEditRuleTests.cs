/*
 * Tests PerseusWorkflowModel editing on one small graph: Graph deserializes the workflow XML,
 * hands it to SetData, and then adds the data from raw's two analyses with AddDataFromAnalysis
 * under analysis indices 0 and 1. Each test selects one node with SelectNode and then removes it
 * or grows the selection. Names sorts node names and joins them with commas, so node sets compare
 * regardless of order.
 */
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using PerseusApi.Utils;
using PerseusLib.Forms;
using PerseusLibS.Data.Matrix;
using PerseusLibS.Workflow;
using Xunit;

namespace PerseusLib.Tests
{
    /// <summary>
    /// The rules under the toolbar and the tools: removal takes the selected nodes, selection
    /// grows along the edges, and annotation tables are written as the annotation list reads them.
    /// </summary>
    public class GraphEditRuleTests
    {
        /// <summary>
        /// load > raw > impute > imputed > export, raw > norm > normed, and two analyses of raw,
        /// each with a data node made from its result ("hist data", "scatter data").
        /// </summary>
        private static PerseusWorkflowModel Graph()
        {
            const string xml = @"<WorkflowData><Nodes>
<LoadNode key='load' Name='load' /><DataNode key='raw' Name='raw'><Analysis Name='Histogram' /><Analysis Name='Scatter' /></DataNode>
<ProcessingNode key='impute' Name='impute' /><DataNode key='imputed' Name='imputed' /><ExportNode key='export' Name='export' />
<ProcessingNode key='norm' Name='norm' /><DataNode key='normed' Name='normed' /></Nodes><Edges>
<Edge from='load' to='raw' /><Edge from='raw' to='impute' /><Edge from='impute' to='imputed' /><Edge from='imputed' to='export' />
<Edge from='raw' to='norm' /><Edge from='norm' to='normed' /></Edges></WorkflowData>";
            PerseusWorkflowModel model = new PerseusWorkflowModel();
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                model.SetData((WorkflowData)new XmlSerializer(typeof(WorkflowData)).Deserialize(reader));
            }
            DataNode raw = Find(model, "raw");
            model.AddDataFromAnalysis(new MatrixData { Name = "hist data" }, raw, 0);
            model.AddDataFromAnalysis(new MatrixData { Name = "scatter data" }, raw, 1);
            return model;
        }

        private static DataNode Find(PerseusWorkflowModel model, string name) => (DataNode)model.nodes.Single(n => n.Name == name);

        private static string Names(System.Collections.Generic.IEnumerable<WorkflowNode> nodes) =>
            string.Join(",", nodes.Select(n => n.Name).OrderBy(n => n));

        /// <summary>
        /// Removing raw itself also takes the data of its analyses but leaves load, norm and the
        /// impute branch; removing one analysis takes only that analysis's data node.
        /// </summary>
        [Theory]
        [InlineData("raw", 0, "export,hist data,impute,imputed,load,norm,normed,scatter data", null)]
        [InlineData("raw", 2, "export,hist data,impute,imputed,load,norm,normed,raw", "Histogram")]
        [InlineData("raw", 1, "export,impute,imputed,load,norm,normed,raw,scatter data", "Scatter")]
        public void RemovalTakesTheSelectedNodesOrTheShownAnalysisWithItsData(string selected, int component, string remaining, string analyses)
        {
            PerseusWorkflowModel model = Graph();
            WorkflowNode node = model.nodes.Single(n => n.Name == selected);
            // For a data node, component 0 stands for the node itself and component k for its k-th
            // analysis counted from 1, as the cases show: 1 removes Histogram, 2 removes Scatter.
            if (node is DataNode d) d.selectedComponent = component;
            model.SelectNode(node, false);
            // The first callback gets any message, which fails the test; the second answers every
            // question with yes.
            model.RemoveSelectedNodes(m => Assert.Fail(m), q => true);
            Assert.Equal(remaining, Names(model.nodes));
            if (analyses == null) return;
            DataNode raw = Find(model, "raw");
            Assert.Equal(analyses, string.Join(",", raw.analysisNames));
            // The data of each analysis left are found by its (new) index, through the node and the edges.
            for (int i = 0; i < raw.analysisNames.Count; i++)
            {
                string data = raw.analysisNames[i] == "Histogram" ? "hist data" : "scatter data";
                Assert.Equal(data, raw.AnalysisResults(i).Single().Name);
                // With Histogram removed, Scatter's edge index must drop from 1 to 0.
                Assert.Equal(i, model.edges.Single(e => e.from == raw && e.to.Name == data).index);
            }
        }

        /// <summary>
        /// Downstream from impute adds imputed and export; upstream from imputed adds impute, raw
        /// and load, but not the norm branch or the analysis data on raw.
        /// </summary>
        [Theory]
        [InlineData("impute", true, "export,impute,imputed")]
        [InlineData("imputed", false, "impute,imputed,load,raw")]
        public void SelectionGrowsAlongTheEdges(string selected, bool downstream, string expected)
        {
            PerseusWorkflowModel model = Graph();
            model.SelectNode(model.nodes.Single(n => n.Name == selected), false);
            if (downstream) model.CompleteSetectionDownstream();
            else model.CompleteSelectionUpstream();
            Assert.Equal(expected, Names(model.selectedNodes));
        }

        [Fact]
        public void AnnotationTableKeepsTheIdentifierAndChosenColumnsAndIsListed()
        {
            string table = Path.Combine(Path.GetTempPath(), "perseuslib-tests", "proteins.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(table));
            File.WriteAllText(table, "Score\tUniProt\tGO\tName\n#!{Type}N\tT\tC\tT\n1\tP1\tgo1;go2\tA\n2\tP2\n");
            // Column 1 (UniProt) is the identifier, and columns 3 and 2 are kept in that order.
            // The output puts the identifier first, drops the type row and fills the short row's
            // missing Name and GO with empty fields.
            string file = CreateAnnotationForm.WriteAnnotationFile(table, 1, new[] { 3, 2 });
            Assert.Equal(new[] { "UniProt\tName\tGO", "P1\tA\tgo1;go2", "P2\t\t" }, File.ReadAllLines(file));
            string[][] annots = PerseusUtils.GetAvailableAnnots(out string[] baseNames, out string[] files);
            // The written file must be in the list, with its identifier column as base name and
            // its other columns, in written order, as annotations.
            int i = System.Array.IndexOf(files, file);
            Assert.Equal("UniProt", baseNames[i]);
            Assert.Equal(new[] { "Name", "GO" }, annots[i]);
        }
    }
}
