/*
 * Runs Perseus workflows end to end: each test writes a matrix file and a workflow XML into its
 * own temporary folder, reads it with Helper.ReadWorkflow, runs it with Helper.RunWorkflow against
 * fresh data and analysis repositories, and checks the repository, exported files, saved session
 * or thrown errors. Activities are found by name through a plug-in manager; the nested
 * PluginManager adds two faulty test activities and passes every other name on to
 * PerseusConstantsPluginManager. Other tests cover unit order, the XML round trip, deep cloning
 * and the command-line runner's TeamCity report.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Network;
using PerseusApi.Utils;
using PerseusCmdLib.Api;
using PerseusCmdLib.Impl;
using PerseusLibS.Data;
using PerseusLibS.Workflow;
using Xunit;

namespace PerseusCmdLib.Tests
{
    public class WorkflowTests : IDisposable
    {
        /// <summary>
        /// A new GUID folder for each test instance keeps tests from sharing files, and Dispose
        /// deletes it with everything written inside.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public WorkflowTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Writes the matrix as m.txt and a workflow load &gt; m &gt; imputation &gt; m imputed
        /// &gt; export into w.xml, and returns its path. The analysis text is placed inside the "m
        /// imputed" data node, so a test can attach an analysis to the imputed data.
        /// </summary>
        private string WriteWorkflow(string matrix, string analysis = "")
        {
            File.WriteAllText(Path.Combine(folder, "m.txt"), matrix);
            // Nodes are listed from export back to load, so any order the tests see comes from the
            // edges and not from the file. In the paste-matrix value, A, B and C (0;1;2) are main
            // columns and G (3) is the one other column, which is exported as text.
            string xml = $@"<?xml version=""1.0"" encoding=""utf-8""?>
<WorkflowData width=""100"" height=""100"">
  <Nodes>
    <ExportNode key=""export"" Name=""Generic matrix export"" DataType=""Matrix"">
      <Parameters><Parameter name=""File"" kind=""FileParam"" value=""{folder}/out.txt"" /></Parameters>
    </ExportNode>
    <DataNode key=""imputed"" Name=""m imputed"" DataType=""Matrix"">{analysis}</DataNode>
    <ProcessingNode key=""impute"" Name=""Row average imputation"" DataType=""Matrix"">
      <Parameters>
        <Parameter name=""Columns"" kind=""MultiChoiceParam"" value=""0;1;2"" />
        <Parameter name=""Type"" kind=""SingleChoiceParam"" value=""0"" />
      </Parameters>
    </ProcessingNode>
    <DataNode key=""raw"" Name=""m"" DataType=""Matrix"" />
    <LoadNode key=""load"" Name=""Generic matrix upload"" DataType=""Matrix"">
      <Parameters>
        <Parameter name=""File"" kind=""FileParam"" value=""{folder}/m.txt"" />
        <Parameter name=""Columns"" kind=""PerseusPasteMatrixParam"" value=""A;B;C;G|0;1;2|||3|"" />
      </Parameters>
    </LoadNode>
  </Nodes>
  <Edges>
    <Edge from=""imputed"" to=""export"" index=""0"" />
    <Edge from=""impute"" to=""imputed"" index=""0"" />
    <Edge from=""raw"" to=""impute"" index=""0"" />
    <Edge from=""load"" to=""raw"" index=""0"" />
  </Edges>
</WorkflowData>";
            string file = Path.Combine(folder, "w.xml");
            File.WriteAllText(file, xml);
            return file;
        }

        [Fact]
        public async Task RunsWorkflowFileAndSavesSession()
        {
            // Row 0 lacks B and row 1 lacks C; row-average imputation fills B with (1 + 3) / 2 = 2
            // and C with (2 + 4) / 2 = 3, and out.txt must hold exactly these values.
            string file = WriteWorkflow("A\tB\tC\tG\n1\tNaN\t3\tx\n2\t4\t\ty\n");
            WorkflowData workflow = Helper.ReadWorkflow(file);
            DataRepository data = new DataRepository();
            AnalysisRepository analyses = new AnalysisRepository();
            await Helper.RunWorkflow(workflow, data, analyses, new PerseusConstantsPluginManager());
            Helper.SaveSession(workflow, data, analyses, file + ".sps");

            Assert.Equal(new[] { "A\tB\tC\tG", "#!{Type}E\tE\tE\tT", "1\t2\t3\tx", "2\t4\t3\ty" },
                File.ReadAllLines(Path.Combine(folder, "out.txt")));
            // Of the two matrices in the repository, only the imputed one flags cell [0, 1], the
            // value filled in row 0.
            IMatrixData imputed = data.Values.Cast<IMatrixData>().Single(m => m.IsImputed[0, 1]);
            Assert.True(imputed.IsImputed[1, 2]);
            Assert.False(imputed.IsImputed[0, 0]);
            using (FileStream stream = File.OpenRead(file + ".sps"))
            {
                SessionInfo session = (SessionInfo)Utils.Serialization.BinaryFormatterFactory.Formatter.Deserialize(stream);
                // The session holds the two data sets, the loaded and the imputed matrix, and the
                // five nodes of the workflow.
                Assert.Equal(2, session.DataInfos.Length);
                Assert.Equal(5, session.WorkflowData.Count());
            }
        }

        [Fact]
        public async Task FailingUnitFailsWorkflow()
        {
            // The second row is all NaN, so the imputation meets an empty row and the run must
            // fail with that message.
            string file = WriteWorkflow("A\tB\tC\tG\n1\tNaN\t3\tx\nNaN\tNaN\tNaN\ty\n");
            Task run = Helper.RunWorkflow(Helper.ReadWorkflow(file), new DataRepository(), new AnalysisRepository(),
                new PerseusConstantsPluginManager());
            // The task fails with an AggregateException that may wrap others, so Flatten finds the
            // message at any depth.
            AggregateException error = await Assert.ThrowsAsync<AggregateException>(() => run);
            Assert.Contains(error.Flatten().InnerExceptions, e => e.Message == "Matrix contains empty rows");
        }

        [Fact]
        public async Task FailingAnalysisFailsWorkflow()
        {
            // The analysis sits on the imputed data node, and the run must turn its null result
            // into a failure that names the analysis.
            string file = WriteWorkflow("A\tB\tC\tG\n1\t2\t3\tx\n",
                @"<Analysis Name=""Failing analysis""><Parameters /></Analysis>");
            Task run = Helper.RunWorkflow(Helper.ReadWorkflow(file), new DataRepository(), new AnalysisRepository(),
                new PluginManager());
            AggregateException error = await Assert.ThrowsAsync<AggregateException>(() => run);
            Assert.Contains(error.Flatten().InnerExceptions, e => e.Message == "Failing analysis gave no result.");
        }

        [Fact]
        public async Task SideBySideBranchesKeepTheirResults()
        {
            // One row is missing B, and all three columns are read as main columns; three
            // identical imputation branches each hang off raw, each with its own data node and
            // export file.
            File.WriteAllText(Path.Combine(folder, "m.txt"), "A\tB\tC\n1\tNaN\t3\n");
            string nodes = "", edges = "";
            for (int i = 0; i < 3; i++)
            {
                nodes += $@"<ProcessingNode key=""p{i}"" Name=""Row average imputation"" DataType=""Matrix""><Parameters>
<Parameter name=""Columns"" kind=""MultiChoiceParam"" value=""0;1;2"" /><Parameter name=""Type"" kind=""SingleChoiceParam"" value=""0"" />
</Parameters></ProcessingNode><DataNode key=""d{i}"" Name=""d{i}"" DataType=""Matrix"" />
<ExportNode key=""e{i}"" Name=""Generic matrix export"" DataType=""Matrix""><Parameters>
<Parameter name=""File"" kind=""FileParam"" value=""{folder}/out{i}.txt"" /></Parameters></ExportNode>";
                edges += $@"<Edge from=""raw"" to=""p{i}"" index=""0"" /><Edge from=""p{i}"" to=""d{i}"" index=""0"" /><Edge from=""d{i}"" to=""e{i}"" index=""0"" />";
            }
            string file = Path.Combine(folder, "w.xml");
            File.WriteAllText(file, $@"<WorkflowData width=""100"" height=""100""><Nodes>
<LoadNode key=""load"" Name=""Generic matrix upload"" DataType=""Matrix""><Parameters>
<Parameter name=""File"" kind=""FileParam"" value=""{folder}/m.txt"" /><Parameter name=""Columns"" kind=""PerseusPasteMatrixParam"" value=""A;B;C|0;1;2||||"" />
</Parameters></LoadNode><DataNode key=""raw"" Name=""m"" DataType=""Matrix"" />{nodes}</Nodes>
<Edges><Edge from=""load"" to=""raw"" index=""0"" />{edges}</Edges></WorkflowData>");
            // Each of the 100 runs uses a fresh repository and must end with four data sets, raw
            // plus one per branch, so a result lost by any branch in any run fails the test.
            for (int run = 0; run < 100; run++)
            {
                DataRepository data = new DataRepository();
                await Helper.RunWorkflow(Helper.ReadWorkflow(file), data, new AnalysisRepository(), new PerseusConstantsPluginManager());
                Assert.Equal(4, data.Count);
            }
        }

        [Fact]
        public void RunnerReportsMissingWorkflowAndRunsTheOthers()
        {
            string file = WriteWorkflow("A\tB\tC\tG\n1\tNaN\t3\tx\n");
            string missing = Path.Combine(folder, "missing.xml");
            // The console is redirected to capture the runner's TeamCity messages, and finally
            // restores it even if the entry point throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The PerseusCmd entry point gets --teamcity, then a missing workflow, then a
                // valid one.
                System.Reflection.Assembly.Load("PerseusCmd").EntryPoint.Invoke(null, new object[] { new[] { "--teamcity", missing, file } });
            }
            finally
            {
                Console.SetOut(console);
            }
            // The missing file gives a testFailed message named by its path, matched unescaped,
            // which holds while the temporary path contains none of the characters TeamCity
            // escaping changes. The valid workflow still ran and saved its session beside it as
            // w.xml.sps.
            Assert.Contains($"testFailed name='{missing}' message='Could not find file", output.ToString());
            Assert.True(File.Exists(file + ".sps"));
        }

        [Fact]
        public async Task EmptySupplementaryTableIsSkipped()
        {
            File.WriteAllText(Path.Combine(folder, "m.txt"), "A\tB\n1\t2\n");
            string file = Path.Combine(folder, "n.xml");
            // The network activity has one network output (index 0, to n) and one supplementary
            // table (index 1, to t), which EmptyTableNetwork never fills.
            File.WriteAllText(file, $@"<WorkflowData width=""100"" height=""100""><Nodes>
<LoadNode key=""load"" Name=""Generic matrix upload"" DataType=""Matrix""><Parameters>
<Parameter name=""File"" kind=""FileParam"" value=""{folder}/m.txt"" /><Parameter name=""Columns"" kind=""PerseusPasteMatrixParam"" value=""A;B|0;1||||"" />
</Parameters></LoadNode><DataNode key=""raw"" Name=""m"" DataType=""Matrix"" />
<FromMatrixNode key=""net"" Name=""Empty table network"" DataType=""Network""><Parameters /></FromMatrixNode>
<DataNode key=""n"" Name=""n"" DataType=""Network"" /><DataNode key=""t"" Name=""t"" DataType=""Matrix"" /></Nodes>
<Edges><Edge from=""load"" to=""raw"" index=""0"" /><Edge from=""raw"" to=""net"" index=""0"" /><Edge from=""net"" to=""n"" index=""0"" /><Edge from=""net"" to=""t"" index=""1"" /></Edges></WorkflowData>");
            DataRepository data = new DataRepository();
            await Helper.RunWorkflow(Helper.ReadWorkflow(file), data, new AnalysisRepository(), new PluginManager());
            // The run completes and stores exactly one network, so the unset table does not stop
            // the workflow.
            Assert.Single(data.Values.OfType<INetworkData>());
        }

        [Fact]
        public void ComputationUnitsComeInDependencyOrder()
        {
            WorkflowData workflow = Helper.ReadWorkflow(WriteWorkflow(""));
            // Units come out as upload, imputation, export, following the edges although the XML
            // lists them in reverse; data nodes are not units but serve as their inputs and
            // outputs.
            Assert.Equal(new[] { "Generic matrix upload", "Row average imputation", "Generic matrix export" },
                workflow.ComputationUnits().Select(u => u.activity.Name));
            // Each unit is a tuple of input data nodes, the activity and output data nodes; the
            // imputation reads m and writes m imputed.
            var (inputs, activity, outputs) = workflow.ComputationUnits().ElementAt(1);
            Assert.Equal("m", inputs.Single().Name);
            Assert.Equal("m imputed", outputs.Single().Name);
        }

        [Fact]
        public void WorkflowXmlRoundTripKeepsGraphAndParameters()
        {
            WorkflowData workflow = Helper.ReadWorkflow(WriteWorkflow(""));
            ActivityNode impute = workflow.OfType<ActivityNode>().Single(n => n.Name == "Row average imputation");
            // The imputation gets nested parameters that the plain workflow lacks: a choice whose
            // second option carries a double and a bool, and bins that include an empty one.
            impute.parameters = new Parameters(new SingleChoiceWithSubParams("Select", 1)
            {
                Values = new[] { "none", "width" },
                SubParams = new[] { new Parameters(), new Parameters(new DoubleParam("Width", 0.25), new BoolParam("On", true)) }
            }, new MultiChoiceMultiBinParam("Bins", new[] { new[] { 0, 2 }, new int[0] }));
            XmlSerializer serializer = new XmlSerializer(typeof(WorkflowData));
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                serializer.Serialize(writer, workflow);
            }
            WorkflowData copy = (WorkflowData)serializer.Deserialize(new StringReader(text.ToString()));

            // Nodes are compared by type and name, sorted by name, so the order in which the
            // serializer writes them does not matter; units are compared in order together with
            // their output counts.
            Assert.Equal(workflow.Select(n => (n.GetType(), n.Name)).OrderBy(n => n.Name),
                copy.Select(n => (n.GetType(), n.Name)).OrderBy(n => n.Name));
            Assert.Equal(workflow.ComputationUnits().Select(u => u.outputs.Length + ":" + u.activity.Name),
                copy.ComputationUnits().Select(u => u.outputs.Length + ":" + u.activity.Name));
            Parameters p = copy.OfType<ActivityNode>().Single(n => n.Name == "Row average imputation").parameters;
            Parameters sub = p.GetParamWithSubParams<int>("Select").GetSubParameters();
            Assert.Equal("width", p.GetParam("Select").StringValue);
            Assert.Equal(0.25, sub.GetParam<double>("Width").Value);
            Assert.True(sub.GetParam<bool>("On").Value);
            // The empty second bin must come back as an empty array rather than be dropped.
            Assert.Equal(new[] { new[] { 0, 2 }, new int[0] }, p.GetParam<int[][]>("Bins").Value);
        }

        [Fact]
        public void CloneIsDeepCopyWithFreshId()
        {
            IMatrixData m = PerseusFactory.CreateMatrixData();
            m.Values.Set(new[,] { { 1.0, 2.0 } });
            m.ColumnNames.AddRange(new[] { "A", "B" });
            IMatrixData copy = (IMatrixData)m.Clone();
            // Changing the copy's cell and column name must leave the original's 1.0 and "A" in
            // place, so values and names are both copied, and the copy's Id must differ.
            copy.Values.Set(0, 0, 5);
            copy.ColumnNames[0] = "X";
            Assert.NotEqual(m.Id, copy.Id);
            Assert.Equal(1.0, m.Values.Get(0, 0));
            Assert.Equal("A", m.ColumnNames[0]);
        }

        private class PluginManager : IPluginManager
        {
            /// <summary>
            /// Matches the exact name; the cast through object is needed because C# does not
            /// convert a concrete class to a type parameter T directly. Any other name goes to
            /// PerseusConstantsPluginManager.
            /// </summary>
            public T GetActivity<T>(string name) where T : IActivity =>
                name == "Failing analysis" ? (T)(object)new FailingAnalysis() :
                name == "Empty table network" ? (T)(object)new EmptyTableNetwork() : new PerseusConstantsPluginManager().GetActivity<T>(name);
        }

        /// <summary>
        /// An analysis that returns no result and sets no error, as a faulty plug-in may.
        /// </summary>
        private class FailingAnalysis : IMatrixAnalysis
        {
            public string Name => "Failing analysis";
            public string Description => "";
            public bool HasButton => false;
            public BaseLibS.Graph.Bitmap2 DisplayImage => null;
            public bool IsActive => true;
            public float DisplayRank => 0;
            public string Url => "";
            public string Heading => "";
            public int GetMaxThreads(Parameters parameters) => 1;
            public Parameters GetParameters(IMatrixData mdata, ref string errString) => new Parameters();
            public IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param, ProcessInfo processInfo) => null;
        }

        /// <summary>
        /// A network from a matrix that leaves its one supplementary table unset.
        /// </summary>
        private class EmptyTableNetwork : INetworkFromMatrix
        {
            public string Name => "Empty table network";
            public string Description => "";
            public bool HasButton => false;
            public BaseLibS.Graph.Bitmap2 DisplayImage => null;
            public bool IsActive => true;
            public float DisplayRank => 0;
            public string Url => "";
            public string Heading => "";
            public string HelpOutput => "";
            public string[] HelpSupplTables => new string[0];
            public int NumSupplTables => 1;
            public string[] HelpDocuments => new string[0];
            public int NumDocuments => 0;
            public int GetMaxThreads(Parameters parameters) => 1;
            public Parameters GetParameters(IMatrixData mdata, ref string errString) => new Parameters();
            public void ProcessData(IMatrixData inData, INetworkData outData, Parameters param, ref IData[] supplData, ProcessInfo processInfo) { }
        }
    }
}
