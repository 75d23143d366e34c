/*
 * Exercises the BGZF stream, the BAM reader, the extract, merge, annotate and FASTA-writing steps
 * of the calling code, and the BAM sort. Each instance gets its own temporary directory, F names
 * files in it, and Dispose deletes it with everything inside. Extract writes a BAM from BamData
 * records and turns it into a position file. ReadPositions reads such a file back through its .ind
 * index, so most checks compare "chromosome:position:alleles" strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Utils.Ngs;
using Utils.Ngs.Calling;
using Utils.Parsing.Bgzf;
using Utils.Parsing.Ngs;
using Utils.Parsing.Ngs.Positions;
using Utils.Parsing.Ngs.Sam;
using Xunit;
using static Utils.Tests.BamData;

namespace Utils.Tests
{
    public class CallingSortTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so no two tests share this directory.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private string F(string name) => Path.Combine(dir, name);

        [Fact]
        public void BgzfRoundTripsAcrossBlocksAndSeeksVirtualOffsets()
        {
            // 150000 bytes exceed one BGZF block, whose uncompressed content is at most 64 KiB, so
            // the data spans several blocks.
            byte[] data = Enumerable.Range(0, 150000).Select(i => (byte) (i * 7 % 251)).ToArray();
            Offset offset;
            using (BgzfStream w = new BgzfStream(File.Create(F("a.gz")), CompressionMode.Compress))
            {
                w.Write(data, 0, 70001);
                // The virtual offset of byte 70001, taken between the two writes.
                offset = w.Offset;
                w.Write(data, 70001, data.Length - 70001);
            }
            using (BgzfStream r = new BgzfStream(File.OpenRead(F("a.gz")), CompressionMode.Decompress))
            {
                byte[] back = new byte[data.Length + 10];
                // A larger buffer checks that one read returns exactly the data and stops at its
                // end.
                Assert.Equal(data.Length, r.Read(back, 0, back.Length));
                Assert.Equal(data, back.Take(data.Length));
                r.Seek(offset);
                // Seeking the saved virtual offset lands back on byte 70001, inside a later block.
                Assert.Equal(data[70001], r.ReadByte());
            }
        }

        [Fact]
        public void PlainGzipIsNotABgzfBlock()
        {
            // A plain gzip stream lacks the BGZF extra field, so the reader rejects it at its
            // first block.
            using (GZipStream gz = new GZipStream(File.Create(F("plain.gz")), CompressionMode.Compress))
            {
                gz.Write(new byte[] {66, 65, 77, 1}, 0, 4);
            }
            using (BgzfStream input = new BgzfStream(File.OpenRead(F("plain.gz")), CompressionMode.Decompress))
            {
                Assert.Equal("Not a BGZF block at 0.", Assert.Throws<InvalidDataException>(() => new Bam(input)).Message);
            }
        }

        [Fact]
        public void BamOfAnotherProgramLoads()
        {
            using (Bam bam = new Bam(new BgzfStream(File.OpenRead("data/samtools.bam"), CompressionMode.Decompress)))
            {
                Assert.Equal(new[] {"chr1", "chr2"}, bam.Head.Id2RefName.Values);
                // Only the left read of each alignment is taken.
                BamRecord[] reads = bam.GetAlignment(b => new BamRecord(b), false).Select(a => a.SeqL).ToArray();
                Assert.Equal(new[] {110, 120, 180, 130, 549, 599}, reads.Select(r => r.Pos));
                Assert.Equal(new[] {160, 170, 330, 180, 589, 639}, reads.Select(r => r.PosEnd));
                // Flag 16 marks the second read as reverse-complemented.
                Assert.Equal(16, reads[1].Flag);
            }
        }

        /// <summary>
        /// Extracts the BAM and lists its position file as "chromosome:position:alleles" with the
        /// alleles of each sample ("." where it is absent).
        /// </summary>
        private string[] ReadPositions(string file)
        {
            List<string> result = new List<string>();
            ChrInfos chrs;
            // The .ind file gives each chromosome's name, the virtual offset of its records and
            // their count.
            using (StreamReader sr = new StreamReader(file + ".ind"))
            {
                chrs = new ChrInfos(sr);
            }
            using (BgzfStream s = new BgzfStream(File.OpenRead(file), CompressionMode.Decompress))
            {
                BinaryReader br = new BinaryReader(s);
                // Reading the header leaves br at the first record and yields the sample names,
                // whose count fixes how many samples each record holds.
                PositionFileUtils.ReadHeader(br, out string[] names);
                foreach (ChrInfo c in chrs.Chrs)
                {
                    s.Seek(new Offset(c.Offset));
                    for (int i = 0; i < c.Count; i++)
                    {
                        PositionRecord p = new PositionRecord(br, readPosition: b => new SpileupPosition(b), sampleCount: names.Length);
                        result.Add(c.ChrName + ":" + p.Coordinate + ":" + string.Join("|", p.MultiPosition.Select(Alleles)));
                    }
                }
            }
            return result.ToArray();
        }

        private static string Alleles(IPosition p)
        {
            if (p == null) return ".";
            // Bases print as base and count, insertions as "+" with sequence and count, and
            // deletions as "-" with length, "x" and count.
            p.Get(out Element<char>[] b, out Element<string>[] ins, out Element<ushort>[] del);
            return string.Concat(b.Select(e => e.Value + "" + e.Count).Concat(ins.Select(e => "+" + e.Value + e.Count))
                .Concat(del.Select(e => "-" + e.Value + "x" + e.Count)));
        }

        private void Extract(string name, string[] refs, params byte[][] records)
        {
            WriteBam(F(name + ".bam"), refs, records);
            // Rec gives base quality 30 and mapping quality 60, above the minimums of 20 and 10,
            // so every read here passes.
            Calling.Extract(new ExtractParams
            {
                FilesIn = new[] {F(name + ".bam")}, FilesOut = new[] {F(name + ".pos")}, Threads = 1,
                MinBaseQuality = 20, MinAlignmentQuality = 10, SummaryOut = F(name + ".xml")
            });
        }

        [Fact]
        public void ExtractCountsEachBaseAndTheDeletion()
        {
            Extract("a", new[] {"chr1"}, Rec("r", 0, 100, 0, 60, "3M1D2M", "ACGTT"));
            // BAM positions are 0-based. 3M1D2M at 100 covers 100-102, deletes 103 (length 1, one
            // read) and covers 104-105.
            Assert.Equal(new[] {"chr1:100:A1", "chr1:101:C1", "chr1:102:G1", "chr1:103:-1x1", "chr1:104:T1", "chr1:105:T1"},
                ReadPositions(F("a.pos")));
            // The summary XML counts the one read both as read and as accepted.
            Assert.Contains("<AllReads>1</AllReads>", File.ReadAllText(F("a.xml")));
            Assert.Contains("<AcceptedReads>1</AcceptedReads>", File.ReadAllText(F("a.xml")));
        }

        /// <summary>
        /// = and X are matches; the second mate of an overlapping pair is counted past the first
        /// mate's end, also when a skip crosses that end.
        /// </summary>
        [Fact]
        public void ExtractReadsMatchOpsAndMateOverlaps()
        {
            // Mate p1 at 100 covers 100-109. Mate p2 at 105 covers 105-107 with 2M1X, skips
            // 108-117 and covers 118-119 with G and T.
            Extract("a", new[] {"chr1"}, Rec("s", 0, 10, 0, 60, "2=1X", "ACG"),
                Rec("p", 0, 100, 0x41, 60, "10M", "AAAAAAAAAA", 105), Rec("p", 0, 105, 0x81, 60, "2M1X10N2M", "CCCGT", 100));
            // = and X count like M: A, C and G at 10-12.
            Assert.Equal(new[] {"chr1:10:A1", "chr1:11:C1", "chr1:12:G1"}, ReadPositions(F("a.pos")).Take(3));
            // Entries 3-12 are positions 100-109 and entries 13-14 are 118-119. Within 105-109
            // only the first mate counts, so 108 and 109 stay A1.
            Assert.Equal(new[] {"chr1:108:A1", "chr1:109:A1", "chr1:118:G1", "chr1:119:T1"}, ReadPositions(F("a.pos")).Skip(11));
        }

        [Fact]
        public void MergeJoinsSamplesByPosition()
        {
            Extract("a", new[] {"chr1"}, Rec("r", 0, 5, 0, 60, "1M", "A"), Rec("r", 0, 10, 0, 60, "1M", "C"));
            Extract("b", new[] {"chr1", "chr2"}, Rec("r", 0, 10, 0, 60, "1M", "G"), Rec("r", 0, 20, 0, 60, "1M", "T"),
                Rec("r", 1, 3, 0, 60, "1M", "A"));
            // Merge writes the joined result into the first file and removes the second.
            Calling.Merge(F("a.pos"), F("b.pos"));
            // Positions of both files are joined in order, chr2 included though a has none. "."
            // marks a sample without data there.
            Assert.Equal(new[] {"chr1:5:A1|.", "chr1:10:C1|G1", "chr1:20:.|T1", "chr2:3:.|A1"}, ReadPositions(F("a.pos")));
            Assert.False(File.Exists(F("b.pos")));
        }

        [Fact]
        public void AnnotateCallsAndClassifiesSnvs()
        {
            // chr1 is all C except an A at 100 and a coding stretch at 1000-1008. chr2 gets a
            // stretch at 100-111 that the GTF codes on the minus strand.
            char[] chr1 = Enumerable.Repeat('C', 1200).ToArray();
            chr1[100] = 'A';
            "ATGAAAGAA".ToCharArray().CopyTo(chr1, 1000);
            char[] chr2 = Enumerable.Repeat('C', 200).ToArray();
            "CTATTCTTTCAT".ToCharArray().CopyTo(chr2, 100);
            File.WriteAllText(F("g.fa"), ">chr1 test\n" + new string(chr1) + "\n>chr2\n" + new string(chr2) + "\n");
            // GTF coordinates are 1-based and inclusive, so CDS 1001-1009 covers 0-based
            // 1000-1008. The shared tail tags each transcript as protein-coding with CCDS.
            string a = "; transcript_biotype \"protein_coding\"; tag \"CCDS\";\n";
            File.WriteAllText(F("g.gtf"),
                "chr1\tt\texon\t991\t1020\t.\t+\t.\tgene_id \"G1\"; transcript_id \"T1\"" + a +
                "chr1\tt\tCDS\t1001\t1009\t.\t+\t0\tgene_id \"G1\"; transcript_id \"T1\"; protein_id \"P1\"" + a +
                "chr2\tt\texon\t91\t130\t.\t-\t.\tgene_id \"G2\"; transcript_id \"T2\"" + a +
                "chr2\tt\tCDS\t101\t112\t.\t-\t0\tgene_id \"G2\"; transcript_id \"T2\"; protein_id \"P2\"" + a);
            List<byte[]> reads = new List<byte[]>();
            foreach ((int chr, int pos, char alt) in new[] {(0, 100, 'G'), (0, 1007, 'G'), (1, 101, 'C'), (1, 110, 'G')})
            {
                for (int i = 0; i < 10; i++)
                {
                    // Ten reads per site: two with the reference base and eight with the
                    // alternative. That gives depths 2 and 8, which pass total depth 5, alt depth
                    // 3 and frequency 0.2.
                    reads.Add(Rec("r", chr, pos, 0, 60, "1M", (i < 2 ? (chr == 0 ? chr1 : chr2)[pos] : alt).ToString()));
                }
            }
            Extract("s", new[] {"chr1", "chr2"}, reads.ToArray());
            Calling.Annotate(new AnnotateParams
            {
                GenomeFasta = F("g.fa"), TmpFolder = dir, GenomeAnnotation = F("g.gtf"), File = F("s.pos"),
                ProteinsOut = F("p.fa"), VariantsOut = F("v.txt"), TranscriptsOut = F("t.txt"), MinTotalDepth = 5,
                MinAltDepth = 3, MinAltFrequency = 0.2
            });
            // chr1:100 lies outside every exon, so it is intergenic. At 1007, codon 3 GAA becomes
            // GGA, E to G. On chr2 the minus strand reads ATG AAA GAA TAG. Position 101 falls in
            // codon 4, where TAG becomes TGG (stop to W). Position 110 falls in codon 1, where ATG
            // becomes ACG (M to T).
            Assert.Equal(new[]
            {
                "Id\tChromosome\tPosition\tRef\tAlt\tType\tAnnotation\ts ref depth\ts alt depth",
                "r0\tchr1\t100\tA\tG\tSnp\tIntergenic\t2\t8",
                "r1\tchr1\t1007\tA\tG\tSnp\tNonSynonymous:G1/T1/P1:E3G\t2\t8",
                "r2\tchr2\t101\tT\tC\tSnp\tNonSynonymous:G2/T2/P2:*4W\t2\t8",
                "r3\tchr2\t110\tA\tG\tSnp\tTranslationStartSite:G2/T2/P2:M1T\t2\t8"
            }, File.ReadAllLines(F("v.txt")));
            // Each protein header lists the variants on it, and the sequence is the reference
            // translation.
            Assert.Equal(new[] {">P1\tr1:Snp:NonSynonymous:E3G", "MKE", ">P2\tr2:Snp:NonSynonymous:*4W;r3:Snp:TranslationStartSite:M1T", "MKE*"},
                File.ReadAllLines(F("p.fa")));
        }

        /// <summary>
        /// 130 letters give lines of 60, 60 and 10, and an empty sequence still gives one empty
        /// line.
        /// </summary>
        [Theory]
        [InlineData(130, new[] {60, 60, 10})]
        [InlineData(120, new[] {60, 60})]
        [InlineData(0, new[] {0})]
        public void WriteBreaksTheSequenceInLinesOf60(int length, int[] lines)
        {
            using (StreamWriter s = new StreamWriter(F("x.fa")))
            {
                Calling.Write(s, "p", "m", new string('A', length).ToCharArray());
            }
            string[] written = File.ReadAllLines(F("x.fa"));
            Assert.Equal(">p\tm", written[0]);
            Assert.Equal(lines, written.Skip(1).Select(l => l.Length));
        }

        [Theory]
        [InlineData(true, 80)]
        [InlineData(false, 80)]
        [InlineData(false, 1000)]
        public void SortOrdersRecordsInOneOrSeveralChunks(bool byCoordinate, int memory)
        {
            // Six records out of order, one of them unmapped with reference -1 and flag 4. The
            // names r0 to r5 give the order a sort by name should produce.
            WriteBam(F("in.bam"), new[] {"chr1", "chr2"}, Rec("r5", -1, -1, 4, 0, "1M", "A"), Rec("r3", 1, 50, 0, 60, "1M", "A"), Rec("r0", 1, 10, 0, 60, "1M", "A"),
                Rec("r4", 0, 20, 0, 60, "1M", "A"), Rec("r1", 0, 300, 0, 60, "1M", "A"), Rec("r2", 0, 100, 0, 60, "1M", "A"));
            using (BgzfStream input = new BgzfStream(File.OpenRead(F("in.bam")), CompressionMode.Decompress))
            using (BgzfStreamSeq output = new BgzfStreamSeq(F("out"), FileMode.Create, FileAccess.Write, FileShare.None, 65536, 65536))
            {
                // Reading the header leaves input at the first record, where SortImpl starts.
                new Bam(input);
                // Temporary chunk files are named by F inside the test directory.
                Sort.SortImpl(input, output, memory, 1, !byCoordinate, byCoordinate, i => F("t" + i), null, null, null);
            }
            using (BgzfStream output = new BgzfStream(File.OpenRead(F("out")), CompressionMode.Decompress))
            {
                // The sorted output starts with the record count as a 32-bit integer.
                Assert.Equal(6, new BinaryReader(output).ReadInt32());
                string[] order = RecordUtils.GetBlock(output).Select(b => new BamRecord(b))
                    .Select(r => r.RefId + ":" + r.Pos).ToArray();
                // By coordinate: reference, then position, with the unmapped record last. By name:
                // r0 to r5.
                Assert.Equal(byCoordinate
                    ? new[] {"0:20", "0:100", "0:300", "1:10", "1:50", "-1:-1"}
                    : new[] {"1:10", "0:300", "0:100", "1:50", "0:20", "-1:-1"}, order);
            }
            // No temporary chunk file may remain after the sort.
            Assert.Equal(new[] {"in.bam", "out"}, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void SortOfABamWithoutRecordsWritesCountZero()
        {
            WriteBam(F("in.bam"), new[] {"chr1"});
            using (BgzfStream input = new BgzfStream(File.OpenRead(F("in.bam")), CompressionMode.Decompress))
            using (BgzfStreamSeq output = new BgzfStreamSeq(F("out"), FileMode.Create, FileAccess.Write, FileShare.None, 65536, 65536))
            {
                new Bam(input);
                Sort.SortImpl(input, output, 80, 1, false, true, i => F("t" + i), null, null, null);
            }
            using (BinaryReader r = new BinaryReader(new BgzfStream(File.OpenRead(F("out")), CompressionMode.Decompress)))
            {
                // With no records, only the count is written, as 0.
                Assert.Equal(0, r.ReadInt32());
            }
        }
    }
}
