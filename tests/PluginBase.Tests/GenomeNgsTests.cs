using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using PluginBase.Genome;
using PluginBase.NgsUpload;
using Utils.Parsing.Bgzf;
using Xunit;

namespace PluginBase.Tests
{
    public class GenomeNgsTests
    {
        private static ProcessInfo Info() => new ProcessInfo(new Settings(), s => { }, i => { }, 1);

        [Fact]
        public void GenomeProfilingKeepsLeadingZeroChromosomeNames()
        {
            IMatrixData mdata = PerseusFactory.CreateMatrixData();
            mdata.Values.Set(new double[,] {{1}, {2}, {3}, {4}, {5}, {6}});
            mdata.ColumnNames = new[] {"v"}.ToList();
            mdata.AddCategoryColumn("Chromosome", "", new[] {"01", "01", "01", "01", "01", ""}.Select(c => c == "" ? new string[0] : new[] {c}).ToArray());
            mdata.AddNumericColumn("Position", "", new double[] {1, 2, 3, 4, 5, 6});
            GenomeAnalysis ga = new GenomeAnalysis();
            string err = null;
            Parameters param = ga.GetParameters(mdata, ref err);
            IMatrixData[] suppl = new IMatrixData[0];
            IDocumentData[] docs = new IDocumentData[0];
            ga.ProcessData(mdata, param, ref suppl, ref docs, Info());
            Assert.Equal(new[] {0, 0, 0, 0, 0, double.NaN}, Enumerable.Range(0, 6).Select(i => mdata.Values[i, 0]));
            Assert.Equal(new[] {"01", "2", "10", "X"}, GenomeAnalysis.SortChromosomes(new[] {"X", "10", "01", "2"}));
        }
    
        /// <summary>
        /// A BAM with reference chr1 and one record a (position, flag, mapq, cigar) tuple, all of
        /// them single reads without sequence; -1 as position is an unmapped read.
        /// </summary>
        internal static void WriteBam(string file, params (int pos, int flag, int mapq, string cigar)[] reads)
        {
            using (BinaryWriter w = new BinaryWriter(new BgzfStream(File.Create(file), CompressionMode.Compress)))
            {
                w.Write(Encoding.ASCII.GetBytes("BAM\u0001"));
                w.Write(0);
                w.Write(1);
                w.Write(5);
                w.Write(Encoding.ASCII.GetBytes("chr1\0"));
                w.Write(1000);
                for (int i = 0; i < reads.Length; i++)
                {
                    byte[] name = Encoding.ASCII.GetBytes("r" + i + "\0");
                    byte[] cigar = global::Utils.Ngs.Alignment.Cigar.GetBytes(reads[i].cigar);
                    w.Write(32 + name.Length + cigar.Length);
                    w.Write(reads[i].pos < 0 ? -1 : 0);
                    w.Write(reads[i].pos);
                    w.Write((byte) name.Length);
                    w.Write((byte) reads[i].mapq);
                    w.Write((ushort) 4680);
                    w.Write((ushort) (cigar.Length / 4));
                    w.Write((ushort) reads[i].flag);
                    w.Write(0);
                    w.Write(-1);
                    w.Write(-1);
                    w.Write(0);
                    w.Write(name);
                    w.Write(cigar);
                }
            }
        }

        private static IMatrixData Upload(string[] bams, string gtf)
        {
            GeneExpressionUpload upload = new GeneExpressionUpload();
            string err = null;
            Parameters param = upload.GetParameters(ref err);
            param.GetParam<string[]>("BAM files").Value = bams;
            param.GetParam<string>("Genome annotation").Value = gtf;
            param.GetParam<int>("Mapping quality").Value = 20;
            IMatrixData mdata = PerseusFactory.CreateMatrixData();
            IMatrixData[] suppl = new IMatrixData[0];
            IDocumentData[] docs = new IDocumentData[0];
            upload.LoadData(mdata, param, ref suppl, ref docs, Info());
            return mdata;
        }

        [Fact]
        public void GeneExpressionCountsReadsPerGene()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string gtf = Path.Combine(dir, "a.gtf");
            File.WriteAllText(gtf, "chr1\tx\texon\t101\t200\t.\t+\t.\tgene_id \"G1\"; transcript_id \"T1\"; " +
                "gene_biotype \"protein_coding\"; transcript_biotype \"protein_coding\"; tag \"CCDS\";\n");
            string bam = Path.Combine(dir, "s1.bam");
            WriteBam(bam, (110, 0, 60, "50M"), (120, 16, 60, "50M"), (130, 0, 60, "50M"), (140, 0, 5, "50M"),
                (-1, 4, 0, ""));
            IMatrixData mdata = Upload(new[] {bam}, gtf);
            Assert.Equal(new[] {"G1"}, mdata.StringColumns[0]);
            Assert.Equal(3, mdata.Values[0, 0]);
            Assert.Equal(1, mdata.Quality.RowCount);
            Assert.Equal(1, mdata.IsImputed.ColumnCount);
            Directory.Delete(dir, true);
        }

        [Theory]
        [InlineData(false, "Please specify BAM File(-s)")]
        [InlineData(true, "Please specify genome annotation.")]
        public void GeneExpressionAsksForItsFiles(bool withBam, string message)
        {
            string bam = Path.GetTempFileName();
            WriteBam(bam);
            Exception e = Assert.ThrowsAny<Exception>(() => Upload(withBam ? new[] {bam} : new string[0], ""));
            Assert.StartsWith(message, e.Message);
            File.Delete(bam);
        }
    }
}
