using System;
using Utils.Parsing.Dna;

namespace Utils.Parsing.Ngs.Sam
{
	/// <summary>
	/// A BAM record with its sequence and base qualities, for pileups.
	/// </summary>
	public class BamPileupRecord : BamRecord
	{
		private readonly byte[] record;
		private readonly int seqOffset;
		public byte[] Qual { get; }

		public BamPileupRecord(byte[] b) : base(b)
		{
			record = b;
			seqOffset = 36 + b[12] + CigarB.Length;
			int lSeq = BitConverter.ToInt32(b, 20);
			Qual = new byte[lSeq];
			Array.Copy(b, seqOffset + (lSeq + 1) / 2, Qual, 0, lSeq);
		}

		public BitArray16 GetBitArray16() => new BitArray16(record, seqOffset);
	}
}
