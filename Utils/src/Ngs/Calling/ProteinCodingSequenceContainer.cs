using System.Collections.Generic;
using System.Linq;
using Utils.Parsing.Dna;
using Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap;

namespace Utils.Ngs.Calling
{
	/// <summary>
	/// A coding transcript: CdsSequence holds the forward-strand bases of the exons inside
	/// [CdsStart, CdsEnd), spliced together.
	/// </summary>
	public class ProteinCodingSequenceContainer : CodingSequenceContainer
	{
		public uint CdsStart { get; }
		public uint CdsEnd { get; }
		public char[] CdsSequence { get; }

		public ProteinCodingSequenceContainer(TranscriptRecord t, char[] geneSequence, Exon[] exons, uint cdsStart,
			uint cdsEnd, uint geneStart) : base(t, geneSequence, exons, geneStart)
		{
			CdsStart = cdsStart;
			CdsEnd = cdsEnd;
			List<char> seq = new List<char>();
			foreach (Exon e in exons)
			{
				for (uint x = System.Math.Max(e.Start, cdsStart); x < System.Math.Min(e.End, cdsEnd); x++)
				{
					seq.Add(geneSequence[x - geneStart]);
				}
			}
			CdsSequence = seq.ToArray();
		}

		/// <summary>
		/// Writes the translated protein as FASTA: the protein id, then the transcript's variants.
		/// Codons with other letters than ACGT give X.
		/// </summary>
		public void ToString(System.IO.StreamWriter s)
		{
			char[] protein = new char[CdsSequence.Length / 3];
			for (int i = 0; i < protein.Length; i++)
			{
				string codon = Transcript.Orient
					? new string(CdsSequence, 3 * i, 3)
					: new string(CdsSequence, CdsSequence.Length - 3 * (i + 1), 3);
				protein[i] = (Transcript.Orient ? Aa.Codon2Aa : Aa.Codon2AaRevComp).TryGetValue(codon, out char a) ? a : 'X';
			}
			Calling.Write(s, Transcript.ProteinId, string.Join(";", Transcript.Variants.Select(v => v.ToString())), protein);
		}
	}
}
