/*
 * Builds an in-memory gene map, either from GTF records or from a binary file, and assigns
 * sequencing alignments to genes. The record constructor groups exon and CDS lines per gene and
 * turns each group into proteins, transcripts and a gene with splice graphs through AddGene. It
 * then indexes genes per chromosome. Write and ReadSections share one section order: proteins,
 * transcripts, genes, chromosomes. Add2Gene finds candidate genes by position with
 * GetRoughGeneList, asks each gene's splice graph whether it accepts the read, and counts the
 * alignment only when exactly one gene accepts it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Utils.Parsing.GenomeRange.FeatureFormat.EnsembleAttributes;
using Utils.Parsing.Ngs.Sam;

namespace Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap
{
    public class GenomeBioMap : ISavable, IDisposable
    {
        public Dictionary<string, Chromosome> Chromosomes { get; }

        public Dictionary<string, Gene> Genes { get; }

        public Dictionary<string, Transcript> Transcripts { get; }

        public Dictionary<string, Protein> Proteins { get; }

        /// <summary>
        /// Turns one gene's records into objects in two passes over runs of equal id. The CDS pass
        /// runs first because the exon pass needs transcriptWithProteins to attach protein ids to
        /// transcripts. Each run is kept only if it passes the biotype and tag filters. Nothing is
        /// added when there are no exon records or when no transcript survives.
        /// </summary>
        private void AddGene(List<GtfRecord> exonRecords, List<GtfRecord> cdsRecords,
            HashSet<BioTypeEnum> filterType = null, HashSet<TagEnum> filterTag = null)
        {
            if (exonRecords.Count == 0) return;
            List<string> tmpLst;
            List<Transcript> transcripts = new List<Transcript>();
            List<Protein> proteins = new List<Protein>();

            // The gene id, and later the chromosome, strand, biotype, name and source, are all
            // taken from the first exon record.
            string geneId = exonRecords[0].Attributes["gene_id"][0];
            Dictionary<string, List<string>> transcriptWithProteins = new Dictionary<string, List<string>>();
            string proteinId;
            string tmpProteinId = string.Empty;
            List<Cds> proteinCdss = new List<Cds>();
            GtfRecord proteinRecord = null;
            HashSet<TagEnum> tags = new HashSet<TagEnum>();
            // A protein is flushed when the protein_id changes. For ids P1,P1,P2 the P1 run is
            // flushed on reaching P2, and P2 is flushed after the loop. Ids are compared only with
            // the previous record, so the records of one protein must be consecutive.
            foreach (GtfRecord cdsRecord in cdsRecords)
            {
                if ((proteinId = cdsRecord.Attributes["protein_id"][0]) != tmpProteinId)
                {
                    // The empty starting id marks that no run is open yet, so the first record
                    // flushes nothing.
                    if (!string.IsNullOrEmpty(tmpProteinId))
                    {
                        // Biotype and tags are read from the first CDS record of the run.
                        BioTypeEnum bioType = (proteinRecord.Attributes.TryGetValue("transcript_biotype",
                            out tmpLst)
                            ? new BioType(tmpLst[0]).Value
                            : BioTypeEnum.Unknown);
                        // Tags are gathered only when a tag filter exists; otherwise the set stays
                        // unused.
                        if (filterTag != null)
                        {
                            tags.Clear();
                            if (proteinRecord.Attributes.TryGetValue("tag", out tmpLst))
                            {
                                foreach (string tag in tmpLst)
                                {
                                    tags.Add(new Tag(tag).Value);
                                }
                            }
                        }
                        // A null filter accepts everything; the tag filter requires every listed
                        // tag to be present, and extra tags are allowed.
                        if ((filterType == null || filterType.Contains(bioType)) &&
                            (filterTag == null || filterTag.IsSubsetOf(tags)))
                        {
                            string transcriptId = proteinRecord.Attributes["transcript_id"][0];
                            proteins.Add(new Protein(tmpProteinId, transcriptId, proteinCdss.ToArray()));
                            // Records which protein ids belong to each transcript, for use in the
                            // exon pass.
                            if (!transcriptWithProteins.TryGetValue(transcriptId, out tmpLst))
                            {
                                tmpLst = new List<string>();
                                transcriptWithProteins.Add(transcriptId, tmpLst);
                            }
                            tmpLst.Add(tmpProteinId);
                        }
                    }
                    // The current record opens the next run, and its attributes stand for the
                    // whole run.
                    proteinRecord = cdsRecord;
                    tmpProteinId = proteinId;
                    proteinCdss.Clear();
                }
                // The CDS list is converted with ToArray when a protein is built, so clearing it
                // for the next run leaves earlier proteins unchanged.
                proteinCdss.Add(new Cds(cdsRecord.Start, cdsRecord.End, cdsRecord.Frame));
            }
            // Flushes the last open protein run with the same rules as inside the loop.
            if (!string.IsNullOrEmpty(tmpProteinId))
            {
                BioTypeEnum bioType = (proteinRecord.Attributes.TryGetValue("transcript_biotype",
                    out tmpLst)
                    ? new BioType(tmpLst[0]).Value
                    : BioTypeEnum.Unknown);
                if (filterTag != null)
                {
                    tags.Clear();
                    if (proteinRecord.Attributes.TryGetValue("tag", out tmpLst))
                    {
                        foreach (string tag in tmpLst)
                        {
                            tags.Add(new Tag(tag).Value);
                        }
                    }
                }
                if ((filterType == null || filterType.Contains(bioType)) &&
                    (filterTag == null || filterTag.IsSubsetOf(tags)))
                {
                    string transcriptId = proteinRecord.Attributes["transcript_id"][0];
                    proteins.Add(new Protein(tmpProteinId, transcriptId, proteinCdss.ToArray()));
                    if (!transcriptWithProteins.TryGetValue(transcriptId, out tmpLst))
                    {
                        tmpLst = new List<string>();
                        transcriptWithProteins.Add(transcriptId, tmpLst);
                    }
                    tmpLst.Add(tmpProteinId);
                }
            }

            // Same run grouping over exon records keyed by transcript_id, using the protein links
            // gathered above.
            List<Exon> exons = new List<Exon>();
            string exonTranscriptId;
            string tmpTranscriptId = string.Empty;
            GtfRecord transcriptRecord = null;
            foreach (GtfRecord exonRecord in exonRecords)
            {
                if ((exonTranscriptId = exonRecord.Attributes["transcript_id"][0]) != tmpTranscriptId)
                {
                    if (!string.IsNullOrEmpty(tmpTranscriptId))
                    {
                        BioTypeEnum bioType = (transcriptRecord.Attributes.TryGetValue(
                            "transcript_biotype", out tmpLst)
                            ? new BioType(tmpLst[0]).Value
                            : BioTypeEnum.Unknown);
                        if (filterTag != null)
                        {
                            tags.Clear();
                            if (transcriptRecord.Attributes.TryGetValue("tag", out tmpLst))
                            {
                                foreach (string tag in tmpLst)
                                {
                                    tags.Add(new Tag(tag).Value);
                                }
                            }
                        }
                        if ((filterType == null || filterType.Contains(bioType)) &&
                            (filterTag == null || filterTag.IsSubsetOf(tags)))
                        {
                            // The protein list and tags are null, not empty, when a transcript has
                            // none; the name defaults to an empty string.
                            transcripts.Add(new Transcript(tmpTranscriptId, geneId,
                                transcriptWithProteins.TryGetValue(tmpTranscriptId, out tmpLst) ? tmpLst.ToArray() : null,
                                exons.ToArray(), bioType,
                                transcriptRecord.Attributes.TryGetValue("transcript_name", out tmpLst)
                                    ? tmpLst[0]
                                    : string.Empty,
                                transcriptRecord.Attributes.TryGetValue("tag", out tmpLst)
                                    ? tmpLst.ConvertAll(x => new Tag(x).Value).ToArray()
                                    : null));
                        }
                    }
                    transcriptRecord = exonRecord;
                    tmpTranscriptId = exonTranscriptId;
                    exons.Clear();
                }
                exons.Add(new Exon(exonRecord.Start, exonRecord.End,
                    exonRecord.Attributes.TryGetValue("exon_id", out tmpLst) ? tmpLst[0] : ""));
            }

            // Flushes the final transcript run, which the loop never closes.
            if (!string.IsNullOrEmpty(tmpTranscriptId))
            {
                BioTypeEnum bioType =
                    (transcriptRecord.Attributes.TryGetValue("transcript_biotype", out tmpLst)
                        ? new BioType(tmpLst[0]).Value
                        : BioTypeEnum.Unknown);
                if (filterTag != null)
                {
                    tags.Clear();
                    if (transcriptRecord.Attributes.TryGetValue("tag", out tmpLst))
                    {
                        foreach (string tag in tmpLst)
                        {
                            tags.Add(new Tag(tag).Value);
                        }
                    }
                }
                if ((filterType == null || filterType.Contains(bioType)) &&
                    (filterTag == null || filterTag.IsSubsetOf(tags)))
                {
                    transcripts.Add(new Transcript(tmpTranscriptId, geneId,
                        transcriptWithProteins.TryGetValue(tmpTranscriptId, out tmpLst) ? tmpLst.ToArray() : null,
                        exons.ToArray(), bioType,
                        transcriptRecord.Attributes.TryGetValue("transcript_name", out tmpLst) ? tmpLst[0] : string.Empty,
                        transcriptRecord.Attributes.TryGetValue("tag", out tmpLst)
                            ? tmpLst.ConvertAll(x => new Tag(x).Value).ToArray()
                            : null));
                }
            }

            // Proteins are filtered on their own rules, so a protein may be kept when its
            // transcript is dropped; if every transcript is dropped, the whole gene, including its
            // proteins, is discarded.
            if (transcripts.Count == 0) return;
            // Dictionary.Add throws on a repeated key, so one gene id must not appear in two
            // separate blocks of the input. The gene biotype falls back from gene_biotype to
            // gene_type and then to Unknown.
            Genes.Add(geneId, new Gene(exonRecords[0].Chr, exonRecords[0].Strand.IsPositive, geneId,
                transcripts.Select(x => x.Id).ToArray(),
                proteins.Count != 0 ? proteins.Select(x => x.Id).ToArray() : null,
                new SpliceGraph(transcripts, exonRecords[0].Strand.IsPositive),
                proteins.Count != 0 ? new SpliceGraph(proteins, exonRecords[0].Strand.IsPositive) : null,
                (exonRecords[0].Attributes.TryGetValue("gene_biotype", out tmpLst) ||
                               exonRecords[0].Attributes.TryGetValue("gene_type", out tmpLst)
                    ? new BioType(tmpLst[0]).Value
                    : BioTypeEnum.Unknown),
                exonRecords[0].Attributes.TryGetValue("gene_name", out tmpLst) ? tmpLst[0] : string.Empty,
                exonRecords[0].Attributes.TryGetValue("gene_source", out tmpLst) ? tmpLst[0] : string.Empty));
            // Transcript and protein ids must also be unique across all genes, or Add throws.
            foreach (Transcript transcript in transcripts)
            {
                Transcripts.Add(transcript.Id, transcript);
            }
            foreach (Protein protein in proteins)
            {
                Proteins.Add(protein.Id, protein);
            }
        }

        /// <summary>
        /// Expects records grouped by gene_id. A gene is flushed to AddGene each time the id
        /// changes, and once more after the loop for the last gene.
        /// </summary>
        public GenomeBioMap(IEnumerable<GtfRecord> records)
        {
            Chromosomes = new Dictionary<string, Chromosome>();
            Genes = new Dictionary<string, Gene>();
            Transcripts = new Dictionary<string, Transcript>();
            Proteins = new Dictionary<string, Protein>();

            List<GtfRecord> exonRecords = new List<GtfRecord>();
            List<GtfRecord> cdsRecords = new List<GtfRecord>();

            string tmpGeneId = string.Empty;
            // Both sets are passed to AddGene, which applies them to proteins and to transcripts
            // alike.
            HashSet<BioTypeEnum> filterGeneBioType = new HashSet<BioTypeEnum>
            {
                BioTypeEnum.ProteinCoding
            };
            HashSet<TagEnum> filterProteinTag = new HashSet<TagEnum>
            {
                TagEnum.Ccds
            };
            List<string> tmpGeneIdLst;
            foreach (GtfRecord rec in records)
            {
                // Records without a gene_id are skipped entirely.
                if (rec.Attributes.TryGetValue("gene_id", out tmpGeneIdLst))
                {
                    if (tmpGeneId != tmpGeneIdLst.First())
                    {
                        // The empty initial id prevents a flush before the first gene has been
                        // collected.
                        if (!string.IsNullOrEmpty(tmpGeneId))
                        {
                            AddGene(exonRecords, cdsRecords, filterGeneBioType, filterProteinTag);
                        }
                        tmpGeneId = tmpGeneIdLst.First();
                        exonRecords.Clear();
                        cdsRecords.Clear();
                    }
                    // Only exon and CDS features are kept; every other feature type is ignored.
                    switch (rec.Feature.Value)
                    {
                        case FeatureEnum.Exon:
                            exonRecords.Add(rec);
                            break;
                        case FeatureEnum.Cds:
                            cdsRecords.Add(rec);
                            break;
                    }
                }
            }
            ///end
            AddGene(exonRecords, cdsRecords, filterGeneBioType, filterProteinTag);

            ///chromosome
            Dictionary<string, ChromosomeMaker> chromosomeMakers = new Dictionary<string, ChromosomeMaker>();
            ChromosomeMaker chromosomeMaker;
            // Fills one maker per chromosome name; all of the maker's lists get one entry per gene
            // at the same position, so a single index addresses a gene's id, bounds and
            // orientation.
            foreach (KeyValuePair<string, Gene> geneKv in Genes)
            {
                if (!chromosomeMakers.TryGetValue(geneKv.Value.Chr, out chromosomeMaker))
                {
                    chromosomeMaker = new ChromosomeMaker(geneKv.Value.Chr, Int32.MaxValue);
                    chromosomeMakers.Add(geneKv.Value.Chr, chromosomeMaker);
                }
                chromosomeMaker.GeneIds.Add(geneKv.Key);
                chromosomeMaker.GeneTranscriptStarts.Add(geneKv.Value.TranscriptStart);
                chromosomeMaker.GeneTranscriptEnds.Add(geneKv.Value.TranscriptEnd);
                chromosomeMaker.GeneProteinStarts.Add(geneKv.Value.ProteinStart);
                chromosomeMaker.GeneProteinEnds.Add(geneKv.Value.ProteinEnd);
                chromosomeMaker.GeneOrients.Add(geneKv.Value.Orientation);
            }
            foreach (KeyValuePair<string, ChromosomeMaker> chromosomeMakerKv in chromosomeMakers)
            {
                // Each Chromosome is built from its completed maker after all genes are added.
                Chromosomes.Add(chromosomeMakerKv.Key, new Chromosome(chromosomeMakerKv.Value));
            }
        }

        /// <summary>
        /// Accepts a plain or gzip-compressed binary map. The stream must support Seek because the
        /// gzip check reads ahead and rewinds. Either way the file must start with the map's magic
        /// bytes, or the constructor throws.
        /// </summary>
        public GenomeBioMap(Stream baseStream)
        {
            Chromosomes = new Dictionary<string, Chromosome>();
            Genes = new Dictionary<string, Gene>();
            Transcripts = new Dictionary<string, Transcript>();
            Proteins = new Dictionary<string, Protein>();

            byte[] magic = new byte[MagicSet.Gzip.Length];
            baseStream.Read(magic, 0, MagicSet.Gzip.Length);
            // Rewinds so the gzip decoder, or the plain magic check, starts at the first byte.
            baseStream.Seek(0, SeekOrigin.Begin);
            bool isGZip = MagicSet.Gzip.SequenceEqual(magic);
            if (isGZip)
            {
                // The decoder is created without leaveOpen, so disposing it also disposes
                // baseStream.
                using (GZipStream gZipStream = new GZipStream(baseStream, CompressionMode.Decompress, false))
                {
                    magic = new byte[MagicSet.GenomeBioMap.Length];
                    gZipStream.Read(magic, 0, MagicSet.GenomeBioMap.Length);
                    if (MagicSet.GenomeBioMap.SequenceEqual(magic))
                    {
                        using (BinaryReader reader = new BinaryReader(gZipStream))
                        {
                            // The magic bytes were already consumed, so the reader starts at the
                            // first section count.
                            ReadSections(reader, Chromosomes, Genes, Transcripts, Proteins);
                        }
                    }
                    else
                    {
                        throw new Exception("It's not binary BioMap File");
                    }
                }
            }
            else
            {
                magic = new byte[MagicSet.GenomeBioMap.Length];
                baseStream.Read(magic, 0, MagicSet.GenomeBioMap.Length);
                if (MagicSet.GenomeBioMap.SequenceEqual(magic))
                {
                    using (BinaryReader reader = new BinaryReader(baseStream))
                    {
                        ReadSections(reader, Chromosomes, Genes, Transcripts, Proteins);
                    }
                }
                else
                {
                    throw new Exception("It's not binary BioMap File");
                }
            }
        }

        /// <summary>
        /// Each section is a count followed by that many records, read in the order Write emits
        /// them. Genes must be read before chromosomes because each Chromosome is built with the
        /// gene dictionary.
        /// </summary>
        private static void ReadSections(BinaryReader reader, Dictionary<string, Chromosome> chrD,
            Dictionary<string, Gene> geneD, Dictionary<string, Transcript> trD, Dictionary<string, Protein> prD)
        {
            int count = reader.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                Protein protein = new Protein(reader);
                prD.Add(protein.Id, protein);
            }

            count = reader.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                Transcript transcript = new Transcript(reader);
                trD.Add(transcript.Id, transcript);
            }

            count = reader.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                Gene gene = new Gene(reader);
                geneD.Add(gene.Id, gene);
            }

            count = reader.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                Chromosome chr = new Chromosome(reader, geneD);
                chrD.Add(chr.Name, chr);
            }
        }

        /// <summary>
        /// Writes the magic bytes and the four counted sections uncompressed; the stream
        /// constructor also reads gzip, so a compressed copy of this output can be loaded.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(MagicSet.GenomeBioMap);

            writer.Write(Proteins.Count);
            foreach (Protein protein in Proteins.Values)
            {
                protein.Write(writer);
            }

            writer.Write(Transcripts.Count);
            foreach (Transcript transcript in Transcripts.Values)
            {
                transcript.Write(writer);
            }

            writer.Write(Genes.Count);
            foreach (Gene gene in Genes.Values)
            {
                gene.Write(writer);
            }

            writer.Write(Chromosomes.Count);
            foreach (Chromosome chr in Chromosomes.Values)
            {
                chr.Write(writer);
            }
        }

        /// <summary>
        /// Returns true only when exactly one candidate gene accepts the alignment, then counts it.
        /// curGeneCluster is a cursor that only moves forward, so alignments on one chromosome must
        /// arrive in ascending position. The arrays are reusable buffers; each list ends with -1
        /// and may be replaced by a larger one.
        /// </summary>
        public bool Add2Gene(Alignment<BamRecord> alignment, FeatureEnum feature, StrandSpecificityEnum specificity,
            Chromosome chr, int index, ref int curGeneCluster, ref int[] arrIntL, ref int[] arrIntR, ref bool[] arrBool,
            bool includeUncertainRead, CountEnum countEnum = CountEnum.Gene)
        {
            // No gene overlaps the left mate, so the alignment cannot be assigned.
            if (GetRoughGeneList(alignment.SeqL, ref curGeneCluster, chr, ref arrIntL) == 0) return false;

            ///roughGenes indexes are sorted
            /// expand arrays checking length
            if (arrIntL.Length > arrBool.Length + 1)
            {
                // Keeps one flag per possible gene index; the last slot of arrIntL is reserved for
                // the -1 end marker.
                arrBool = new bool[arrIntL.Length - 1];
            }

            // arrBool[i] now says whether gene arrIntL[i] accepts the left mate.
            MarkAcceptingGenes(arrIntL, specificity, alignment.SeqL, chr, Genes, feature, includeUncertainRead, ref arrBool);

            if (alignment.SeqR != null)
            {
                ///now compare roughGene index arrays
                ///two sorted arrays right and left
                ///indexes without pair could be only in a side 
                GetRoughGeneList(alignment.SeqR, curGeneCluster, chr, ref arrIntR);

                // Both lists are sorted, so they are merged like sorted sequences. A gene seen
                // only on the left is rejected, a gene seen on both sides must accept both mates,
                // and a gene seen only on the right is skipped.
                int indL = 0;
                int indR = 0;

                switch (feature)
                {
                    case FeatureEnum.Cds:
                        // For left [2,5,7] and right [5,9]: gene 2 is set false, gene 5 keeps its
                        // flag only if it accepts the right mate, 9 is skipped, and 7 is rejected
                        // by the tail loop below.
                        while (arrIntL[indL] != -1 && arrIntR[indR] != -1)
                        {
                            if (arrIntL[indL] == arrIntR[indR])
                            {
                                arrBool[indL] = arrBool[indL] &
                                                (Genes[chr.GeneIds[arrIntL[indL]]].ProteinSpliceGraph != null &&
                                                Genes[chr.GeneIds[arrIntL[indL]]].ProteinSpliceGraph.Add(alignment.SeqR,
                                                    specificity, includeUncertainRead));
                                indL++;
                                indR++;
                            }
                            else if (arrIntL[indL] < arrIntR[indR])
                            {
                                arrBool[indL] = false;
                                indL++;
                            }
                            else
                            {
                                indR++;
                            }
                        }
                        break;
                    case FeatureEnum.Exon:
                        while (arrIntL[indL] != -1 && arrIntR[indR] != -1)
                        {
                            if (arrIntL[indL] == arrIntR[indR])
                            {
                                // Unlike the CDS branch this reads TranscriptSpliceGraph without a
                                // null check, since AddGene always gives a gene a transcript
                                // graph.
                                arrBool[indL] = arrBool[indL] & Genes[chr.GeneIds[arrIntL[indL]]].TranscriptSpliceGraph
                                                    .Add(alignment.SeqR, specificity, includeUncertainRead);
                                indL++;
                                indR++;
                            }
                            else if (arrIntL[indL] < arrIntR[indR])
                            {
                                arrBool[indL] = false;
                                indL++;
                            }
                            else
                            {
                                indR++;
                            }
                        }
                        break;
                }
                // Left genes left over after either list ends have no overlap with the right mate
                // and are rejected.
                while (arrIntL[indL] != -1)
                {
                    arrBool[indL] = false;
                    indL++;
                }
            }
            int ind = 0;
            int gInd = -1;
            // A second accepting gene makes the alignment ambiguous, so it is not counted.
            while (arrIntL[ind] != -1)
            {
                if (arrBool[ind])
                {
                    if (gInd != -1)
                    {
                        return false;
                    }
                    gInd = ind;
                }
                ind++;
            }
            if (gInd == -1) return false;


            switch (countEnum)
            {
                case CountEnum.Gene:
                    // Gene counting adds one to the gene's score in column index; splice-graph
                    // counting passes the whole alignment to the graph for that feature.
                    Genes[chr.GeneIds[arrIntL[gInd]]].Score[index]++;
                    break;
                case CountEnum.SpliceGraph:
                    switch (feature)
                    {
                        case FeatureEnum.Cds:
                            Genes[chr.GeneIds[arrIntL[gInd]]].ProteinSpliceGraph.Add(alignment, specificity, index);

                            break;
                        case FeatureEnum.Exon:
                            Genes[chr.GeneIds[arrIntL[gInd]]].TranscriptSpliceGraph.Add(alignment, specificity, index);

                            break;
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Sets arrBool[i] to the result of the splice graph's Add for gene roughGeneArr[i],
        /// walking up to the -1 marker. In CDS mode a gene without a protein graph is set false.
        /// </summary>
        private static void MarkAcceptingGenes(int[] roughGeneArr, StrandSpecificityEnum specificity, BamRecord rec,
            Chromosome chr, Dictionary<string, Gene> genes,
            FeatureEnum feature, bool includeUncertainRead, ref bool[] arrBool)
        {
            int i = 0;


            switch (feature)
            {
                case FeatureEnum.Cds:
                    while (roughGeneArr[i] != -1)
                    {
                        arrBool[i] = genes[chr.GeneIds[roughGeneArr[i]]].ProteinSpliceGraph != null &&
                                     genes[chr.GeneIds[roughGeneArr[i]]].ProteinSpliceGraph.Add(rec, specificity,
                                         includeUncertainRead);
                        i++;
                    }
                    break;
                case FeatureEnum.Exon:
                    while (roughGeneArr[i] != -1)
                    {
                        arrBool[i] = genes[chr.GeneIds[roughGeneArr[i]]].TranscriptSpliceGraph.Add(rec, specificity,
                            includeUncertainRead);
                        i++;
                    }
                    break;
            }
        }

        /// <summary>
        /// Takes the cluster index by value, so the lookup for a right mate does not move the
        /// caller's cursor.
        /// </summary>
        private static int GetRoughGeneList(BamRecord record, int indexGenesCluster, Chromosome chr, ref int[] arr)
        {
            return GetRoughGeneList(record, ref indexGenesCluster, chr, ref arr);
        }

        /// <summary>
        /// Advances the cluster cursor past every cluster whose farthest transcript end lies before
        /// the read start. It then collects the indexes of genes in that cluster that overlap the
        /// read, sorted and ending with -1, and returns their count. For a cluster From=3, To=7
        /// with overlaps at genes 4 and 6, arr becomes [4,6,-1] and the result is 2.
        /// </summary>
        private static int GetRoughGeneList(BamRecord record, ref int indexGenesCluster, Chromosome chr, ref int[] arr)
        {
            int ind = 0;
            while (indexGenesCluster != chr.TranscriptsClusters.Length &&
                   record.Pos > chr.GeneTranscriptEnds[chr.TranscriptsClusters[indexGenesCluster].IndexRightMax])
                indexGenesCluster++;
            if (indexGenesCluster != chr.TranscriptsClusters.Length)
            {
                for (int i = chr.TranscriptsClusters[indexGenesCluster].From;
                    i < chr.TranscriptsClusters[indexGenesCluster].To;
                    i++)
                {
                    // A gene is kept when its start is below the read end and the read start is
                    // below the gene end; the empty branch skips non-overlapping genes.
                    if (chr.GeneTranscriptStarts[i] >= record.PosEnd || !(record.Pos < chr.GeneTranscriptEnds[i]))
                    {
                    }
                    else
                    {
                        arr[ind] = i;
                        ind++;
                        // When the buffer fills, it grows to the cluster size plus one, leaving
                        // room for every gene of the cluster and the -1 marker.
                        if (ind != arr.Length) continue;
                        int[] tmpArr = new int[chr.TranscriptsClusters[indexGenesCluster].To -
                                               chr.TranscriptsClusters[indexGenesCluster].From + 1];
                        Array.Copy(arr, 0, tmpArr, 0, arr.Length);
                        arr = tmpArr;
                    }
                }
            }
            Array.Sort(arr, 0, ind);
            // When no cluster remains, the count is 0 and arr[0] is just the -1 marker.
            arr[ind] = -1;
            return ind;
        }

        /// <summary>
        /// Dispose only empties the four dictionaries; the map holds no stream after construction.
        /// </summary>
        public void Dispose()
        {
            Chromosomes.Clear();
            Genes.Clear();
            Transcripts.Clear();
            Proteins.Clear();
        }
    }
}
