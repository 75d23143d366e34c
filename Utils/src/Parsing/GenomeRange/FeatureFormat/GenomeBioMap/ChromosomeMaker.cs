/*
 * Holds a chromosome's name and length plus gene lists that start empty; the list references
 * cannot be replaced, but callers fill the lists directly.
 */
using System.Collections.Generic;

namespace Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap
{
	/// <summary>
	/// Collects the genes of one chromosome before they are sorted and clustered.
	/// </summary>
	public class ChromosomeMaker
	{
		public string Name { get; }
		public int Length { get; }
		public List<string> GeneIds { get; } = new List<string>();
		/// <summary>
		/// Positions are unsigned, and nothing here keeps these lists the same length as GeneIds.
		/// </summary>
		public List<uint> GeneTranscriptStarts { get; } = new List<uint>();
		public List<uint> GeneTranscriptEnds { get; } = new List<uint>();
		public List<uint> GeneProteinStarts { get; } = new List<uint>();
		public List<uint> GeneProteinEnds { get; } = new List<uint>();
		public List<bool> GeneOrients { get; } = new List<bool>();

		public ChromosomeMaker(string name, int length)
		{
			Name = name;
			Length = length;
		}
	}
}
