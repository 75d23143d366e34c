/*
 * Drives the automatic pull-down network plugin through its parameters. Matrix builds an annotated
 * matrix, and Param fetches the plugin's parameters for it and sets the grouping mode and negative
 * control. The tests feed those into the grouping, the full processing, an XML round trip and
 * parameter creation. Results are compared as joined strings, so one assertion covers a whole
 * grouping, node list or edge list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using BaseLibS.Num.Matrix;
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Network;
using PerseusApi.Utils;
using PluginNetwork.Create;
using Xunit;

namespace PluginNetwork.Tests
{
    public class PullDownNetworkTests
    {
        /// <summary>
        /// A matrix with the given values, one categorical row per "name=v,v,..." entry and a
        /// "Gene names" column G0, G1, ...
        /// </summary>
        private static IMatrixData Matrix(double[,] values, params string[] rows)
        {
            IMatrixData mdata = PerseusFactory.CreateMatrixData();
            mdata.Values = new DoubleMatrixIndexer(values);
            mdata.ColumnNames = Enumerable.Range(0, values.GetLength(1)).Select(j => "c" + j).ToList();
            foreach (string[] row in rows.Select(r => r.Split('=')))
            {
                // Each value becomes its own one-element category array, one per column.
                mdata.AddCategoryRow(row[0], "", row[1].Split(',').Select(v => new[] { v }).ToArray());
            }
            // Gene names are G followed by the row index, and the node and edge strings below
            // refer to them.
            mdata.AddStringColumn("Gene names", "", Enumerable.Range(0, values.GetLength(0)).Select(i => "G" + i).ToArray());
            return mdata;
        }

        private static Parameters Param(IMatrixData mdata, int mode, int control)
        {
            // GetParameters returns a message and the parameters; only the parameters are used
            // here.
            Parameters param = AutomaticPullDownNetwork.GetParameters(mdata).Item2;
            ParameterWithSubParams<int> grouping = param.GetParamWithSubParams<int>("Grouping");
            grouping.Value = mode;
            Parameters sub = grouping.GetSubParameters();
            // Mode 0 keeps its control choice under "Sample grouping by bait" and mode 1 under
            // "Control grouping". In mode 1 that group's value is set to 1 before its negative
            // control is chosen.
            ParameterWithSubParams<int> controlParam = sub.GetParamWithSubParams<int>(mode == 0 ? "Sample grouping by bait" : "Control grouping");
            if (mode == 1) controlParam.Value = 1;
            controlParam.GetSubParameters().GetParam<int>("Negative control").Value = control;
            return param;
        }

        /// <summary>
        /// In mode 0 with control 0, the C columns serve as control for each other bait. With
        /// control 3, every bait, C included, becomes a group whose controls are all the other
        /// columns. In mode 1, the Control row splits each bait's own columns into case and
        /// control.
        /// </summary>
        [Theory]
        [InlineData(0, 0, "X:0,1,2/6,7,8 Y:3,4,5/6,7,8", "Bait=X,X,X,Y,Y,Y,C,C,C")]
        [InlineData(0, 3, "C:6,7,8/0,1,2,3,4,5 X:0,1,2/6,7,8,3,4,5 Y:3,4,5/6,7,8,0,1,2", "Bait=X,X,X,Y,Y,Y,C,C,C")]
        [InlineData(1, 1, "X:2,3/0,1 Y:6,7/4,5", "Bait=X,X,X,X,Y,Y,Y,Y", "Control=ctrl,ctrl,case,case,ctrl,ctrl,case,case")]
        public void GroupingGivesCaseAndControlColumnsPerBait(int mode, int control, string expected, params string[] rows)
        {
            // One row of zeros, with as many columns as the first categorical row has values.
            IMatrixData mdata = Matrix(new double[1, rows[0].Split(',').Length], rows);
            var groups = AutomaticPullDownNetwork.GetGroupingParameters(mdata, Param(mdata, mode, control));
            // Each group prints as bait:case columns/control columns.
            Assert.Equal(expected, string.Join(" ", groups.Select(g => $"{g.bait}:{string.Join(",", g.Item3.caseColumns)}/{string.Join(",", g.Item3.controlColumns)}")));
        }

        /// <summary>
        /// The chosen number of permutations is used: with none, no FDR can be estimated and the
        /// bait stays alone.
        /// </summary>
        [Theory]
        [InlineData(100, "X G1", "X-G1:A,B")]
        [InlineData(0, "X", "")]
        public void ClearlyChangedGeneIsTheBaitsInteractor(int permutations, string nodes, string edges)
        {
            // Six genes in ten columns: five for bait X and five for control C.
            double[,] values = new double[6, 10];
            for (int j = 0; j < 10; j++)
            {
                // Background values vary only by 0.1 in a cycle of three, so no other gene stands
                // out.
                for (int i = 0; i < 6; i++) values[i, j] = 20 + 0.1 * ((i + j) % 3);
                // Gene G1 is raised to about 30 in the X columns 0-4 and stays near 20 in the C
                // columns. The 0.1·(j%2) term keeps its variance above zero within each group.
                values[1, j] = (j < 5 ? 30 : 20) + 0.1 * (j % 2);
            }
            IMatrixData mdata = Matrix(values, "Bait=X,X,X,X,X,C,C,C,C,C");
            INetworkData ndata = PerseusFactory.CreateNetworkData();
            IData[] suppl = new IData[0];
            // Settings with no-op status and progress callbacks.
            ProcessInfo info = new ProcessInfo(new Settings(), s => { }, i => { }, 1);
            Parameters param = Param(mdata, 0, 0);
            param.GetParam<int>("Number of permutations").Value = permutations;
            new AutomaticPullDownNetwork().ProcessData(mdata, ndata, param, ref suppl, info);
            // The single bait gives a single network, named after it.
            INetworkInfo net = ndata.Single();
            Assert.Equal("X", net.Name);
            Assert.Equal(nodes, string.Join(" ", net.NodeTable.StringColumns[0]));
            IDataWithAnnotationColumns e = net.EdgeTable;
            // Each edge prints as source-target:categories. The G1 edge carries both classes, A
            // and B.
            Assert.Equal(edges, string.Join(" ", Enumerable.Range(0, e.RowCount)
                .Select(i => $"{e.StringColumns[0][i]}-{e.StringColumns[1][i]}:{string.Join(",", e.CategoryColumns[0][i])}")));
        }

        /// <summary>
        /// The cut-offs are in parameter groups, which a workflow file must keep.
        /// </summary>
        [Fact]
        public void ClassCutOffsSurviveTheWorkflowXml()
        {
            Parameters param = Param(Matrix(new double[1, 2], "Bait=X,C"), 0, 0);
            // Sub group 2 holds the Class B cut-offs. Only its FDR is changed, so Class A keeps
            // the default.
            param.GetSubGroupAt(2).GetParam<double>("FDR").Value = 0.2;
            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml)) param.WriteXml(writer);
            // ReadXml takes the written element wrapped in an outer node element.
            Parameters read = Parameters.ReadXml(new XElement("Node", XElement.Parse(xml.ToString())));
            Assert.Equal((0.1, 0.01), AutomaticPullDownNetwork.GetTestParameters(read, "Class A"));
            Assert.Equal((0.1, 0.2), AutomaticPullDownNetwork.GetTestParameters(read, "Class B"));
        }

        [Fact]
        public void WithoutACategoricalRowThereAreNoParameters()
        {
            IMatrixData mdata = PerseusFactory.CreateMatrixData();
            // Without a categorical row, the message comes back together with null parameters.
            Assert.Equal(("Please specify the experimental design as categorical annotation columns", (Parameters)null),
                AutomaticPullDownNetwork.GetParameters(mdata));
        }
    }
}
