/*
 * Turns a matrix of kinase and substrate identifiers into one kinase-substrate network per
 * expression column. ProcessData resolves the two identifier columns and gets a name mapping,
 * either the one passed to the constructor or one read from an annotation file. For each
 * expression column it drops rows with a NaN value, maps identifiers to names, builds the graph
 * with CreateNetwork, then attaches the row values to nodes and edges. The edge table's Row column
 * holds each edge's index into the filtered arrays, and the later column steps depend on it to
 * look up data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Network;
using PerseusApi.Utils;
using PerseusLibS.Data.Network;
using PerseusPluginLib.AnnotCols;
using Bitmap2 = BaseLibS.Graph.Bitmap2;

namespace PluginNetwork.Create
{
    public class KinaseSubstrateNetwork : INetworkFromMatrix
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used; ProcessData then builds a mapping
        /// into a local, so this field is not filled and each run generates the mapping again.
        /// </summary>
        private Dictionary<string, string> _nameMapping;

        public string Name
        {
            get { return "Kinase-substrate network"; }
        }

        public float DisplayRank => 0;

        /// <summary>
        /// The activity is offered only when the build is not the public version.
        /// </summary>
        public bool IsActive => !global::Utils.BuildType.publicVersion;

        public bool HasButton => false;
        public Bitmap2 DisplayImage => BaseLib.Graphic.GraphUtils.ToBitmap2(Properties.Resources.kinase_substrate_icon);

        public string Heading => "Basic";

        public string HelpOutput => "";

        public string[] HelpSupplTables => new string[0];

        public int NumSupplTables => 0;

        public string[] HelpDocuments => new string[0];

        public int NumDocuments => 0;

        public string Url => "http://docs.example/doku.php?id=perseus:noedit:activities";

        public string Description => "";

        public int GetMaxThreads(Parameters parameters){return 1;}

        public KinaseSubstrateNetwork()
        {
            
        }

        public KinaseSubstrateNetwork(Dictionary<string, string> nameMapping)
        {
            _nameMapping = nameMapping;
        }

        /// <summary>
        /// Returns without adding any network when no mapping is injected and no
        /// uniprot-to-gene-name annotation can be found; the reason is put in
        /// processInfo.ErrString.
        /// </summary>
        public void ProcessData(IMatrixData inData, INetworkData outData, Parameters param, ref IData[] supplTables, ProcessInfo processInfo)
        {
            int kinIdx = param.GetParam<int>("Kinase uniprot column").Value;
            string[] kinIds = inData.StringColumns[kinIdx];
            int subIdx = param.GetParam<int>("Protein group uniprot column").Value;
            string[] subIds = inData.StringColumns[subIdx];

            // Get the first uniprot id
            string[] firstSubIds = subIds.Select(ids => ids.Split(';')[0]).ToArray();
            // Only the first substrate id per row is used, but every kinase id is, and isoform
            // suffixes are cut for the lookup: substrate "P1-2;P3" with kinases "K1;K2-1" gives
            // P1, K1 and K2.
            string[] allIds = subIds.Select(ids => ids.Split(';')[0])
                .Concat(kinIds.Select(ids => ids.Split(';')).SelectMany(k => k))
                .Select(id => id.Split('-')[0])
                .Distinct().ToArray();

            Dictionary<string, string> nameMapping = _nameMapping;
            if (!TryGenerateNameMappingIfNotSet(processInfo, allIds.ToList(), ref nameMapping)) return;

            string[][] kinases = kinIds.Select(ids => ids.Split(';').ToArray()).ToArray();
            for (int i = 0; i < inData.ColumnCount; i++)
            {
                string[][] kins;
                string[] subs;
                double[] data;
                // Each column is filtered on its own, so the networks can differ in nodes and
                // edges between columns.
                FilterMatrixByValidValues(inData, i, kinases, firstSubIds, nameMapping, out kins, out subs, out data);
                INetworkInfo network = CreateNetwork(inData.ColumnNames[i], kins, subs);
                AddNodeDataColumn(network, subs, data);
                AddEdgeDataColumn(network, data);
                AddNodeFunctionColumn(network);
                outData.AddNetworks(network);
            }
        }

        private void AddEdgeDataColumn(INetworkInfo network, double[] data)
        {
            IDataWithAnnotationColumns edges = network.EdgeTable;
            // The Row column holds indexes into the filtered arrays that CreateNetwork received,
            // which are the same positions as in data, so each edge gets the value of the row it
            // came from.
            int rowCol = edges.NumericColumnNames.FindIndex(col => col.ToLower().Equals("row"));
            double[] dataIdxs = edges.NumericColumns[rowCol];
            network.EdgeTable.AddNumericColumn("Data", "", dataIdxs.Select(row => data[(int)row]).ToArray());
        }

        private bool TryGenerateNameMappingIfNotSet(ProcessInfo processInfo, List<string> allIds, ref Dictionary<string, string> nameMapping)
        {
            if (nameMapping == null)
            {
                try
                {
                    nameMapping = GenerateNameMapping(allIds);
                }
                catch (FileNotFoundException e)
                {
                    processInfo.ErrString = e.Message;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only the first annotation source whose base name equals baseId and that has a column
        /// named targetId is used. Only the annotation name is lowercased before the comparison, so
        /// the arguments must be given in lower case to match.
        /// </summary>
        public static Dictionary<string, string> GenerateNameMapping(List<string> allIds, string baseId = "uniprot", string targetId = "gene name")
        {
            string[] annotNames;
            string[][] annots = PerseusUtils.GetAvailableAnnots(out annotNames, out string[] registeredAnnotNames);

            var uniprotToGeneNameIdx = annotNames.Select((name, i) => new { name, i })
                .Where(annot => annot.name.ToLower().Equals(baseId))
                .Select(annot => new { annot.i, geneNameIndex = annots[annot.i].ToList().FindIndex(name => name.ToLower().Equals(targetId)) })
                .FirstOrDefault(annot => annot.i > -1 && annot.geneNameIndex > -1);

            if (uniprotToGeneNameIdx == null)
            {
                throw new FileNotFoundException("Could not find annotation file for mapping uniprot to gene name (mainAnnot.txt)");
            }

            int[] geneNameColumn = {uniprotToGeneNameIdx.geneNameIndex};
            // ReadMapping can return several values per id; only the first is kept as the name.
            var nameMapping = AddAnnotationToMatrix.ReadMapping(allIds, registeredAnnotNames[uniprotToGeneNameIdx.i], geneNameColumn).ToDictionary(kv => kv.Key, kv => kv.Value[0]);

            return nameMapping;
        }

        private static void FilterMatrixByValidValues(IMatrixData inData, int column, string[][] kinIds, string[] subIds, Dictionary<string, string> mapping, out string[][] kinases, out string[] substrates, out double[] data)
        {
            // The index i refers to the row in the full matrix, so kinIds and subIds are read with
            // it while the outputs only hold rows that pass.
            var rows = inData.Values.GetColumn(column).Select((val, i) => new
                {
                    val, i
                })
                .Where(row => !Double.IsNaN(row.val));

            List<string> subs = new List<string>();
            List<string[]> kins = new List<string[]>();
            List<double> dat = new List<double>();
            foreach (var row in rows)
            {
                // Ids with no mapping, or with an empty name, keep their raw id; an isoform id
                // ("P12345-2") not in the mapping is looked up without its suffix, as generated
                // mappings have it. Distinct merges ids that map to the same gene, so they produce
                // a single edge.
                string[] kinNames = kinIds[row.i].Select(kin => (mapping.TryGetValue(kin, out string kinName) || mapping.TryGetValue(kin.Split('-')[0], out kinName)) && kinName != "" ? kinName : kin).Distinct().ToArray();
                string sub = subIds[row.i];
                string subName = (mapping.TryGetValue(sub, out string subName1) || mapping.TryGetValue(sub.Split('-')[0], out subName1)) && subName1 != "" ? subName1 : sub;
                kins.Add(kinNames);
                subs.Add(subName);
                dat.Add(row.val);
            }
            // The three outputs are parallel and in matrix row order, so position k in each
            // belongs to the same row.
            kinases = kins.ToArray();
            substrates = subs.ToArray();
            data = dat.ToArray();
        }

        private static void AddNodeDataColumn(INetworkInfo network, string[] substrates, double[] data)
        {
            // Rows that share a substrate name are grouped, for example names A, B, A with values
            // 1, 2, 3 give A = [1, 3] and B = [2].
            Dictionary<string, double[]> dataForSubstrate = substrates.Zip(data, (sub, dat) => new
            {
                sub, dat
            }).GroupBy(sd => sd.sub).ToDictionary(grp => grp.Key, grp => grp.Select(sd => sd.dat).ToArray());

            IDataWithAnnotationColumns nodes = network.NodeTable;
            double[][] dataColumn = new double[nodes.RowCount][];
            int nameCol = nodes.StringColumnNames.FindIndex(col => col.ToLower().Equals("node"));
            string[] names = nodes.StringColumns[nameCol];
            for (int i = 0; i < dataColumn.Length; i++)
            {
                string name = names[i];
                // Nodes that only appear as kinases have no substrate rows and get an empty array.
                dataColumn[i] = dataForSubstrate.TryGetValue(name, out double[] dat) ? dat : new double[]{};
            }

            nodes.AddMultiNumericColumn("Data", "", dataColumn);
        }

        private static void AddNodeFunctionColumn(INetworkInfo network)
        {
            // Graph nodes are sorted by their node table row so that the category array lines up
            // with the table rows.
            string[][] functions = network.Graph.OrderBy(node => network.NodeIndex[node]).Select(node =>
            {
                List<string> funcs = new List<string>();
                // Edges run from kinase to substrate, so incoming edges mark a substrate and
                // outgoing ones a kinase. A node can get both, and a substrate with no kinase gets
                // neither.
                if (node.InDegree > 0) { funcs.Add("substrate");}
                if (node.OutDegree > 0) { funcs.Add("kinase"); }
                return funcs.ToArray();
            }).ToArray();

            network.NodeTable.AddCategoryColumn("Function", "", functions);
        }


        public Parameters GetParameters(IMatrixData mdata, ref string errString)
        {
            var columnNames = mdata.StringColumnNames;
            Parameter[] parameters =
            {
                new SingleChoiceParam("Protein group uniprot column") {Values = columnNames, Value = columnNames.FindIndex(x => x.ToLower().Equals("uniprot")),
                    Help = "Specify here the column that contains substrate identifiers."},
                new SingleChoiceParam("Kinase uniprot column") {Values = columnNames, Value = columnNames.FindIndex(x => x.Equals("PhosphoSitePlus kinase uniprot")),
                    Help = "Specify here the column that contains kinase identifiers."}
            };

            return new Parameters(parameters);
        }

        public static INetworkInfo CreateNetwork(string name, string[][] kinases, string[] substrates)
        {
            Graph graph = new Graph();
            Dictionary<string, INode> nodes = new Dictionary<string, INode>();
            List<Tuple<int, IEdge>> edg = new List<Tuple<int, IEdge>>();
            for (int i = 0; i < kinases.Length; i++)
            {
                string sub = substrates[i];
                string[] kins = kinases[i];
                // The substrate node is added inside this loop, so a row whose kinase array is
                // empty adds no node. From ProcessData each row has at least one entry, because
                // Split always returns one element or more.
                foreach (string kin in kins)
                {
                    if (!nodes.ContainsKey(sub))
                    {
                        nodes[sub] = graph.AddNode();
                    }
                    // An empty kinase name still leaves the substrate as a node, but it adds no
                    // edge.
                    if (kin.Equals("")) { continue;}
                    if (!nodes.ContainsKey(kin))
                    {
                        nodes[kin] = graph.AddNode();
                    }
                    // Each edge keeps the index of the row it came from. The same kinase-substrate
                    // pair seen in two rows gives two edges, one per row.
                    edg.Add(Tuple.Create(i, graph.AddEdge(nodes[kin], nodes[sub])));
                }
            }

            var orderedNodes = nodes.Keys.ToList();
            var nodeTable = PerseusFactory.CreateDataWithAnnotationColumns();
            nodeTable.AddStringColumn("Node", "", orderedNodes.ToArray());
            // The node table and nodeIndex are both built from the same key list, so each INode
            // maps to the table row that holds its name.
            var nodeIndex = orderedNodes.Select((n, i) => new
                {
                    n, i
                })
                .ToDictionary(kv => nodes[kv.n], kv => kv.i);
            var edgeTable = PerseusFactory.CreateDataWithAnnotationColumns();
            edgeTable.AddStringColumn("Source", "", edg.Select(tup => orderedNodes[nodeIndex[tup.Item2.Source]]).ToArray());
            edgeTable.AddStringColumn("Target", "", edg.Select(tup => orderedNodes[nodeIndex[tup.Item2.Target]]).ToArray());
            edgeTable.AddNumericColumn("Row", "", edg.Select(tup => (double) tup.Item1).ToArray());
            // Edges get table rows in the order they were created, which matches the order of the
            // Source, Target and Row columns.
            var edgeIndex = edg.Select((tup, i) => new
            {
                tup, i
            }).ToDictionary(ei => ei.tup.Item2, ei => ei.i);

            return new NetworkInfo(graph, nodeTable, nodeIndex, edgeTable, edgeIndex, name);
        }
    }
}
