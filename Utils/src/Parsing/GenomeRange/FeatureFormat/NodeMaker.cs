using System.Collections.Generic;

namespace Utils.Parsing.GenomeRange.FeatureFormat
{
	/// <summary>
	/// A segment while the splice graph is built; its edge maps are filled by SpliceGraph.
	/// </summary>
	public class NodeMaker
	{
		public uint Start { get; }
		public uint End { get; }
		public int Id { get; }
		public Dictionary<uint, int> Distance2EdgeId { get; } = new Dictionary<uint, int>();
		public Dictionary<int, int> NodeToId2EdgeId { get; } = new Dictionary<int, int>();

		public NodeMaker(uint start, uint end, int id)
		{
			Start = start;
			End = end;
			Id = id;
		}
	}
}
