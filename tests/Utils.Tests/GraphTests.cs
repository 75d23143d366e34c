/*
 * Checks the splice-graph code. It covers events found in a site graph built from two transcripts,
 * the BitArrayM set operations, read and junction counts of a SpliceGraph, the genome map built
 * from GTF lines, and CIGAR parsing. Graph builds a SpliceGraph from transcripts given as
 * half-open exon ranges, with one score slot. Read and Pair turn BamData records into alignments
 * to add to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Utils.Ngs.Alignment;
using Utils.Ngs.SiteGraph;
using Utils.Parsing.GenomeRange.FeatureFormat;
using Utils.Parsing.GenomeRange.FeatureFormat.EnsembleAttributes;
using Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap;
using Utils.Parsing.Ngs.Sam;
using Xunit;
using static Utils.Tests.BamData;
using Transcript = Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap.Transcript;

namespace Utils.Tests
{
    public class GraphTests
    {
        /// <summary>
        /// Transcripts as "start-end start-end ..." (half-open exons), one string each.
        /// </summary>
        private static int[][] Exons(string t) => t.Split(' ').Select(e => e.Split('-').Select(int.Parse).ToArray()).ToArray();

        [Theory]
        [InlineData("100-200 300-400 500-600", "100-200 500-600", true, AlternativeSpliceEventEnum.SkippedExon, "0,1(2)")]
        [InlineData("100-200 300-400", "100-400", true, AlternativeSpliceEventEnum.RetainedIntron, "0,1)2(")]
        [InlineData("100-200 300-400", "100-200 350-400", true, AlternativeSpliceEventEnum.AltAcceptor, "1(,2(")]
        [InlineData("100-200 300-400", "100-250 300-400", true, AlternativeSpliceEventEnum.AltDonor, "1),2)")]
        [InlineData("100-200 300-350 500-600", "100-200 400-450 500-600", true, AlternativeSpliceEventEnum.MutuallyExclusiveExons, "1(2),3(4)")]
        [InlineData("100-150 300-400", "200-250 300-400", false, AlternativeSpliceEventEnum.FirstExonMutuallyExcluded, "1[2),3[4)")]
        [InlineData("100-200 300-400 500-600", "100-300 400-600", true, AlternativeSpliceEventEnum.Other, "1)2(5)6(,3)4(")]
        public void SpliceEventsAreFoundAndCoded(string t0, string t1, bool onlyInternal, AlternativeSpliceEventEnum type, string code)
        {
            // Keys are position and site type, so the sorted dictionary yields sites in position
            // order. Each bool array marks which of the two transcripts has the site.
            SortedDictionary<(int, SiteType), bool[]> sites = new SortedDictionary<(int, SiteType), bool[]>();
            int[][][] transcripts = {Exons(t0), Exons(t1)};
            for (int t = 0; t < 2; t++)
            {
                foreach (int[] e in transcripts[t])
                {
                    foreach ((int, SiteType) key in new[] {(e[0], SiteType.ExonStart), (e[1], SiteType.ExonEnd)})
                    {
                        if (!sites.ContainsKey(key)) sites.Add(key, new bool[2]);
                        sites[key][t] = true;
                    }
                }
            }
            SiteSpliceGraph g = new SiteSpliceGraph(sites.Select(kv => new Site(kv.Key.Item1, kv.Key.Item2, new BitArrayM(kv.Value))).ToArray());
            g.FindAlternativeSpliceEvents(onlyInternal);
            // Several events may be found; only one with the expected type and code is required.
            Assert.Contains(g.AlternativeSpliceEvents, e => e.Type == type && e.Code == code);
        }

        [Fact]
        public void BitArrayMSetOperations()
        {
            BitArrayM a = new BitArrayM(new[] {true, false, true, true});
            BitArrayM b = new BitArrayM(new[] {false, false, true, false});
            // Bits 0, 2 and 3 give 1 + 4 + 8 = 13. b holds only bit 2, which is 4.
            Assert.Equal(13u, a.Data[0]);
            Assert.Equal(3, a.CountBits());
            Assert.True(b.IsPartOf(a));
            Assert.Equal(4u, a.And(b).Data[0]);
            // Xor leaves bits 0 and 3: 1 + 8 = 9.
            Assert.Equal(9u, a.Xor(b).Data[0]);
            Assert.Equal(1, a.CompareTo(b));
            // 40 set bits fill one 32-bit word and the low 8 bits of the next.
            Assert.Equal(new uint[] {0xFFFFFFFF, 0xFF}, new BitArrayM(40, true).Data);
        }

        private static SpliceGraph Graph(bool orient, params string[] transcripts)
        {
            SpliceGraph g = new SpliceGraph(transcripts.Select((t, i) => new Transcript("T" + i, "G", null,
                Exons(t).Select(e => new Exon((uint) e[0], (uint) e[1], "")).ToArray(), BioTypeEnum.ProteinCoding, "", null)).ToList(), orient);
            g.InitScores(1);
            return g;
        }

        /// <summary>
        /// An empty sequence is used, since only the position and CIGAR place the read.
        /// </summary>
        private static BamRecord Read(int pos, string cigar, int flag = 0) => new BamRecord(Rec("r", 0, pos, flag, 60, cigar, ""));

        private static Alignment<BamRecord> Pair(BamRecord l, BamRecord r) => new Alignment<BamRecord>(l) {SeqR = r};

        [Fact]
        public void SpliceGraphCountsSegmentsAndJunctions()
        {
            SpliceGraph g = Graph(true, "10-50 100-150", "10-80 100-150");
            // The exons split into segments 10-50, 50-80 and 100-150. Transcript lengths are 40+50
            // = 90 and 70+50 = 120.
            Assert.Equal(new uint[] {90, 120}, g.Lengths);
            // Each segment's bits mark its transcripts: both (3), only the second (2), both (3).
            Assert.Equal(new ulong[] {3, 2, 3}, g.TopologyBinary);
            foreach (BamRecord r in new[] {Read(20, "20M"), Read(40, "10M50N10M"), Read(60, "20M20N10M"), Read(45, "10M")})
            {
                g.Add(new Alignment<BamRecord>(r), StrandSpecificityEnum.NotStranded, 0);
            }
            // Segment 10-50 is hit by the reads at 20, 40 and 45. Segment 50-80 is hit by those at
            // 60 and 45, and 100-150 by the two spliced reads.
            Assert.Equal(new[] {3, 2, 2}, g.Nodes.Select(n => n.Score[0]));
            // The read at 45 crosses 50 into the next segment, the read at 40 jumps from 50 to
            // 100, and the read at 60 from 80 to 100, one read per edge.
            Assert.Equal(new[] {1, 1, 1}, g.Edges.Select(n => n.Score[0]));
            Assert.Equal(4, g.GetFullCoverage(0));
            Assert.Equal(new double[] {4, 5}, g.GetEachCoverage(0));
        }

        /// <summary>
        /// Ranges are half-open: a read covering 50-60 touches only the second segment, and one
        /// covering 30-50 touches only the first.
        /// </summary>
        [Theory]
        [InlineData(50, "10M", new[] {0, 1, 0})]
        [InlineData(30, "20M", new[] {1, 0, 0})]
        public void SpliceGraphCountsReadsAtSegmentBoundaries(int pos, string cigar, int[] nodes)
        {
            SpliceGraph g = Graph(true, "10-50 100-150", "10-80 100-150");
            g.Add(new Alignment<BamRecord>(Read(pos, cigar)), StrandSpecificityEnum.NotStranded, 0);
            Assert.Equal(nodes, g.Nodes.Select(n => n.Score[0]));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SpliceGraphBridgesMatesInBothOrientations(bool orient)
        {
            SpliceGraph g = Graph(orient, "0-50 100-150 200-250 300-350");
            // The left mate covers 40-50 and 100-110, and the right mate covers 310-330. Exon
            // 200-250 gets a count though no read covers it, bridged between the mates.
            g.Add(Pair(Read(40, "10M50N10M", 0x41), Read(310, "20M", 0x91)), StrandSpecificityEnum.NotStranded, 0);
            Assert.Equal(new[] {1, 1, 1, 1}, g.Nodes.Select(n => n.Score[0]));
            Assert.Equal(new[] {1, 1, 1}, g.Edges.Select(n => n.Score[0]));
        }

        [Fact]
        public void StrandedPairOnMinusGeneIsAcceptedAndCounted()
        {
            SpliceGraph g = Graph(false, "0-100");
            // The first mate (0x51) is reversed and the second (0xA1) is not, which puts the first
            // read on the minus strand.
            Alignment<BamRecord> pair = Pair(Read(10, "20M", 0xA1), Read(50, "20M", 0x51));
            Assert.True(g.Add(pair, StrandSpecificityEnum.StrandedForward, false));
            g.Add(pair, StrandSpecificityEnum.StrandedForward, 0);
            // After both calls, the single segment holds one count.
            Assert.Equal(1, g.Nodes[0].Score[0]);
        }

        [Fact]
        public void GenomeMapKeepsCodingCcdsTranscriptsAndCountsReads()
        {
            string ccds = "transcript_biotype \"protein_coding\"; tag \"basic\"; tag \"CCDS\";";
            string gtf = string.Join("\n",
                "1\tt\texon\t11\t50\t.\t+\t.\tgene_id \"GA\"; transcript_id \"TA1\"; " + ccds,
                "1\tt\texon\t101\t150\t.\t+\t.\tgene_id \"GA\"; transcript_id \"TA1\"; " + ccds,
                "1\tt\texon\t11\t150\t.\t+\t.\tgene_id \"GA\"; transcript_id \"TA2\"; transcript_biotype \"protein_coding\"; tag \"basic\";",
                "1\tt\texon\t11\t150\t.\t+\t.\tgene_id \"GA\"; transcript_id \"TA3\"; transcript_biotype \"retained_intron\"; tag \"CCDS\";",
                "1\tt\tCDS\t21\t50\t.\t+\t0\tgene_id \"GA\"; transcript_id \"TA1\"; protein_id \"PA1\"; " + ccds,
                "1\tt\tCDS\t101\t140\t.\t+\t0\tgene_id \"GA\"; transcript_id \"TA1\"; protein_id \"PA1\"; " + ccds,
                "1\tt\texon\t201\t300\t.\t-\t.\tgene_id \"GB\"; transcript_id \"TB1\"; transcript_biotype \"protein_coding\"; tag \"basic\";",
                "1\tt\texon\t501\t600\t.\t+\t.\tgene_id \"GC\"; transcript_id \"TC1\"; transcript_biotype \"lncRNA\";");
            // TA2 lacks CCDS, TA3 is retained_intron, TB1 lacks CCDS and TC1 is lncRNA. So only
            // GA, with TA1 and PA1, is kept.
            GenomeBioMap map = new GenomeBioMap(new Gtf().GetIEnumerable(new MemoryStream(Encoding.ASCII.GetBytes(gtf))));
            Assert.Equal(new[] {"GA"}, map.Genes.Keys);
            Assert.Equal(new[] {"TA1"}, map.Transcripts.Keys);
            Assert.Equal(new[] {"PA1"}, map.Proteins.Keys);
            Gene ga = map.Genes["GA"];
            // 1-based inclusive 11-150 and CDS 21-140 become 0-based half-open 10-150 and 20-140.
            Assert.Equal(new uint[] {10, 150, 20, 140}, new[] {ga.TranscriptStart, ga.TranscriptEnd, ga.ProteinStart, ga.ProteinEnd});
            ga.Score = new int[1];
            int cluster = 0;
            // Scratch buffers passed by ref to each Add2Gene call.
            int[] l = new int[50], r = new int[50];
            bool[] b = new bool[100];
            bool[] accepted = new[] {Read(20, "20M"), Read(40, "10M50N10M"), Read(5, "20M"), Read(210, "20M"), Read(520, "20M")}
                .Select(x => map.Add2Gene(new Alignment<BamRecord>(x), FeatureEnum.Exon, StrandSpecificityEnum.StrandedForward,
                    map.Chromosomes["1"], 0, ref cluster, ref l, ref r, ref b, false)).ToArray();
            // The reads at 20 and 40 fall inside GA. The read at 5 starts before the gene, and
            // those at 210 and 520 lie in genes that were dropped.
            Assert.Equal(new[] {true, true, false, false, false}, accepted);
            Assert.Equal(new[] {2}, ga.Score);
            MemoryStream ms = new MemoryStream();
            // leaveOpen keeps ms usable after the gzip stream is closed and flushed.
            using (BinaryWriter w = new BinaryWriter(new GZipStream(ms, CompressionMode.Compress, true)))
            {
                map.Write(w);
            }
            ms.Position = 0;
            // Reading back must restore the keys, the coordinates and each chromosome's gene list.
            GenomeBioMap back = new GenomeBioMap(ms);
            Assert.Equal(new[] {"PA1", "TA1", "GA"}, back.Proteins.Keys.Concat(back.Transcripts.Keys).Concat(back.Genes.Keys));
            Assert.Equal(new uint[] {10, 150, 20, 140}, new[] {back.Genes["GA"].TranscriptStart, back.Genes["GA"].TranscriptEnd,
                back.Genes["GA"].ProteinStart, back.Genes["GA"].ProteinEnd});
            Assert.Equal(new[] {"GA"}, back.Chromosomes["1"].GeneIds);
        }

        [Fact]
        public void CigarLengthsAndForms()
        {
            byte[] bytes = Cigar.GetBytes("5S10M2I20M3D15M100N10M");
            Assert.Equal("SMIMDMNM", new string(new Cigar("5S10M2I20M3D15M100N10M").Types));
            // The first operation packs as length << 4 | code, and soft clip has code 4: 5·16 + 4
            // = 84.
            Assert.Equal(84, BitConverter.ToInt32(bytes, 0));
            Assert.Equal("5S10M2I20M3D15M100N10M", Cigar.GetString(bytes));
            // Query-consuming operations give 5+10+2+20+15+10 = 62. The reference-consuming M, D
            // and N give 10+20+3+15+100+10 = 158.
            Assert.Equal(62, Cigar.GetReadLen(bytes));
            Assert.Equal(158, Cigar.GetTemplateLen(bytes));
            // Blocks merge the M and D runs between skips (10+20+3+15 = 48), then come the skip of
            // 100 and the final 10. false gives them in reverse order.
            Assert.Equal(new[] {48, 100, 10}, new Cigar(bytes, true).Values);
            Assert.Equal(new[] {10, 100, 48}, new Cigar(bytes, false).Values);
            // = and X merge into one block: 3+2 = 5.
            Assert.Equal(new[] {5, 1, 4}, new Cigar(Cigar.GetBytes("3=2X1N4M"), true).Values);
        }
    }
}
