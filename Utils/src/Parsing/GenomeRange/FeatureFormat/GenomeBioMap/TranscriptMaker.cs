/*
 * A mutable collector filled while parsing. Tags is a HashSet, so a tag repeated on several lines
 * is kept once. Exons keeps every addition in arrival order.
 */
using System.Collections.Generic;
using Utils.Parsing.GenomeRange.FeatureFormat.EnsembleAttributes;

namespace Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap
{
	/// <summary>
	/// Collects one transcript's exons and tags while parsing.
	/// </summary>
	public class TranscriptMaker
	{
		public string Id { get; }
		public string GeneId { get; }
		public BioTypeEnum BioType { get; }
		public string Name { get; }
		public ICollection<TagEnum> Tags { get; } = new HashSet<TagEnum>();
		public List<Exon> Exons { get; } = new List<Exon>();

		public TranscriptMaker(string id, string geneId, BioTypeEnum bioType, string name)
		{
			Id = id;
			GeneId = geneId;
			BioType = bioType;
			Name = name;
		}
	}
}
