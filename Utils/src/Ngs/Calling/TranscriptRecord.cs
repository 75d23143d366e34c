/*
 * Holds one transcript with its gene and protein ids, strand, biotypes and tags, plus the variants
 * found in it, and writes them all as one tab-separated line.
 */
using System.Collections.Generic;
using Utils.Parsing.GenomeRange.FeatureFormat.EnsembleAttributes;

namespace Utils.Ngs.Calling
{
	/// <summary>
	/// A transcript (with its protein, if coding) and the variants found in it: one line of the
	/// transcripts file.
	/// </summary>
	public class TranscriptRecord
	{
		public string TranscriptId { get; }
		public string ProteinId { get; }
		public string GeneId { get; }
		public string GeneName { get; }
		public string GeneSource { get; }
		public bool Orient { get; }
		public BioTypeEnum GeneBioType { get; }
		public BioTypeEnum TranscriptBioType { get; }
		public TagEnum[] Tags { get; }
		/// <summary>
		/// Starts empty and is filled after construction; entries are joined with ';', so an empty
		/// list leaves the last column blank.
		/// </summary>
		public List<TranscriptVariant> Variants { get; } = new List<TranscriptVariant>();

		public TranscriptRecord(string transcriptId, string proteinId, string geneId, string geneName, string geneSource,
			bool orient, BioTypeEnum geneBioType, BioTypeEnum transcriptBioType, TagEnum[] tags)
		{
			TranscriptId = transcriptId;
			ProteinId = proteinId;
			GeneId = geneId;
			GeneName = geneName;
			GeneSource = geneSource;
			Orient = orient;
			GeneBioType = geneBioType;
			TranscriptBioType = transcriptBioType;
			Tags = tags;
		}

		/// <summary>
		/// Orient true is written as '+' and false as '-'; Tags must not be null, since string.Join
		/// throws on a null sequence.
		/// </summary>
		public override string ToString() =>
			TranscriptId + "\t" + ProteinId + "\t" + GeneId + "\t" + GeneName + "\t" + GeneSource + "\t" +
			(Orient ? "+" : "-") + "\t" + GeneBioType + "\t" + TranscriptBioType + "\t" + string.Join(";", Tags) + "\t" +
			string.Join(";", Variants);
	}
}
