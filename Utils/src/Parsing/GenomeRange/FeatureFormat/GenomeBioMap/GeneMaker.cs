/*
 * Collects a gene's data from GTF records before final objects are built. GeneMaker holds a gene's
 * identity fields and id lists. TmpGene groups exon and CDS records into transcript and protein
 * makers keyed by id. TmpGene reads GeneMaker.Id when it creates a transcript maker, so GeneMaker
 * must be assigned before the first AddExon call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils.Parsing.GenomeRange.FeatureFormat.EnsembleAttributes;

namespace Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap
{
    public class GeneMaker
    {
        public string Chr { get; private set; }
        public bool Orientation { get; private set; }
        public string Id { get; private set; }
        public BioTypeEnum BioType { get; private set; }
        public string Name { get; private set; }
        public string GeneSource { get; private set; }
        public List<string> TranscriptIds { get; }
        public List<string> ProteinIds { get; }

        public GeneMaker(string chr, bool orient, string id, BioTypeEnum bioType, string name, string geneSource)
        {
            Chr = chr;
            Orientation = orient;
            Id = id;
            BioType = bioType;
            Name = name;
            GeneSource = geneSource;
            TranscriptIds = new List<string>();
            ProteinIds = new List<string>();
        }

        /// <summary>
        /// Reuses the instance for another gene: every field is overwritten and both id lists are
        /// emptied, so ids from the previous gene do not carry over.
        /// </summary>
        public void Update(string chr, bool orient, string id, BioTypeEnum bioType, string name, string geneSource)
        {
            Chr = chr;
            Orientation = orient;
            Id = id;
            BioType = bioType;
            Name = name;
            GeneSource = geneSource;
            TranscriptIds.Clear();
            ProteinIds.Clear();
        }
    }

    internal class TmpGene
    {
        public GeneMaker GeneMaker;

        /// <summary>
        /// Keyed by transcript_id; the first exon seen for an id creates its maker, and later exons
        /// only append to it.
        /// </summary>
        public Dictionary<string, TranscriptMaker> Transcripts = new Dictionary<string, TranscriptMaker>();

        /// <summary>
        /// Keyed by protein_id, or by transcript_id when a CDS record has no protein_id.
        /// </summary>
        public Dictionary<string, ProteinMaker> Proteins = new Dictionary<string, ProteinMaker>();

        public void AddExon(GtfRecord rec)
        {
            List<string> tmpLst;
            // Exons cannot be grouped without a transcript id, so a missing one throws; only the
            // first value of a multi-valued attribute is used.
            if (!rec.Attributes.TryGetValue("transcript_id", out tmpLst))
            {
                throw new Exception("Exon line doesn'T contain 'transcript_id' key in attribute column");
            }
            string transcriptId;
            if (!Transcripts.ContainsKey(transcriptId = tmpLst.First()))
            {
                // Biotype, name and tags come only from the first exon of each transcript, and
                // values on later exons are not read; a missing biotype becomes Unknown and a
                // missing name an empty string.
                Transcripts.Add(transcriptId, new TranscriptMaker(transcriptId, GeneMaker.Id,
                        (rec.Attributes.TryGetValue("transcript_biotype", out tmpLst)
                            ? new BioType(tmpLst.First()).Value
                            : BioTypeEnum.Unknown),
                        rec.Attributes.TryGetValue("transcript_name", out tmpLst) ? tmpLst.First() : ""));
                if (rec.Attributes.TryGetValue("tag", out tmpLst))
                {
                    foreach (string tag in tmpLst)
                    {
                        Transcripts[transcriptId].Tags.Add(new Tag(tag).Value);
                    }
                }
            }
            // Exons are appended in record order; exon_id defaults to an empty string.
            Transcripts[transcriptId].Exons.Add(new Exon(
                    rec.Start,
                    rec.End,
                    rec.Attributes.TryGetValue("exon_id", out tmpLst) ? tmpLst.First() : "")
               );
        }

        public void AddCds(GtfRecord rec)
        {
            List<string> tmpLst;
            // When protein_id exists the || short-circuits and its value is the key; otherwise the
            // second lookup refills tmpLst, so the transcript id becomes the protein key.
            if (rec.Attributes.TryGetValue("protein_id", out tmpLst) ||
                rec.Attributes.TryGetValue("transcript_id", out tmpLst))
            {
                string proteinId;
                if (!Proteins.ContainsKey(proteinId = tmpLst.First()))
                {
                    // transcript_id is looked up again because tmpLst may hold the protein id;
                    // with only protein_id present the protein gets an empty transcript id.
                    Proteins.Add(proteinId, new ProteinMaker(proteinId,
                            rec.Attributes.TryGetValue("transcript_id", out tmpLst)
                                ? tmpLst.First()
                                : ""));
                }
                Proteins[proteinId].Cdss.Add(new Cds(
                        rec.Start,
                        rec.End,
                        rec.Frame,
                        rec.Attributes.TryGetValue("ccds_id", out tmpLst) ? tmpLst.First() : "")
                   );
            }
            else
            {
                throw new Exception(
                    "CDS line doesn'T contain 'protein_id' or 'transcript_id' key in attribute column");
            }
        }
    }
}
