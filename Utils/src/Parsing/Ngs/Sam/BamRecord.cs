using System;
using Utils.Ngs.Alignment;

namespace Utils.Parsing.Ngs.Sam
{
	/// <summary>
	/// The fields of one BAM record (the bytes start with its int32 block_size) used for counting.
	/// Pos is 0-based and PosEnd exclusive.
	/// </summary>
	public class BamRecord
	{
		public int RefId { get; }
		public int Pos { get; }
		public int PosEnd { get; }
		public byte Mapq { get; }
		public int Flag { get; }
		public byte[] CigarB { get; }

		public BamRecord(byte[] b)
		{
			RefId = BitConverter.ToInt32(b, 4);
			Pos = BitConverter.ToInt32(b, 8);
			Mapq = b[13];
			Flag = BitConverter.ToUInt16(b, 18);
			CigarB = new byte[BitConverter.ToUInt16(b, 16) * 4];
			Array.Copy(b, 36 + b[12], CigarB, 0, CigarB.Length);
			PosEnd = Pos + Cigar.GetTemplateLen(CigarB);
		}
	}
}
