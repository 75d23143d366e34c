/*
 * A transcript with its exons kept sorted by start. The parsing constructor sorts the exons and
 * replaces null protein ids or tags with empty arrays, so Write can loop without null checks. The
 * reading constructor takes exons in saved order without re-sorting. Because Write saves exons in
 * their sorted order, loaded transcripts stay sorted too.
 */
using System.IO;
using System.Linq;
using Utils.Parsing.GenomeRange.FeatureFormat.EnsembleAttributes;

namespace Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap
{
	/// <summary>
	/// A transcript with its exons sorted by start; missing protein ids and tags become empty.
	/// </summary>
	public class Transcript : ISavable
	{
		public string Id { get; }
		public string GeneId { get; }
		public string[] ProteinIds { get; }
		public Exon[] Exons { get; }
		public BioTypeEnum BioType { get; }
		public string Name { get; }
		public TagEnum[] Tags { get; }

		public Transcript(string id, string geneId, string[] proteinIds, Exon[] exons, BioTypeEnum bioType,
			string name, TagEnum[] tags)
		{
			Id = id;
			GeneId = geneId;
			ProteinIds = proteinIds ?? new string[0];
			// OrderBy is stable, so exons with the same start keep their input order.
			Exons = exons.OrderBy(x => x.Start).ToArray();
			BioType = bioType;
			Name = name;
			Tags = tags ?? new TagEnum[0];
		}

		/// <summary>
		/// Reads in Write's order: each list comes with an int32 count, and the enums are stored as
		/// int32.
		/// </summary>
		public Transcript(BinaryReader reader)
		{
			Id = reader.ReadString();
			GeneId = reader.ReadString();
			ProteinIds = new string[reader.ReadInt32()];
			for (int i = 0; i < ProteinIds.Length; i++)
			{
				ProteinIds[i] = reader.ReadString();
			}
			Exons = new Exon[reader.ReadInt32()];
			for (int i = 0; i < Exons.Length; i++)
			{
				Exons[i] = new Exon(reader);
			}
			BioType = (BioTypeEnum) reader.ReadInt32();
			Name = reader.ReadString();
			Tags = new TagEnum[reader.ReadInt32()];
			for (int i = 0; i < Tags.Length; i++)
			{
				Tags[i] = (TagEnum) reader.ReadInt32();
			}
		}

		public void Write(BinaryWriter writer)
		{
			writer.Write(Id);
			writer.Write(GeneId);
			writer.Write(ProteinIds.Length);
			foreach (string p in ProteinIds)
			{
				writer.Write(p);
			}
			writer.Write(Exons.Length);
			foreach (Exon e in Exons)
			{
				e.Write(writer);
			}
			writer.Write((int) BioType);
			writer.Write(Name);
			writer.Write(Tags.Length);
			foreach (TagEnum t in Tags)
			{
				writer.Write((int) t);
			}
		}
	}
}
