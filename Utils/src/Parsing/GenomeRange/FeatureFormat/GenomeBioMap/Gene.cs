/*
 * A gene built either from parsed parts or from a BinaryReader. Write saves the fields in the same
 * order the reading constructor expects. The optional protein ids and protein graph are each
 * preceded by a boolean presence flag. Transcript start and end come from the transcript graph,
 * which must be present. Score is not saved and stays null until a caller sets it.
 */
using System.IO;
using Utils.Parsing.GenomeRange.FeatureFormat.EnsembleAttributes;

namespace Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap
{
	/// <summary>
	/// A gene with the splice graphs of its transcripts and of its proteins (null when it has
	/// none). Score holds the read count per file; the counting caller sizes it.
	/// </summary>
	public class Gene : ISavable
	{
		public string Chr { get; }
		public bool Orientation { get; }
		public string Id { get; }
		public string[] TranscriptIds { get; }
		public string[] ProteinIds { get; }
		public SpliceGraph TranscriptSpliceGraph { get; }
		public SpliceGraph ProteinSpliceGraph { get; }
		public BioTypeEnum BioType { get; }
		public string Name { get; }
		public string GeneSource { get; }
		/// <summary>
		/// Score is not written by Write, so a loaded gene has no scores.
		/// </summary>
		public int[] Score { get; set; }
		public uint TranscriptStart => TranscriptSpliceGraph.Start;
		public uint TranscriptEnd => TranscriptSpliceGraph.End;
		/// <summary>
		/// When there is no protein graph this gives 0, which can't be told apart from a real start
		/// at 0.
		/// </summary>
		public uint ProteinStart => ProteinSpliceGraph?.Start ?? 0;
		public uint ProteinEnd => ProteinSpliceGraph?.End ?? 0;

		public Gene(string chr, bool orientation, string id, string[] transcriptIds, string[] proteinIds,
			SpliceGraph transcriptSpliceGraph, SpliceGraph proteinSpliceGraph, BioTypeEnum bioType, string name,
			string geneSource)
		{
			Chr = chr;
			Orientation = orientation;
			Id = id;
			TranscriptIds = transcriptIds;
			ProteinIds = proteinIds;
			TranscriptSpliceGraph = transcriptSpliceGraph;
			ProteinSpliceGraph = proteinSpliceGraph;
			BioType = bioType;
			Name = name;
			GeneSource = geneSource;
		}

		public Gene(BinaryReader reader)
		{
			Chr = reader.ReadString();
			Orientation = reader.ReadBoolean();
			Id = reader.ReadString();
			TranscriptIds = ReadStrings(reader);
			// The flag must be read before the optional list, matching Write's order.
			ProteinIds = reader.ReadBoolean() ? ReadStrings(reader) : null;
			TranscriptSpliceGraph = new SpliceGraph(reader);
			ProteinSpliceGraph = reader.ReadBoolean() ? new SpliceGraph(reader) : null;
			// The int is cast without a check, so an out-of-range value comes back as an unnamed
			// enum value.
			BioType = (BioTypeEnum) reader.ReadInt32();
			Name = reader.ReadString();
			GeneSource = reader.ReadString();
		}

		private static string[] ReadStrings(BinaryReader reader)
		{
			string[] s = new string[reader.ReadInt32()];
			for (int i = 0; i < s.Length; i++)
			{
				s[i] = reader.ReadString();
			}
			return s;
		}

		private static void WriteStrings(BinaryWriter writer, string[] s)
		{
			writer.Write(s.Length);
			foreach (string x in s)
			{
				writer.Write(x);
			}
		}

		/// <summary>
		/// The field order here must mirror the reading constructor exactly; any change breaks
		/// loading of existing files.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			writer.Write(Chr);
			writer.Write(Orientation);
			writer.Write(Id);
			WriteStrings(writer, TranscriptIds);
			writer.Write(ProteinIds != null);
			if (ProteinIds != null)
			{
				WriteStrings(writer, ProteinIds);
			}
			TranscriptSpliceGraph.Write(writer);
			writer.Write(ProteinSpliceGraph != null);
			ProteinSpliceGraph?.Write(writer);
			writer.Write((int) BioType);
			writer.Write(Name);
			writer.Write(GeneSource);
		}
	}
}
