/*
 * A coding segment with its frame and CCDS id, saved as start, end, frame, id.
 */
using System.IO;

namespace Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap
{
	/// <summary>
	/// A coding segment; Frame is -1 when the annotation gives none.
	/// </summary>
	public class Cds : Range, ISavable
	{
		public sbyte Frame { get; }
		public string CcdsId { get; }

		public Cds(uint start, uint end, sbyte frame, string ccdsId = "")
		{
			Start = start;
			End = end;
			Frame = frame;
			CcdsId = ccdsId;
		}

		/// <summary>
		/// C# evaluates arguments left to right, so the reads follow Write's field order.
		/// </summary>
		public Cds(BinaryReader reader) : this(reader.ReadUInt32(), reader.ReadUInt32(), reader.ReadSByte(),
			reader.ReadString())
		{
		}

		public void Write(BinaryWriter writer)
		{
			writer.Write(Start);
			writer.Write(End);
			writer.Write(Frame);
			writer.Write(CcdsId);
		}
	}
}
