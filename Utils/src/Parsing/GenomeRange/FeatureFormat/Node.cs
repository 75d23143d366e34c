using System.Collections.Generic;
using System.IO;

namespace Utils.Parsing.GenomeRange.FeatureFormat
{
	/// <summary>
	/// A segment of a splice graph. Distance2EdgeId maps the gap in bases to the next segment onto
	/// the id of the edge leaving this one, NodeToId2EdgeId the target segment onto it. IsLast: no
	/// edge leaves the segment in walking direction.
	/// </summary>
	public class Node : Range, ISavable
	{
		public int Id { get; }
		public int[] Score { get; set; }
		public Dictionary<uint, int> Distance2EdgeId { get; }
		public Dictionary<int, int> NodeToId2EdgeId { get; }
		public bool IsLast => NodeToId2EdgeId.Count == 0;

		public Node(NodeMaker maker)
		{
			Id = maker.Id;
			Start = maker.Start;
			End = maker.End;
			Score = new int[0];
			Distance2EdgeId = maker.Distance2EdgeId;
			NodeToId2EdgeId = maker.NodeToId2EdgeId;
		}

		public Node(BinaryReader reader)
		{
			Id = reader.ReadInt32();
			Start = reader.ReadUInt32();
			End = reader.ReadUInt32();
			Score = new int[reader.ReadInt32()];
			for (int i = 0; i < Score.Length; i++)
			{
				Score[i] = reader.ReadInt32();
			}
			Distance2EdgeId = new Dictionary<uint, int>();
			for (int n = reader.ReadInt32(); n > 0; n--)
			{
				Distance2EdgeId.Add(reader.ReadUInt32(), reader.ReadInt32());
			}
			NodeToId2EdgeId = new Dictionary<int, int>();
			for (int n = reader.ReadInt32(); n > 0; n--)
			{
				NodeToId2EdgeId.Add(reader.ReadInt32(), reader.ReadInt32());
			}
		}

		public void Write(BinaryWriter writer)
		{
			writer.Write(Id);
			writer.Write(Start);
			writer.Write(End);
			writer.Write(Score.Length);
			foreach (int s in Score)
			{
				writer.Write(s);
			}
			writer.Write(Distance2EdgeId.Count);
			foreach (KeyValuePair<uint, int> kv in Distance2EdgeId)
			{
				writer.Write(kv.Key);
				writer.Write(kv.Value);
			}
			writer.Write(NodeToId2EdgeId.Count);
			foreach (KeyValuePair<int, int> kv in NodeToId2EdgeId)
			{
				writer.Write(kv.Key);
				writer.Write(kv.Value);
			}
		}
	}
}
