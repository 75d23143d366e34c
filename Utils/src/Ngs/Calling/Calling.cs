/*
 * Turns BAM alignments into compressed per-position pileup files, merges such files sample by
 * sample, and calls and annotates variants from the merged result. Extract streams reads into an
 * IPositions pileup and emits finished positions in order through a BGZF writer. While it does so
 * it fills one ChrInfo per chromosome with the offset of that chromosome's first record and its
 * record count, and writes them to a ".ind" index. Merge joins two position files per chromosome
 * by coordinate, concatenating their sample flag bits and payloads. Annotate seeks through a
 * position file by its ".ind" index, calls SNPs and indels per position, and classifies them
 * against GTF transcript clusters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using BaseLibS.Num;
using Utils.Ngs.Alignment;
using Utils.Parsing;
using Utils.Parsing.Bgzf;
using Utils.Parsing.Dna;
using Utils.Parsing.FastA;
using Utils.Parsing.GenomeRange.Feature;
using Utils.Parsing.GenomeRange.FeatureFormat;
using Utils.Parsing.GenomeRange.FeatureFormat.EnsembleAttributes;
using Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap;
using Utils.Parsing.Ngs;
using Utils.Parsing.Ngs.Positions;
using Utils.Parsing.Ngs.Sam;


namespace Utils.Ngs.Calling
{
	public static class Calling
	{
		#region Annotate

		/// <summary>
		/// Reads AnnotateParams from the XML parameter file, skipping whitespace nodes, and runs
		/// the parameter overload.
		/// </summary>
		public static void Annotate(string paramFile)
		{
			var p = new AnnotateParams();
			using (var r = XmlReader.Create(paramFile, new XmlReaderSettings { IgnoreWhitespace = true }))
				p.ReadXml(r);
			Annotate(p);
		}

		public static void Annotate(AnnotateParams parameters)
		{
			// The binary genome is cached in TmpFolder under the FASTA base name, e.g. "genome.fa"
			// becomes TmpFolder/genome.bin. It is built only when that file is missing, so an
			// existing .bin is reused as is.
			var genomeBin = Path.GetFileNameWithoutExtension(parameters.GenomeFasta) + ".bin";
			genomeBin = Path.Combine(parameters.TmpFolder, genomeBin);
			if (!File.Exists(genomeBin))
				using (var f = new StreamReader(new FileStream(parameters.GenomeFasta, FileMode.Open, FileAccess.Read)))
					using (var tw = new BinaryWriter(new FileStream(genomeBin, FileMode.Create, FileAccess.Write)))
						FastaBinary.FastaBinaryMaker(f, tw, Set.DnaN);

			// The GTF is parsed into a GenomeBioMap, which supplies per-chromosome transcript
			// clusters and the gene, transcript and protein lookups used by AnnotateCluster.
			GenomeBioMap map;
			using (var fs = new FileStream(parameters.GenomeAnnotation, FileMode.Open, FileAccess.Read, FileShare.Read))
				map = new GenomeBioMap(new Gtf().GetIEnumerable(fs));

			ChrInfos chrs;
			// The ".ind" companion holds each chromosome's name, virtual offset and record count;
			// the inner Annotate needs it to seek and to know how many records to read.
			using (var f = new StreamReader(new FileStream(parameters.File + ".ind", FileMode.Open, FileAccess.Read)))
				chrs = new ChrInfos(f);

			// The BGZF stream is passed down along with the reader over it, because seeking to a
			// chromosome's virtual offset needs the stream itself.
			using (var bgzf = new BgzfStream(new FileStream(parameters.File, FileMode.Open, FileAccess.Read),
				CompressionMode.Decompress, CompressionLevel.Optimal, false, 65536))
			{
				using (var br = new BinaryReader(bgzf, Encoding.UTF8))
				{

					string[] fns;
					// The header gives one sample name per merged input; their count fixes the
					// samples per record and the columns of the variant header.
					PositionFileUtils.ReadHeader(br, out fns);

					using (var proteinsSw = new StreamWriter(new FileStream(parameters.ProteinsOut, FileMode.Create, FileAccess.Write)))
					{
						using (var variantSw = new StreamWriter(new FileStream(parameters.VariantsOut, FileMode.Create, FileAccess.Write)))
						{
							using (var transcriptsSw = new StreamWriter(new FileStream(parameters.TranscriptsOut, FileMode.Create, FileAccess.Write)))
							{
								using (var genomeBr = new BinaryReader(new FileStream(genomeBin, FileMode.Open, FileAccess.Read)))
								{
									var genome = new FastaBinary(genomeBr);
									Annotate(fns, bgzf, br, chrs, map, genome, proteinsSw, transcriptsSw, variantSw, parameters.MinTotalDepth, parameters.MinAltDepth, parameters.MinAltFrequency);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks the chromosomes in index order, reading chr.Count records for each and keeping a
		/// cursor i over that chromosome's transcript clusters, which only moves forward. Variants
		/// before the current cluster are written at once as intergenic. Variants inside it are
		/// annotated against the loaded transcripts and buffered until the cluster is passed, then
		/// written by WriteCluster together with its transcripts and proteins. rec numbers variants
		/// across the whole output, so ids run r0, r1, r2 and so on in the order they are written.
		/// </summary>
		public static void Annotate(string[] fileNames, BgzfStream positionBgzf, BinaryReader positionBr, ChrInfos chrs,
			GenomeBioMap map, FastaBinary fasta,
			StreamWriter proteinFastaOut, StreamWriter transcriptsOut, StreamWriter variantsOut, int minTotalDepth,
			int minAltDepth, double minAltFrequency)
		{
			var rec = 0;

			variantsOut.WriteLine(Variant.ToHeader(fileNames));

			var vs = new List<Variant>();
			var intergenicVariants = new List<Variant>();
			var transcripts = new List<CodingSequenceContainer>();
			var proteins = new List<ProteinCodingSequenceContainer>();

			foreach (var chr in chrs.Chrs)
			{
				// i is the index of the current cluster; clusters before it have already been
				// flushed and dropped.
				var i = 0;
				BitArrayX chrSeq;
				Chromosome transcriptsMap;
				// A chromosome missing from the genome or from the annotation is skipped without
				// reading its records; the seek below makes that possible.
				if (((chrSeq = fasta[chr.ChrName]) == null) || !map.Chromosomes.TryGetValue(chr.ChrName, out transcriptsMap))
					continue;

				// The seek is needed because skipped chromosomes leave their records unread in the
				// stream.
				positionBgzf.Seek(new Offset(chr.Offset));
				// The first cluster's transcripts are loaded before any record is read, so
				// positions that fall inside it can be annotated.
				if (transcriptsMap.TranscriptsClusters.Length != 0)
					AnnotateCluster(transcripts, proteins, chrSeq, map, transcriptsMap, transcriptsMap.TranscriptsClusters[0]);

				for (var j = 0; j < chr.Count; j++)
				{
					// Every record is read, callable or not, because reading is what moves the
					// stream on to the next record.
					var p = new PositionRecord(positionBr,
						readPosition: br => new SpileupPosition(br),
						sampleCount: fileNames.Length);
					// IsCallable replaces the contents of vs with this position's variants. When
					// it returns false, vs may still hold the previous position's variants, but
					// they are skipped here.
					if (!IsCallable(p, vs, chrSeq, p.Coordinate, chr.ChrName, minTotalDepth, minAltDepth, minAltFrequency))
						continue;

					// Passes every cluster whose rightmost transcript end, GeneTranscriptEnds at
					// IndexRightMax, lies before the position. Each passed cluster is flushed and
					// the next one is loaded. For example, a cluster ending at 5000 is written out
					// when a position at 5200 arrives.
					while (i != transcriptsMap.TranscriptsClusters.Length
							&& p.Coordinate > transcriptsMap.GeneTranscriptEnds[transcriptsMap.TranscriptsClusters[i].IndexRightMax])
					{
						WriteCluster(variantsOut, proteinsStreamWriter: proteinFastaOut,
							transcriptsStreamWriter: transcriptsOut, variants: intergenicVariants,
							transcripts: transcripts, proteins: proteins, rec: ref rec);

						if (++i != transcriptsMap.TranscriptsClusters.Length)
							AnnotateCluster(transcripts, proteins, chrSeq, map, transcriptsMap,
								transcriptsMap.TranscriptsClusters[i]);
					}

					// The position lies outside every cluster either when all clusters are used up
					// or when it is before the first gene start of the current cluster. Such
					// variants get an id and an Intergenic annotation and are written straight
					// away.
					if (i == transcriptsMap.TranscriptsClusters.Length || p.Coordinate < transcriptsMap.GeneTranscriptStarts[transcriptsMap.TranscriptsClusters[i].From])
					{
						foreach (var v in vs)
						{
							v.Id.Append($"r{rec++}");
							v.Annotations.Add(new VariantAnnotation(VariantClass.Intergenic));
							variantsOut.WriteLine(v.ToString());
						}
					}
					else
					{
						// Inside a cluster the variants wait in this buffer until WriteCluster
						// runs, either when the cluster is passed or when the chromosome ends.
						intergenicVariants.AddRange(vs);

						foreach (var t in proteins)
						{
							// Only containers whose exon span covers the position take part; the
							// span is treated as half-open, [ExonStart, ExonEnd).
							if (t.ExonStart > p.Coordinate || t.ExonEnd <= p.Coordinate)
								continue;

							foreach (var v in vs)
							{
								var a = AnnotateProteinCodingMutation(v, t);
								if (a.VarClass == VariantClass.None)
									continue;

								// A variant gets one annotation for each transcript it hits, and
								// the transcript also records the variant, so both output files
								// list the hit.
								v.Annotations.Add(new VariantAnnotation(a.VarClass, new TranscriptHit(t.Transcript.GeneId,
									t.Transcript.TranscriptId, new ProteinChange(t.Transcript.ProteinId, a.AaChange))));

								t.Transcript.Variants.Add(new TranscriptVariant(v.Id, v.VarType, a));
							}
						}

						foreach (var t in transcripts)
						{
							if (t.ExonStart > p.Coordinate || t.ExonEnd <= p.Coordinate)
								continue;

							foreach (var v in vs)
							{
								var cc = AnnotateCodingMutation(v, t);
								if (cc == VariantClass.None)
									continue;

								v.Annotations.Add(new VariantAnnotation(cc, new TranscriptHit(t.Transcript.GeneId, t.Transcript.TranscriptId, null)));

								t.Transcript.Variants.Add(new TranscriptVariant(v.Id, v.VarType, new TranscriptAnnotation(cc, null)));
							}
						}
					}
				}

				// Flushes whatever the last loaded cluster collected once the chromosome's records
				// are used up.
				WriteCluster(variantsOut, proteinFastaOut, transcriptsOut, intergenicVariants, transcripts, proteins, ref rec);
			}
		}

		/// <summary>
		/// Gives the buffered variants ids in order and writes them. It then writes a FASTA record
		/// and a transcript line for each protein-coding container, and a transcript line for each
		/// non-coding one. All three lists are cleared so the next cluster starts empty.
		/// </summary>
		private static void WriteCluster(StreamWriter variantStreamWriter, StreamWriter proteinsStreamWriter,
			StreamWriter transcriptsStreamWriter, List<Variant> variants, List<CodingSequenceContainer> transcripts,
			List<ProteinCodingSequenceContainer> proteins, ref int rec)
		{
			foreach (var v in variants)
			{
				v.Id.Append($"r{rec++}");
				variantStreamWriter.WriteLine(v.ToString());
			}
			variants.Clear();

			foreach (var t in proteins)
			{
				t.ToString(proteinsStreamWriter);
				transcriptsStreamWriter.WriteLine(t.Transcript.ToString());
			}
			proteins.Clear();

			foreach (var t in transcripts)
				transcriptsStreamWriter.WriteLine(t.Transcript.ToString());
			transcripts.Clear();
		}


		/// <summary>
		/// Loads the genes with index in [From, To) of the cluster. Each gene's genomic span is
		/// sliced once and shared by all its transcripts. Transcripts tagged with an unfinished CDS
		/// or mRNA start or end are dropped. A protein-coding transcript gives one container per
		/// protein id; any other transcript gives one CodingSequenceContainer with an empty protein
		/// id.
		/// </summary>
		private static void AnnotateCluster(List<CodingSequenceContainer> transcripts,
			List<ProteinCodingSequenceContainer> proteins, BitArrayX chrSeq,
			GenomeBioMap annotation, Chromosome chr, Cluster transcriptCluster)
		{
			for (var j = transcriptCluster.From; j < transcriptCluster.To; j++)
			{
				var geneId = chr.GeneIds[j];
				var gene = annotation.Genes[geneId];
				// The slice starts at TranscriptStart and spans TranscriptEnd minus
				// TranscriptStart bases; start 1000 and end 1500 give the 500 bases 1000..1499.
				var transcriptSequence = chrSeq[gene.TranscriptStart, gene.TranscriptEnd - gene.TranscriptStart].ToArray();

				foreach (var transcriptId in gene.TranscriptIds)
				{
					var transcript = annotation.Transcripts[transcriptId];
					bool ok = true;
					foreach (var tag in transcript.Tags)
					{
						switch (tag)
						{
							case TagEnum.CdsEndNf:
							case TagEnum.CdsStartNf:
							case TagEnum.MRnaEndNf:
							case TagEnum.MRnaStartNf:
							{
								ok = false;
								break;
							}
						}
						// The break inside the switch only leaves the switch, so this check is
						// what ends the tag loop after the first disqualifying tag.
						if (ok == false)
							break;
					}
					if (ok == false)
						continue;
					if (transcript.ProteinIds.Length != 0)
					{
						foreach (var proteinId in transcript.ProteinIds)
						{
							var protein = annotation.Proteins[proteinId];

							proteins.Add(new ProteinCodingSequenceContainer(
									new TranscriptRecord(transcriptId, proteinId, geneId, gene.Name, gene.GeneSource,
										gene.Orientation, gene.BioType, transcript.BioType, transcript.Tags),
									transcriptSequence, transcript.Exons, protein.Start, protein.End, gene.TranscriptStart));
						}
					}
					else
					{
						transcripts.Add(new CodingSequenceContainer(
								new TranscriptRecord(transcriptId, "", geneId, gene.Name, gene.GeneSource, gene.Orientation,
									gene.BioType, transcript.BioType, transcript.Tags),
								transcriptSequence, transcript.Exons, gene.TranscriptStart));
					}
				}
			}
		}


		/// <summary>
		/// Gathers per-sample counts into three maps: base to counts, inserted string to counts,
		/// and deletion length to counts, each holding one count per sample. tds is each sample's
		/// total from base observations only. Samples with tds at least minTotalDepth are valid. An
		/// allele other than the reference becomes one Variant when any valid sample reaches both
		/// minAltDepth and minAltFreq; the break stops it being added twice. Returns whether any
		/// variant was added.
		/// </summary>
		private static bool IsCallable(PositionRecord ps, List<Variant> vs, BitArrayX chrSeq,
			int position, string chrName, int minTotalDepth, int minAltDepth, double minAltFreq)
		{
			var refBase = chrSeq[position];
			// Positions where the reference is 'N' are never called.
			if (refBase == 'N')
				return false;

			var isVariant = false;
			ushort[] ds;
			var tds = new int[ps.MultiPosition.Length];

			Element<char>[] ebs;
			Element<string>[] eis;
			Element<ushort>[] eds;

			var nsbs = new Dictionary<char, ushort[]>();
			var nsis = new Dictionary<string, ushort[]>();
			var nsds = new Dictionary<ushort, ushort[]>();

			for (var i = 0; i < ps.MultiPosition.Length; i++)
			{
				// A null entry is a sample with no data here, so all its counts stay zero.
				if (ps.MultiPosition[i] == null)
					continue;
				ps.MultiPosition[i].Get(out ebs, out eis, out eds);

				foreach (var e in ebs)
				{
					if (!nsbs.TryGetValue(e.Value, out ds))
					{
						ds = new ushort[ps.MultiPosition.Length];
						nsbs.Add(e.Value, ds);
					}
					tds[i] += e.Count;
					ds[i] = e.Count;
				}
				foreach (var e in eis)
				{
					if (!nsis.TryGetValue(e.Value, out ds))
					{
						ds = new ushort[ps.MultiPosition.Length];
						nsis.Add(e.Value, ds);
					}
					ds[i] = e.Count;
				}
				foreach (var e in eds)
				{
					if (!nsds.TryGetValue(e.Value, out ds))
					{
						ds = new ushort[ps.MultiPosition.Length];
						nsds.Add(e.Value, ds);
					}
					ds[i] = e.Count;
				}
			}

			var valids = new List<int>();
			for (var i = 0; i < tds.Length; i++)
				if (tds[i] >= minTotalDepth)
					valids.Add(i);
			// When no sample is deep enough, vs is left as it was and false is returned, which
			// makes the caller skip the position.
			if (valids.Count == 0)
				return false;

			vs.Clear();

			// These are the reference base's counts per sample, shared as reference depth by every
			// SNP at this position; if no read showed the reference base they are all zero.
			if (!nsbs.TryGetValue(refBase, out ds))
				ds = new ushort[ps.MultiPosition.Length];

			foreach (var nssbs in nsbs)
			{
				if (nssbs.Key == refBase)
					continue;
				foreach (var i in valids)
				{
					// With tds 20, alt count 5, minAltDepth 3 and minAltFreq 0.2, the ratio is
					// 0.25, so the sample passes. Writing the test as a negated >= also rejects
					// NaN, which occurs when tds is 0 and minTotalDepth is 0.
					if (nssbs.Value[i] < minAltDepth || !((double)nssbs.Value[i] / tds[i] >= minAltFreq))
						continue;

					vs.Add(new Variant(new StringBuilder(), chrName, position, refBase.ToString(), nssbs.Key.ToString(),
						VariantType.Snp, new List<VariantAnnotation>(), ds, nssbs.Value));
					isVariant = true;

					break;
				}
			}

			foreach (var nssis in nsis)
				foreach (var i in valids)
				{
					if (nssis.Value[i] < minAltDepth || !((double)nssis.Value[i] / tds[i] >= minAltFreq))
						continue;

					// For an indel, each sample's reference depth is its base total minus its
					// indel count; for example 30 minus 4 gives 26.
					var nds = new ushort[ps.MultiPosition.Length];
					for (var k = 0; k < ps.MultiPosition.Length; k++)
						nds[k] = (ushort)(tds[k] - nssis.Value[k]);

					vs.Add(new Variant(new StringBuilder(), chrName, position, refBase.ToString(), nssis.Key,
						VariantType.Ins, new List<VariantAnnotation>(), nds, nssis.Value));
					isVariant = true;
					break;
				}
			foreach (var nssds in nsds)
				foreach (var i in valids)
				{
					if (nssds.Value[i] < minAltDepth || !((double)nssds.Value[i] / tds[i] >= minAltFreq))
						continue;

					var nds = new ushort[ps.MultiPosition.Length];
					for (var k = 0; k < ps.MultiPosition.Length; k++)
						nds[k] = (ushort)(tds[k] - nssds.Value[k]);

					// A deletion is written VCF-style: the reference is the anchor base followed
					// by the deleted bases from the genome, and the alt is the anchor alone. At
					// position 100 with anchor 'A', key 2 and following bases "CG", ref is "ACG"
					// and alt is "A".
					var seq = new char[nssds.Key + 1];
					seq[0] = refBase;
					var idx = 1;
					foreach (var b in chrSeq[position + 1, (long)nssds.Key])
						seq[idx++] = b;

					vs.Add(new Variant(new StringBuilder(), chrName, position, new string(seq), refBase.ToString(),
						VariantType.Del, new List<VariantAnnotation>(), nds, nssds.Value));
					isVariant = true;
					break;
				}

			return isVariant;
		}

		/// <summary>
		/// Finds the first exon whose End is not before the position, which assumes the exons are
		/// in ascending order. Past the last exon the result is None; inside an exon it is RNA.
		/// Within two bases before the exon start it is Flank3; within two bases after the previous
		/// exon's end it is Flank5; otherwise it is Intron. For exon [100,200] and position 98, 100
		/// - 98 = 2 is less than 3, so the result is Flank3.
		/// </summary>
		private static VariantClass AnnotateCodingMutation(Variant v, CodingSequenceContainer p)
		{
			var exonCount = 0;
			while ((exonCount != p.Exons.Length) && (p.Exons[exonCount].End < v.Pos))
				exonCount++;

			if (exonCount == p.Exons.Length)
				return VariantClass.None;

			if (v.Pos >= p.Exons[exonCount].Start)
				return VariantClass.RNA;

			if (p.Exons[exonCount].Start - v.Pos < 3)
				return VariantClass.Flank3;

			if ((exonCount != 0) && (v.Pos - p.Exons[exonCount - 1].End < 3))
				return VariantClass.Flank5;

			return VariantClass.Intron;

		}


		/// <summary>
		/// Finds the exon holding or following the position and sums the intron gaps before exons
		/// that start after CdsStart, so that Pos - CdsStart - intronSumLen is an offset into the
		/// spliced CDS. The loop has no array bound, so it relies on the caller's ExonStart/ExonEnd
		/// check. For exons [100,150] and [200,260], CdsStart 120 and Pos 210, the gap is 50 and
		/// the offset is 40.
		/// </summary>
		private static TranscriptAnnotation AnnotateProteinCodingMutation(Variant v, ProteinCodingSequenceContainer p)
		{
			var exonCount = 0;
			var intronSumLen = 0U;
			while (p.Exons[exonCount].End < v.Pos)
			{
				if (p.Exons[exonCount].Start > p.CdsStart)
					intronSumLen += p.Exons[exonCount].Start - p.Exons[exonCount - 1].End;
				exonCount++;
			}
			if (p.Exons[exonCount].Start > p.CdsStart)
				intronSumLen += p.Exons[exonCount].Start - p.Exons[exonCount - 1].End;


			// Only the three types IsCallable produces are handled; any other type throws.
			switch (v.VarType)
			{
				case VariantType.Snp:
					return SnpAnnotation(v, p, exonCount, intronSumLen);
				case VariantType.Del:
					return DelAnnotation(v, p, exonCount, intronSumLen);
				case VariantType.Ins:
					return InsAnnotation(v, p, exonCount, intronSumLen);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// On the forward strand, positions before the exon are flanking or intronic. Otherwise the
		/// result is UTR5 before CdsStart, TranslationStopSite in [CdsEnd, CdsEnd+3) and UTR3
		/// beyond that. Anything else is a coding position: the codon starts at posInSeq/3*3 and
		/// the changed base sits at posInSeq%3. For offset 40, the codon is CDS bases 39..41, the
		/// middle base changes, and the amino-acid index is 13.
		/// </summary>
		private static TranscriptAnnotation SnpAnnotation(Variant v, ProteinCodingSequenceContainer p, int exonCount, uint intronSumLen)
		{
			if (p.Transcript.Orient)
			{
				if (v.Pos < p.Exons[exonCount].Start)
				{
					if (p.Exons[exonCount].Start - v.Pos < 3)
						return new TranscriptAnnotation(VariantClass.Flank3);

					if ((exonCount != 0) && (v.Pos - p.Exons[exonCount - 1].End < 3))
						return new TranscriptAnnotation(VariantClass.Flank5);

					return new TranscriptAnnotation(VariantClass.Intron);
				}

				if (p.CdsStart > v.Pos)
					return new TranscriptAnnotation(VariantClass.UTR5);

				if (v.Pos >= p.CdsEnd + 3)
					return new TranscriptAnnotation(VariantClass.UTR3);

				if (v.Pos >= p.CdsEnd)
					return new TranscriptAnnotation(VariantClass.TranslationStopSite);

				var posInSeq = (int)(v.Pos - p.CdsStart - intronSumLen);

				var cds = new char[3];
				Array.Copy(p.CdsSequence, posInSeq / 3 * 3, cds, 0, 3);
				var o = Aa.Codon2Aa[new string(cds)];

				cds[posInSeq % 3] = v.Alt[0];
				var n = Aa.Codon2Aa[new string(cds)];
				// Any change within the first codon is reported as TranslationStartSite at
				// amino-acid index 0, whether or not the amino acid changes.
				if (posInSeq < 3)
					return new TranscriptAnnotation(VariantClass.TranslationStartSite, new AaChange(0, o.ToString(), n.ToString()));

				if (o != n)
					return n == '*'
						? new TranscriptAnnotation(VariantClass.NonSense, new AaChange(posInSeq / 3, o.ToString(), n.ToString()))
						: new TranscriptAnnotation(VariantClass.NonSynonymous, new AaChange(posInSeq / 3, o.ToString(), n.ToString()));

				return new TranscriptAnnotation(VariantClass.Synonymous);
			}
			else
			{
				if (v.Pos < p.Exons[exonCount].Start)
				{
					if (p.Exons[exonCount].Start - v.Pos < 3)
						return new TranscriptAnnotation(VariantClass.Flank5);

					if ((exonCount != 0) && (v.Pos - p.Exons[exonCount - 1].End < 3))
						return new TranscriptAnnotation(VariantClass.Flank3);

					return new TranscriptAnnotation(VariantClass.Intron);
				}

				if (p.CdsStart - v.Pos > 3)
					return new TranscriptAnnotation(VariantClass.UTR3);

				if (p.CdsStart > v.Pos)
					return new TranscriptAnnotation(VariantClass.TranslationStopSite);

				if (v.Pos >= p.CdsEnd)
					return new TranscriptAnnotation(VariantClass.UTR5);


				var posInSeq = (int)(v.Pos - p.CdsStart - intronSumLen);

				var cds = new char[3];
				Array.Copy(p.CdsSequence, posInSeq / 3 * 3, cds, 0, 3);
				var o = Aa.Codon2AaRevComp[new string(cds)];

				cds[posInSeq % 3] = v.Alt[0];
				var n = Aa.Codon2AaRevComp[new string(cds)];
				if (p.CdsSequence.Length - posInSeq <= 3)
					return new TranscriptAnnotation(VariantClass.TranslationStartSite, new AaChange(0, o.ToString(), n.ToString()));

				if (o != n)
					return n == '*'
						? new TranscriptAnnotation(VariantClass.NonSense,
							new AaChange((p.CdsSequence.Length - posInSeq - 1) / 3, o.ToString(), n.ToString()))
						: new TranscriptAnnotation(VariantClass.NonSynonymous,
							new AaChange((p.CdsSequence.Length - posInSeq - 1) / 3, o.ToString(), n.ToString()));

				return new TranscriptAnnotation(VariantClass.Synonymous);

			}
		}

		/// <summary>
		/// On the forward strand, r is the distance from the deletion anchor to the exon start.
		/// When r is more than 1, the deletion begins upstream of the exon: for exon start 110, Pos
		/// 100 and Ref length 9, r - 9 = 1, so the result is Flank3. Other deletions are tested for
		/// Flank5, UTR5 and UTR3 in turn, and anything left, as well as every reverse-strand
		/// deletion, is returned as Synonymous.
		/// </summary>
		private static TranscriptAnnotation DelAnnotation(Variant v, ProteinCodingSequenceContainer p, int exonCount,
			uint intronSumLen)
		{
			if (p.Transcript.Orient)
			{
				var r = (int)(p.Exons[exonCount].Start - v.Pos);
				if (r > 1)
				{
					if (r - v.Ref.Length < 2)
						return new TranscriptAnnotation(VariantClass.Flank3);

					if ((exonCount != 0) && (v.Pos - p.Exons[exonCount - 1].End == 1))
						return new TranscriptAnnotation(VariantClass.Flank5);

					return new TranscriptAnnotation(VariantClass.Intron);
				}

				if (p.Exons[exonCount].End - v.Pos - v.Ref.Length < -1)
					return new TranscriptAnnotation(VariantClass.Flank5);

				if (p.CdsStart - v.Pos - v.Ref.Length >= 0)
					return new TranscriptAnnotation(VariantClass.UTR5);

				if (v.Pos > p.CdsEnd + 3)
					return new TranscriptAnnotation(VariantClass.UTR3);

				return new TranscriptAnnotation(VariantClass.Synonymous);

			}
			else
			{
				return new TranscriptAnnotation(VariantClass.Synonymous);
			}
		}

		/// <summary>
		/// Returns Synonymous with no amino-acid change for every insertion, whatever its position.
		/// </summary>
		private static TranscriptAnnotation InsAnnotation(Variant v, ProteinCodingSequenceContainer p, int exonCount,
			uint intronSumLen)
		{
			return new TranscriptAnnotation(VariantClass.Synonymous);
		}


		/// <summary>
		/// Writes a FASTA record with header "&gt;name&lt;TAB&gt;mut" and the sequence in lines of
		/// 60. A 130-character sequence gives lines of 60, 60 and 10; a 120-character one gives two
		/// lines of 60; an empty one gives one blank line.
		/// </summary>
		public static void Write(StreamWriter s, string name, string mut, char[] seq)
		{
			s.WriteLine(">" + name + '\t' + mut);

			var i = 0;
			while (seq.Length - i > 60)
			{
				s.WriteLine(seq, i, 60);
				i += 60;
			}
			s.WriteLine(seq, i, seq.Length - i);
		}
		#endregion

		#region Extract

		/// <summary>
		/// Reads ExtractParams from the XML parameter file and runs the parameter overload.
		/// </summary>
		public static void Extract(string paramFile)
		{
			var p = new ExtractParams();
			using (var r = XmlReader.Create(paramFile, new XmlReaderSettings { IgnoreWhitespace = true }))
				p.ReadXml(r);
			Extract(p);
		}

		public static void Extract(ExtractParams parameters)
		{
			// One summary per input is created up front, so each worker thread writes only to its
			// own element and no locking is needed.
			var allSummary = new ExtractSummaries
			{
				Summaries = new ExtractSummary[parameters.FilesIn.Length]
			};

			for (var i = 0; i < parameters.FilesIn.Length; i++)
				allSummary.Summaries[i] = new ExtractSummary { File = parameters.FilesIn[i] };


			var td = new BaseLibS.Util.ThreadDistributor(parameters.Threads, parameters.FilesIn.Length, i =>
			{
				Extract(parameters.FilesIn[i], parameters.FilesOut[i], parameters.MinBaseQuality,
					parameters.MinAlignmentQuality, parameters.ParseAsSingleEndReads, allSummary.Summaries[i]);
			});

			td.Start();

			// The summaries are written after Start returns, as indented UTF-8 XML.
			using (var xw = new XmlTextWriter(parameters.SummaryOut, Encoding.UTF8)
			{
				Formatting = Formatting.Indented,
				Indentation = 4
			})
			{
				xw.WriteStartDocument();
				allSummary.WriteXml(xw);
				xw.WriteEndDocument();
			}
		}

		/// <summary>
		/// Builds an array indexed by reference id, sized to the largest id plus one; the 0 added
		/// to the keys makes an empty map give a length of 1. For ids {0, 1, 5} the length is 6,
		/// and indexes 2 to 4 stay null.
		/// </summary>
		private static string[] GetChrNames(Dictionary<int, string> id2RefName)
		{
			var chrNames = new string[Math.Max(id2RefName.Keys.Concat(new[] { 0 }).Max() + 1, 0)];
			foreach (var p in id2RefName)
				chrNames[p.Key] = p.Value;

			return chrNames;
		}

		/// <summary>
		/// Converts one BAM file into a position file with a single sample named after the input
		/// file. The ChrInfo entries are filled in lazily while PositionFileUtils.Write consumes
		/// the iterator, so the ".ind" index can only be written after that enumeration has
		/// finished and the output streams are closed.
		/// </summary>
		private static void Extract(string fileIn, string fileOut, byte minBaseQuality, byte minAlignmentQuality,
			bool parseAsSingleEndReads, ExtractSummary es)
		{
			ChrInfo[] infos;
			using (var fs = new FileStream(fileIn, FileMode.Open, FileAccess.Read))
			{
				using (var bgzfIn = new BgzfStream(fs, CompressionMode.Decompress, CompressionLevel.Optimal, false, 65536))
				{
					using (var bam = new Bam(bgzfIn))
					{
						using (
							var bgzfOut = new BgzfStream(new FileStream(fileOut, FileMode.Create, FileAccess.Write), CompressionMode.Compress, CompressionLevel.Fastest, false, 65536)
							)
						{
							using (var bw = new BinaryWriter(bgzfOut, Encoding.UTF8))
							{
								var refNames = GetChrNames(bam.Head.Id2RefName);
								infos = new ChrInfo[refNames.Length];
								for (var i = 0; i < infos.Length; i++)
									infos[i] = new ChrInfo(refNames[i], 0, 0);

								// getOffset reads the writer's current virtual offset. The
								// iterator calls it only after yielding the previous chromosome's
								// records, so each chromosome's Offset points at its own first
								// record.
								PositionFileUtils.Write(bw, new[] { Path.GetFileNameWithoutExtension(fileIn) },
									parseAsSingleEndReads
										? Extract(
											bam.GetAlignmentSe(
												b =>
													new BamPileupRecord(b)
											, false), es,
											new SpileupPositions(), minBaseQuality, minAlignmentQuality, infos, () => bgzfOut.Offset.Compact)
										: Extract(
											bam.GetAlignment(
												b =>
													new BamPileupRecord(b)
											, false), es,
											new SpileupPositions(), minBaseQuality, minAlignmentQuality, infos, () => bgzfOut.Offset.Compact));
							}
						}
					}
				}
			}

			using (var fs = new StreamWriter(new FileStream(fileOut + ".ind", FileMode.Create, FileAccess.Write)))
			{
				var index = new ChrInfos(infos);
				index.Write(fs);
			}
		}

		/// <summary>
		/// Builds the pileup over reads sorted by coordinate. Positions below the current read's
		/// start cannot be covered by any later read, so they are emitted in order and removed as
		/// it advances. On a chromosome change, or at the end, the rest is emitted sorted by
		/// coordinate. Unmapped reads (RefId -1) are skipped. Reads below minAlignmentQuality still
		/// count in AllReads and still cause earlier positions to be flushed; only AcceptedReads
		/// excludes them.
		/// </summary>
		public static IEnumerable<PositionRecord> Extract(IEnumerable<BamPileupRecord> alignments, ExtractSummary es,
			IPositions ps, byte minBaseQuality, byte minAlignmentQuality, ChrInfo[] chrs, Func<long> getOffset)
		{
			using (var ae = alignments.GetEnumerator())
			{
				if (!ae.MoveNext())
					yield break;

				var prevPos = ae.Current.Pos;
				var prevRefNameId = ae.Current.RefId;
				var curChr = chrs[ae.Current.RefId];
				curChr.Offset = getOffset();

				do
				{
					// In a do-while, continue goes to the MoveNext condition, so skipped reads
					// still advance the enumerator.
					if (ae.Current.RefId == -1)
						continue;

					es.AllReads++;
					if (ae.Current.RefId != prevRefNameId)
					{
						foreach (var p in ps.OrderBy(x => x.Key))
						{
							curChr.Count++;
							yield return new PositionRecord(prevRefNameId, p.Key, p.Value);
						}

						ps.Clear();
						prevPos = ae.Current.Pos;
						prevRefNameId = ae.Current.RefId;
						curChr = chrs[ae.Current.RefId];
						curChr.Offset = getOffset();
					}
					else
					{
						while (prevPos < ae.Current.Pos)
						{
							IPosition p;

							if ((p = ps[prevPos]) == null)
							{
								prevPos++;
								continue;
							}

							Element<string>[] eis;
							p.Get(out eis);

							ps.Remove(prevPos);
							curChr.Count++;
							yield return new PositionRecord(prevRefNameId, prevPos, p);

							prevPos++;
						}
					}

					if (ae.Current.Mapq < minAlignmentQuality)
						continue;

					AddRead(ae.Current, ps, minBaseQuality);
					es.AcceptedReads++;
				} while (ae.MoveNext());

				foreach (var p in ps.OrderBy(x => x.Key))
				{
					curChr.Count++;
					yield return new PositionRecord(prevRefNameId, p.Key, p.Value);
				}
			}
		}

		/// <summary>
		/// Works like the single-read overload but over pairs, keyed on the left mate. Both mates
		/// must reach minAlignmentQuality. When the left mate ends before the right one starts,
		/// both are added whole. When they overlap, the right mate is added only from the left
		/// mate's reference end onward, so overlapping bases count once.
		/// </summary>
		public static IEnumerable<PositionRecord> Extract(IEnumerable<Alignment<BamPileupRecord>> alignments, ExtractSummary es,
			IPositions ps, byte minBaseQuality, byte minAlignmentQuality, ChrInfo[] chrs, Func<long> getOffset)
		{
			using (var ae = alignments.GetEnumerator())
			{
				if (!ae.MoveNext())
					yield break;

				var prevPos = ae.Current.SeqL.Pos;
				var prevRefNameId = ae.Current.SeqL.RefId;

				var curChr = chrs[ae.Current.SeqL.RefId];
				curChr.Offset = getOffset();

				do
				{
					if (ae.Current.SeqL.RefId == -1)
						continue;

					es.AllReads++;
					if (ae.Current.SeqL.RefId != prevRefNameId)
					{
						foreach (var p in ps.OrderBy(x => x.Key))
						{
							curChr.Count++;
							yield return new PositionRecord(prevRefNameId, p.Key, p.Value);
						}

						ps.Clear();
						prevPos = ae.Current.SeqL.Pos;
						prevRefNameId = ae.Current.SeqL.RefId;
						curChr = chrs[ae.Current.SeqL.RefId];
						curChr.Offset = getOffset();
					}
					else
					{
						while (prevPos < ae.Current.SeqL.Pos)
						{
							IPosition p;

							if ((p = ps[prevPos]) == null)
							{
								prevPos++;
								continue;
							}

							ps.Remove(prevPos);
							curChr.Count++;
							yield return new PositionRecord(prevRefNameId, prevPos, p);

							prevPos++;
						}
					}

					if (ae.Current.IsPairedEnd)
					{
						if (Math.Min(ae.Current.SeqL.Mapq, ae.Current.SeqR.Mapq) < minAlignmentQuality)
							continue;

						if (ae.Current.SeqL.PosEnd < ae.Current.SeqR.Pos)
						{
							AddRead(ae.Current.SeqL, ps, minBaseQuality);
							AddRead(ae.Current.SeqR, ps, minBaseQuality);
						}
						else
							AddRead(ae.Current.SeqR, minBaseQuality, ps, AddRead(ae.Current.SeqL, ps, minBaseQuality));
					}
					else
					{
						if (ae.Current.SeqL.Mapq < minAlignmentQuality)
							continue;

						AddRead(ae.Current.SeqL, ps, minBaseQuality);
					}
					es.AcceptedReads++;
				} while (ae.MoveNext());

				foreach (var p in ps.OrderBy(x => x.Key))
				{
					curChr.Count++;
					yield return new PositionRecord(prevRefNameId, p.Key, p.Value);
				}
			}
		}

		/// <summary>
		/// Walks the CIGAR with gp as the reference position and lp as the read offset, and returns
		/// the reference end, exclusive. For Pos 100 and 5M2D3M it adds bases 100..104, a 2-base
		/// deletion at 105 and bases 107..109, then returns 110.
		/// </summary>
		private static int AddRead(BamPileupRecord r, IPositions p, byte minBaseQ)
		{
			var c = new Cigar(r.CigarB);
			var gp = r.Pos;
			var lp = 0;
			for (var i = 0; i < c.Types.Length; i++)
				AddCigarOperation(p, minBaseQ, r, r.GetBitArray16(), c.Types[i], c.Values[i], ref gp, ref lp);
			return gp;
		}

		/// <summary>
		/// Skips CIGAR operations until gp passes the previous mate's end, without adding them, and
		/// returns at once if the read never gets past it. v is how far the crossing operation
		/// reaches past that end. For M/=/X, lp is moved back by v so the remaining bases match
		/// their reference positions. For example, with the left mate ending at 110 and this read
		/// at Pos 105 with 10M, gp becomes 115 and v is 5, so bases 110..114 are added from read
		/// offsets 5..9.
		/// </summary>
		private static void AddRead(BamPileupRecord r, byte minBaseQ, IPositions p, int previousGlobalPosition)
		{
			var c = new Cigar(r.CigarB);
			var s = r.GetBitArray16();
			var gp = r.Pos;
			var lp = 0;

			int i;
			for (i = 0; i < c.Types.Length && !(gp > previousGlobalPosition); i++)
				SkipCigarOperation(c.Types[i], c.Values[i], ref gp, ref lp);

			var v = gp - previousGlobalPosition;
			if (gp <= previousGlobalPosition)
				return;

			if ("M=X".IndexOf(c.Types[i - 1]) >= 0)
				lp -= v;
			AddCigarOperation(p, minBaseQ, r, s, c.Types[i - 1], v, ref previousGlobalPosition, ref lp);
			for (; i < c.Types.Length; i++)
				AddCigarOperation(p, minBaseQ, r, s, c.Types[i], c.Values[i], ref gp, ref lp);
		}

		/// <param name="gp">global position</param>
		/// <param name="lp">local position</param>
		private static void AddCigarOperation(IPositions p, byte minq, BamPileupRecord r, Parsing.Dna.BitArray16 s, char t, int v, ref int gp, ref int lp)
		{
			// Matches add one base per reference position. An insertion is recorded at the next
			// reference position and a deletion as its length; both are gated by the quality at
			// the current read offset. Qualities must be strictly above minq. N moves only the
			// reference, S moves only the read, and H and P change nothing.
			switch (t)
			{
				case 'M':
				case '=':
				case 'X':
					while (v != 0)
					{
						if(r.Qual[lp] > minq)
							p.Add(gp, s[lp]);
						gp++;
						lp++;
						v--;
					}
					break;
				case 'I':
					if (r.Qual[lp] > minq)
						p.Add(gp, new string(s[lp, v].ToArray()));
					lp += v;
					break;
				case 'D':
					if (r.Qual[lp] > minq)
						p.Add(gp, (ushort)(byte)v);
					gp += v;
					break;
				case 'N':
					gp += v;
					break;
				case 'S':
					lp += v;
					break;
				case 'H': break;
				case 'P': break;
			}
		}

		/// <summary>
		/// Moves gp and lp exactly as AddCigarOperation does, but adds nothing, so the overlap
		/// trimming in AddRead stays in step.
		/// </summary>
		private static void SkipCigarOperation(char t, int v, ref int gp, ref int lp)
		{
			switch (t)
			{
				case 'M':
				case '=':
				case 'X':
					gp += v;
					lp += v;
					break;
				case 'I':
				case 'S':
					lp += v;
					break;
				case 'D':
				case 'N':
					gp += v;
					break;
				case 'H': break;
				case 'P': break;
			}
		}

		#endregion

		#region Merge

		/// <summary>
		/// Reads MergeParams from the XML parameter file and runs the parameter overload.
		/// </summary>
		public static void Merge(string paramFile)
		{
			var p = new MergeParams();
			using (var r = XmlReader.Create(paramFile, new XmlReaderSettings { IgnoreWhitespace = true }))
				p.ReadXml(r);
			Merge(p);
		}

		public static void Merge(MergeParams parameters)
		{
			// Merges the files in pairs with Merge(string, string), whose result replaces the
			// first file of each pair. The file that survives is then renamed to files[0].
			var b = new BinaryTreeThreadDistributor<string>(parameters.Files, Merge, parameters.Threads);
			b.Start();

			ChangeFileRootName(parameters.Files);
		}

		/// <summary>
		/// Moves the first file that still exists, along with its ".ind", to the name of files[0].
		/// </summary>
		private static void ChangeFileRootName(string[] files)
		{
			foreach (var f in files)
			{
				if (!File.Exists(f))
					continue;

				File.Move(f, files[0]);
				File.Move(f + ".ind", files[0] + ".ind");

				break;
			}
		}

		/// <summary>
		/// Writes the merged result to positionFile0 + ".tmp". Its sample list is file 0's names
		/// followed by file 1's. Chromosomes are those with records in either input, ordered by
		/// name. Each record starts with 8 bytes: a 4-byte chromosome index, rewritten to the
		/// merged index, and a 4-byte coordinate. Then come sample flag bits, a 4-byte payload
		/// length and the payload. Finally both inputs are deleted, the temp file takes
		/// positionFile0's name, and a new index is written.
		/// </summary>
		public static void Merge(string positionFile0, string positionFile1)
		{
			ChrInfo[] cis0;
			using (var sr = new StreamReader(new FileStream(positionFile0 + ".ind", FileMode.Open, FileAccess.Read)))
				cis0 = new ChrInfos(sr).Chrs;

			ChrInfo[] cis1;
			using (var sr = new StreamReader(new FileStream(positionFile1 + ".ind", FileMode.Open, FileAccess.Read)))
				cis1 = new ChrInfos(sr).Chrs;

			ChrInfo[] wcis;
			using (var s0 = new BgzfStream(new FileStream(positionFile0, FileMode.Open, FileAccess.Read),
				CompressionMode.Decompress, CompressionLevel.Optimal, false, 65536))
			{
				using (var br0 = new BinaryReader(s0, Encoding.UTF8))
				{
					using (var s1 = new BgzfStream(new FileStream(positionFile1, FileMode.Open, FileAccess.Read),
						CompressionMode.Decompress, CompressionLevel.Optimal, false, 65536))
					{
						using (var br1 = new BinaryReader(s1, Encoding.UTF8))
						{
							string[] fns0, fns1, names;
							PositionFileUtils.ReadHeader(br0, out fns0);
							PositionFileUtils.ReadHeader(br1, out fns1);

							var fns = new string[fns0.Length + fns1.Length];
							Array.Copy(fns0, 0, fns, 0, fns0.Length);
							Array.Copy(fns1, 0, fns, fns0.Length, fns1.Length);

							int[] indexes;
							MergeHeaders(cis0, cis1, out names, out indexes);

							wcis = new ChrInfo[names.Length];
							using (var s = new BgzfStream(new FileStream(positionFile0 + ".tmp", FileMode.Create, FileAccess.Write),
								CompressionMode.Compress, CompressionLevel.Optimal, false, 65536))
							{
								using (var bw = new BinaryWriter(s))
								{
									PositionFileUtils.Write(bw, fns);

									for (var i = 0; i < wcis.Length; i++)
									{
										// indexes holds a pair for each merged chromosome: its
										// index in file 0 and its index in file 1, with
										// int.MinValue marking absence.
										var fi = i << 1;
										var bi = BitConverter.GetBytes(i);
										ChrInfo ci;

										// Only file 1 has this chromosome, so its records are
										// copied with the new index, and their flags are shifted
										// past file 0's samples.
										if (indexes[fi] == int.MinValue) //chr2
										{
											ci = cis1[indexes[(fi) + 1]];
											wcis[i] = new ChrInfo(names[i], s.Offset.Compact, ci.Count);

											s1.Seek(new Offset(ci.Offset));
											for (var j = 0; j < ci.Count; j++)
											{
												var rec = new byte[8];
												s1.Read(rec, 0, 8);

												Array.Copy(bi, 0, rec, 0, 4);
												bw.Write(rec);

												Merge(fns0.Length, br1, fns1.Length, bw);
											}
											continue;
										}

										// Only file 0 has this chromosome, so its records are
										// copied with the new index, and file 1's flag bits stay
										// zero.
										if (indexes[(fi) + 1] == int.MinValue) //chr1
										{
											ci = cis0[indexes[fi]];
											wcis[i] = new ChrInfo(names[i], s.Offset.Compact, ci.Count);

											s0.Seek(new Offset(ci.Offset));
											for (var j = 0; j < ci.Count; j++)
											{
												var rec = new byte[8];
												s0.Read(rec, 0, 8);

												Array.Copy(bi, 0, rec, 0, 4);
												bw.Write(rec);

												Merge(br0, fns0.Length, fns1.Length, bw);
											}
											continue;
										}

										ci = cis0[indexes[fi]];
										var ci2 = cis1[indexes[(fi) + 1]];

										s0.Seek(new Offset(ci.Offset));
										s1.Seek(new Offset(ci2.Offset));

										wcis[i] = new ChrInfo(names[i], s.Offset.Compact,
											Merge(
													br0, ci, fns0, br1, ci2, fns1,
													bw, i
												));
									}

									// The sample names are written a second time after all the
									// records.
									PositionFileUtils.Write(bw, fns);
								}
							}
						}
					}
				}
			}

			File.Delete(positionFile0);
			File.Delete(positionFile0 + ".ind");
			File.Delete(positionFile1);
			File.Delete(positionFile1 + ".ind");
			File.Move(positionFile0 + ".tmp", positionFile0);

			using (var bw = new StreamWriter(new FileStream(positionFile0 + ".ind", FileMode.Create, FileAccess.Write)))
			{
				new ChrInfos(wcis).Write(bw);
			}
		}

		/// <summary>
		/// Merges one chromosome present in both files by coordinate. The first record of each side
		/// is read before the loop. Each pass writes one record, and equal coordinates are combined
		/// into one. When a side runs out, the other is copied out to the end and its remaining
		/// count is added to the total. In the equal case, the current record of file 1 has already
		/// been used, so chr1.Count - 1 is added. Both counts are nonzero here, because
		/// MergeHeaders keeps only chromosomes that have records.
		/// </summary>
		private static int Merge(BinaryReader br0, ChrInfo chr0, string[] fns0, BinaryReader br1, ChrInfo chr1, string[] fns1,
			BinaryWriter bw, int i)
		{
			var bi = BitConverter.GetBytes(i);

			var rec0 = new byte[8];
			br0.Read(rec0, 0, 8);
			Array.Copy(bi, 0, rec0, 0, 4);

			var rec1 = new byte[8];
			br1.Read(rec1, 0, 8);
			Array.Copy(bi, 0, rec1, 0, 4);

			var newPositionCount = 0;

			if (chr0.Count != 0 && chr1.Count != 0)
				while (true)
				{
					++newPositionCount;
					switch (BitConverter.ToInt32(rec0, 4).CompareTo(BitConverter.ToInt32(rec1, 4)))
					{
						case -1:
							bw.Write(rec0);
							Merge(br0, fns0.Length, fns1.Length, bw);

							if (--chr0.Count == 0)
							{
								newPositionCount += chr1.Count;
								bw.Write(rec1);
								Merge(fns0.Length, br1, fns1.Length, bw);
								while (--chr1.Count != 0)
								{
									br1.Read(rec1, 0, 8);
									Array.Copy(bi, 0, rec1, 0, 4);
									bw.Write(rec1);
									Merge(fns0.Length, br1, fns1.Length, bw);
								}

								return newPositionCount;
							}

							br0.Read(rec0, 0, 8);
							Array.Copy(bi, 0, rec0, 0, 4);
							break;
						case 0:
							bw.Write(rec0);
							Merge(br0, fns0.Length, br1, fns1.Length, bw);

							if (--chr0.Count == 0)
							{
								newPositionCount += (chr1.Count - 1);
								while (--chr1.Count != 0)
								{
									br1.Read(rec1, 0, 8);
									Array.Copy(bi, 0, rec1, 0, 4);
									bw.Write(rec1);
									Merge(fns0.Length, br1, fns1.Length, bw);
								}

								return newPositionCount;
							}

							br0.Read(rec0, 0, 8);
							Array.Copy(bi, 0, rec0, 0, 4);

							if (--chr1.Count == 0)
							{
								newPositionCount += chr0.Count;
								bw.Write(rec0);
								Merge(br0, fns0.Length, fns1.Length, bw);
								while (--chr0.Count != 0)
								{
									br0.Read(rec0, 0, 8);
									Array.Copy(bi, 0, rec0, 0, 4);
									bw.Write(rec0);
									Merge(br0, fns0.Length, fns1.Length, bw);
								}

								return newPositionCount;
							}

							br1.Read(rec1, 0, 8);
							Array.Copy(bi, 0, rec1, 0, 4);
							break;
						case 1:
							bw.Write(rec1);
							Merge(fns0.Length, br1, fns1.Length, bw);

							if (--chr1.Count == 0)
							{
								newPositionCount += chr0.Count;
								bw.Write(rec0);
								Merge(br0, fns0.Length, fns1.Length, bw);
								while (--chr0.Count != 0)
								{
									br0.Read(rec0, 0, 8);
									Array.Copy(bi, 0, rec0, 0, 4);
									bw.Write(rec0);
									Merge(br0, fns0.Length, fns1.Length, bw);
								}

								return newPositionCount;
							}

							br1.Read(rec1, 0, 8);
							Array.Copy(bi, 0, rec1, 0, 4);
							break;
					}
				}

			return newPositionCount;
		}

		private static void Merge(BinaryReader s0, int fn0, BinaryReader s1, int fn1, BinaryWriter s)
		{
			// ba holds the flag bytes for all samples combined, ceil((fn0 + fn1) / 8), plus 4
			// bytes for the payload length at the end.
			var ba = new byte[(fn0 + fn1 - 1 >> 3) + 5];
			var bl0 = (fn0 - 1 >> 3) + 1;
			var bl1 = (fn1 - 1 >> 3) + 1;

			s1.Read(ba, 0, bl1);
			// Flags are numbered from the most significant bit of each byte, so shifting by fn0
			// bits puts file 1's samples after file 0's. With fn0 = 3, the byte 1010_0000 becomes
			// 0001_0100, which marks samples 3 and 5.
			ShiftArray(ba, fn0);
			// The byte that holds file 0's last flags may also hold shifted file 1 flags. It is
			// saved, overwritten by file 0's bytes, then combined with OR, which assumes file 0's
			// unused trailing bits are zero.
			var shifted = ba[bl0 - 1];
			s0.Read(ba, 0, bl0);
			ba[bl0 - 1] |= shifted;

			// From here fn0 and fn1 hold the payload byte lengths; the merged record stores their
			// sum followed by both payloads, file 0's first.
			fn0 = s0.ReadInt32();
			fn1 = s1.ReadInt32();

			Array.Copy(BitConverter.GetBytes(fn0 + fn1), 0, ba, ba.Length - 4, 4);
			s.Write(ba);

			if (fn0 > fn1)
			{
				if (fn0 > ba.Length)
					ba = new byte[fn0];
			}
			else
			{
				if (fn1 > ba.Length)
					ba = new byte[fn1];
			}

			s0.Read(ba, 0, fn0);
			s.Write(ba, 0, fn0);

			s1.Read(ba, 0, fn1);
			s.Write(ba, 0, fn1);
		}

		/// <summary>
		/// Copies a record that only file 0 has. Its flags fill the start of the wider array and
		/// file 1's bits stay zero; the length is read straight into the last 4 bytes.
		/// </summary>
		private static void Merge(BinaryReader s0, int fn0, int fn1, BinaryWriter s)
		{
			var ba = new byte[(fn0 + fn1 - 1 >> 3) + 5];
			var bl0 = (fn0 - 1 >> 3) + 1;

			s0.Read(ba, 0, bl0);

			s0.Read(ba, ba.Length - 4, 4);
			s.Write(ba);

			fn0 = BitConverter.ToInt32(ba, ba.Length - 4);
			if (fn0 > ba.Length)
				ba = new byte[fn0];

			s0.Read(ba, 0, fn0);
			s.Write(ba, 0, fn0);
		}

		/// <summary>
		/// Copies a record that only file 1 has. Its flags are shifted past file 0's samples, and
		/// file 0's bits stay zero.
		/// </summary>
		private static void Merge(int fn0, BinaryReader s1, int fn1, BinaryWriter s)
		{
			var ba = new byte[(fn0 + fn1 - 1 >> 3) + 5];
			var bl1 = (fn1 - 1 >> 3) + 1;

			s1.Read(ba, 0, bl1);
			ShiftArray(ba, fn0);

			s1.Read(ba, ba.Length - 4, 4);
			s.Write(ba);

			fn0 = BitConverter.ToInt32(ba, ba.Length - 4);
			if (fn0 > ba.Length)
				ba = new byte[fn0];

			s1.Read(ba, 0, fn0);
			s.Write(ba, 0, fn0);
		}

		/// <summary>
		/// Shifts the whole array toward higher indexes by fn0 bits: a byte shift of fn0 &gt;&gt; 3
		/// and a bit shift of fn0 &amp; 7, with bytes shifted past the end dropped and the vacated
		/// low bytes zeroed. With fn0 = 8, each byte moves up one index and byte 0 becomes zero.
		/// The final loop decrements first, so the partly filled byte written last is kept.
		/// </summary>
		private static void ShiftArray(byte[] b, int fn0)
		{
			var blp = b.Length - 1; //byte local position
			var blps = blp - (fn0 >> 3); //byte local position shifted
			var sa = fn0 & 7; //shift amount

			if (sa == 0)
			{
				while (!(blps < 0))
					b[blp--] = b[blps--];
				while (!(blp < 0))
					b[blp--] = 0;

				return;
			}


			var invsa = 8 - sa;
			b[blp] = (byte)(b[blps--] >> sa);
			while (!(blps < 0))
			{
				b[blp--] |= (byte)(b[blps] << invsa);
				b[blp] = (byte)(b[blps--] >> sa);
			}
			while (!((blp = blp - 1) < 0))
				b[blp] = 0;
		}

		/// <summary>
		/// Collects the chromosomes with records in either file, ordered by name with the default
		/// string comparer, together with their index in each file or int.MinValue where absent. A
		/// name repeated within file 0, or within file 1 where file 0 lacks it, makes
		/// Dictionary.Add throw.
		/// </summary>
		private static void MergeHeaders(ChrInfo[] cis0, ChrInfo[] cis1, out string[] names, out int[] indexes)
		{
			var hm = new Dictionary<string, int[]>();

			for (var i = 0; i < cis0.Length; i++)
				if (cis0[i].Count != 0)
					hm.Add(cis0[i].ChrName, new[] { i, int.MinValue });

			int[] v;
			for (var i = 0; i < cis1.Length; i++)
				if (cis1[i].Count != 0)
					if (hm.TryGetValue(cis1[i].ChrName, out v))
						v[1] = i;
					else
						hm.Add(cis1[i].ChrName, new[] { int.MinValue, i });

			var ii = 0;
			names = new string[hm.Count];
			indexes = new int[names.Length << 1];
			foreach (var p in from x in hm orderby x.Key select x)
			{
				names[ii] = p.Key;
				Array.Copy(p.Value, 0, indexes, ii << 1, 2);
				ii++;
			}
		}
		#endregion
	}
}
