/*
 * Builds kinase–substrate networks from a matrix with one value column, S1, and two
 * semicolon-separated uniprot columns. The uniprot-to-gene mapping is either injected as a
 * dictionary or read from mainAnnot.txt in the shared annotation folder. Tests that read the file
 * each write it first with their own header, since they share one path. The checks cover node
 * names, node values and types, edges, and the error raised when no gene-name column exists.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    public class KinaseSubstrateNetworkTests
    {
        /// <summary>
        /// One main column "S1" and the two uniprot columns, as the matrix upload makes them.
        /// </summary>
        private static IMatrixData Matrix(double[] values, string[] uniprot, string[] kinases)
        {
            IMatrixData mdata = PerseusFactory.CreateMatrixData();
            double[,] m = new double[values.Length, 1];
            for (int i = 0; i < values.Length; i++) m[i, 0] = values[i];
            mdata.Values = new DoubleMatrixIndexer(m);
            mdata.ColumnNames = new List<string> { "S1" };
            mdata.AddStringColumn("Uniprot", "", uniprot);
            mdata.AddStringColumn("PhosphoSitePlus kinase uniprot", "", kinases);
            return mdata;
        }

        private static (INetworkData, string) Run(KinaseSubstrateNetwork plugin, IMatrixData mdata)
        {
            string err = null;
            Parameters param = plugin.GetParameters(mdata, ref err);
            INetworkData ndata = PerseusFactory.CreateNetworkData();
            IData[] suppl = new IData[0];
            ProcessInfo info = new ProcessInfo(new Settings(), s => { }, i => { }, 1);
            plugin.ProcessData(mdata, ndata, param, ref suppl, info);
            return (ndata, info.ErrString);
        }

        /// <summary>
        /// Names of the nodes of the only network.
        /// </summary>
        private static string[] Nodes(INetworkData ndata) => ndata.Single().NodeTable.StringColumns[0];

        private static void WriteAnnotations(string header)
        {
            // The folder is created first, because WriteAllLines needs the directory to exist.
            Directory.CreateDirectory(PerseusUtils.AnnotationFolder);
            File.WriteAllLines(Path.Combine(PerseusUtils.AnnotationFolder, "mainAnnot.txt"),
                new[] { header, "P1\tGENE1", "P2\tGENE2", "K1\tKIN1" });
        }

        [Fact]
        public void NetworkPerColumnFromAnInjectedMapping()
        {
            var plugin = new KinaseSubstrateNetwork(new Dictionary<string, string> { { "P1", "GENE1" }, { "K1", "KIN1" } });
            (INetworkData ndata, string err) = Run(plugin,
                Matrix(new[] { 1.5, double.NaN, 2.0 }, new[] { "P1;P9", "P2", "P1" }, new[] { "K1;K2", "K1", "" }));
            // Row 1's NaN value contributes nothing. Unmapped substrate P9 yields no node, while
            // unmapped kinase K2 keeps its id. Row 2 has no kinase but still adds its value 2 to
            // GENE1.
            Assert.Null(err);
            INetworkInfo net = ndata.Single();
            Assert.Equal("S1", net.Name);
            Assert.Equal(new[] { "S1" }, ndata.StringColumns[0]);
            Assert.Equal(new[] { "GENE1", "KIN1", "K2" }, Nodes(ndata));
            // Each node collects the values of its rows, so GENE1 has 1.5 and 2 and the kinases
            // have none.
            Assert.Equal(new[] { "1.5;2", "", "" }, net.NodeTable.MultiNumericColumns[0].Select(d => string.Join(";", d)));
            Assert.Equal(new[] { "substrate", "kinase", "kinase" }, net.NodeTable.CategoryColumns[0].Select(c => string.Join(";", c)));
            // Edges run from each kinase of row 0 to GENE1, carrying row 0's value 1.5.
            Assert.Equal(new[] { "KIN1", "K2" }, net.EdgeTable.StringColumns[0]);
            Assert.Equal(new[] { "GENE1", "GENE1" }, net.EdgeTable.StringColumns[1]);
            Assert.Equal(new double[] { 0, 0 }, net.EdgeTable.NumericColumns[0]);
            Assert.Equal(new[] { 1.5, 1.5 }, net.EdgeTable.NumericColumns[1]);
        }

        /// <summary>
        /// Slips 3 and 4: an isoform id stayed unnamed, and a second run reused the first run's mapping.
        /// </summary>
        [Fact]
        public void GeneratedMappingNamesIsoformsAndIsMadeAnewForEachRun()
        {
            WriteAnnotations("UniProt\tGene name");
            var plugin = new KinaseSubstrateNetwork();
            // The isoform id P1-2 is named through P1's entry.
            Assert.Equal(new[] { "GENE1", "KIN1" }, Nodes(Run(plugin, Matrix(new[] { 1.0 }, new[] { "P1-2" }, new[] { "K1" })).Item1));
            // The same plugin instance still names P2 in a second run.
            Assert.Equal(new[] { "GENE2", "KIN1" }, Nodes(Run(plugin, Matrix(new[] { 1.0 }, new[] { "P2" }, new[] { "K1" })).Item1));
        }

        [Fact]
        public void WithoutAGeneNameAnnotationNothingIsMade()
        {
            // The header lacks a Gene name column, so the run fails with the message and adds no
            // network.
            WriteAnnotations("UniProt\tProtein name");
            (INetworkData ndata, string err) = Run(new KinaseSubstrateNetwork(), Matrix(new[] { 1.0 }, new[] { "P1" }, new[] { "K1" }));
            Assert.Equal("Could not find annotation file for mapping uniprot to gene name (mainAnnot.txt)", err);
            Assert.Empty(ndata);
        }
    }
}
