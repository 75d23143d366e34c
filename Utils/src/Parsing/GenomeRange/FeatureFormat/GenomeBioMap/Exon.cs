/*
 * An exon range with its id, saved as start, end, id and read back in that order.
 */
using System.IO;

namespace Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap
{
	public class Exon : Range, ISavable
	{
		public string Id { get; }

		public Exon(uint start, uint end, string id)
		{
			Start = start;
			End = end;
			Id = id;
		}

		public Exon(BinaryReader reader) : this(reader.ReadUInt32(), reader.ReadUInt32(), reader.ReadString())
		{
		}

		public void Write(BinaryWriter writer)
		{
			writer.Write(Start);
			writer.Write(End);
			writer.Write(Id);
		}
	}
}
