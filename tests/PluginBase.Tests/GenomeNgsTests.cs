/*
 * Tests the genome profiling and gene expression upload plugins: GenomeAnalysis runs on a small
 * in-memory matrix, and GeneExpressionUpload counts reads from BAM and GTF files under data
 * through the Upload helper. Upload sets the plugin's parameters by name, calls LoadData and
 * returns the filled matrix, so each expression test only picks its files and checks counts or
 * error messages.
 */
using System;
using System.Linq;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using PluginBase.Genome;
using PluginBase.NgsUpload;
using Xunit;

namespace PluginBase.Tests
{
    public class GenomeNgsTests
    {
        /// <summary>
        /// Passes default settings and callbacks that drop every status text and progress value.
        /// </summary>
        private static ProcessInfo Info() => new ProcessInfo(new Settings(), s => { }, i => { }, 1);

        [Fact]
        public void GenomeProfilingKeepsLeadingZeroChromosomeNames()
        {
            IMatrixData mdata = PerseusFactory.CreateMatrixData();
            mdata.Values.Set(new double[,] {{1}, {2}, {3}, {4}, {5}, {6}});
            mdata.ColumnNames = new[] {"v"}.ToList();
            // The sixth row gets an empty array, so it has no chromosome at all rather than an
            // empty name.
            mdata.AddCategoryColumn("Chromosome", "", new[] {"01", "01", "01", "01", "01", ""}.Select(c => c == "" ? new string[0] : new[] {c}).ToArray());
            mdata.AddNumericColumn("Position", "", new double[] {1, 2, 3, 4, 5, 6});
            GenomeAnalysis ga = new GenomeAnalysis();
            string err = null;
            Parameters param = ga.GetParameters(mdata, ref err);
            IMatrixData[] suppl = new IMatrixData[0];
            IDocumentData[] docs = new IDocumentData[0];
            ga.ProcessData(mdata, param, ref suppl, ref docs, Info());
            // The five rows on chromosome "01" come out as 0, and the row without a chromosome as
            // NaN.
            Assert.Equal(new[] {0, 0, 0, 0, 0, double.NaN}, Enumerable.Range(0, 6).Select(i => mdata.Values[i, 0]));
            // "01" sorts before "2" and "2" before "10", so numbered names are ordered by value,
            // not as text, and "X" comes after them.
            Assert.Equal(new[] {"01", "2", "10", "X"}, GenomeAnalysis.SortChromosomes(new[] {"X", "10", "01", "2"}));
        }
    
        /// <summary>
        /// Parameters are found by their display names, so renaming one in the plugin breaks this
        /// helper.
        /// </summary>
        private static IMatrixData Upload(string[] bams, string gtf, bool uncertain = false)
        {
            GeneExpressionUpload upload = new GeneExpressionUpload();
            string err = null;
            Parameters param = upload.GetParameters(ref err);
            param.GetParam<string[]>("BAM files").Value = bams;
            param.GetParam<string>("Genome annotation").Value = gtf;
            // A threshold of 20 drops the read with mapping quality 5 in samtools.bam.
            param.GetParam<int>("Mapping quality").Value = 20;
            param.GetParam<bool>("Include uncertain reads").Value = uncertain;
            IMatrixData mdata = PerseusFactory.CreateMatrixData();
            IMatrixData[] suppl = new IMatrixData[0];
            IDocumentData[] docs = new IDocumentData[0];
            // LoadData fills mdata in place; suppl and docs go in empty.
            upload.LoadData(mdata, param, ref suppl, ref docs, Info());
            return mdata;
        }

        /// <summary>
        /// data/samtools.bam (made by samtools from a SAM) has three reads in G1 with mapping
        /// quality 60 and one with 5, two in G2, and an unmapped read at the end.
        /// </summary>
        [Fact]
        public void GeneExpressionCountsReadsPerGene()
        {
            IMatrixData mdata = Upload(new[] {System.IO.Path.GetFullPath("data/samtools.bam")}, "data/ann.gtf");
            // The column is named after the BAM file without its folder or extension.
            Assert.Equal(new[] {"samtools"}, mdata.ColumnNames);
            Assert.Equal(new[] {"G1", "G2"}, mdata.StringColumns[0]);
            // G1 gets 3 of its four reads because the one with quality 5 is below 20; the unmapped
            // read counts for no gene.
            Assert.Equal(new double[] {3, 2}, new[] {mdata.Values[0, 0], mdata.Values[1, 0]});
            Assert.Equal(2, mdata.Quality.RowCount);
            Assert.Equal(1, mdata.IsImputed.ColumnCount);
        }

        /// <summary>
        /// data/splice.bam (made by samtools) on data/splice.gtf, G1 exons 101-200 and 301-400, G3
        /// exon 1001-1200: 50M at 111 and at 351, 20M100N30M at 181 count; 20M50N30M at 181 (into
        /// the intron), 50M at 1181 (past G3's end) and 20M100N30M at 1181 do not, but for the read
        /// past the last segment when uncertain reads are included.
        /// </summary>
        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 1)]
        public void GeneExpressionCountsOnlyReadsThatStayInTheGene(bool uncertain, double g3)
        {
            IMatrixData mdata = Upload(new[] {"data/splice.bam"}, "data/splice.gtf", uncertain);
            Assert.Equal(new[] {"G1", "G3"}, mdata.StringColumns[0]);
            // G1 is 3 either way; only G3 changes with uncertain reads.
            Assert.Equal(new[] {3, g3}, new[] {mdata.Values[0, 0], mdata.Values[1, 0]});
        }

        [Theory]
        [InlineData(false, "Please specify BAM File(-s)")]
        [InlineData(true, "Please specify genome annotation.")]
        public void GeneExpressionAsksForItsFiles(bool withBam, string message)
        {
            // An empty annotation path is enough for the second message once a BAM file is given.
            Exception e = Assert.ThrowsAny<Exception>(() => Upload(withBam ? new[] {"data/samtools.bam"} : new string[0], ""));
            Assert.StartsWith(message, e.Message);
        }
    }
}
