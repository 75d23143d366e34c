using Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap;

namespace Utils.Ngs.Calling
{
	/// <summary>
	/// A transcript with its exons; ExonStart and ExonEnd span them (half-open).
	/// </summary>
	public class CodingSequenceContainer
	{
		public TranscriptRecord Transcript { get; }
		public Exon[] Exons { get; }
		public uint ExonStart => Exons[0].Start;
		public uint ExonEnd => Exons[Exons.Length - 1].End;

		public CodingSequenceContainer(TranscriptRecord t, char[] geneSequence, Exon[] exons, uint geneStart)
		{
			Transcript = t;
			Exons = exons;
		}
	}
}
