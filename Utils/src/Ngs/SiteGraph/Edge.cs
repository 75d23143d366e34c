/*
 * Directed link between two graph nodes, with Partition marking the transcripts that use it.
 * Ordering by From, then To, then Partition is what Graph relies on for sorting and for the binary
 * search in CollapseUninformative, which also rewires To in place.
 */
using System;

namespace Utils.Ngs.SiteGraph
{
	public class Edge : IComparable<Edge>
	{
		public Node From;
		public Node To;

		public BitArrayM Partition;

		public Edge(Node from, Node to, BitArrayM partition)
		{
			From = from;
			To = to;
			Partition = partition;
		}

		public int CompareTo(Edge other)
		{
			if (other == null) return 1;
			var res = From.CompareTo(other.From);
			if (res == 0) res = To.CompareTo(other.To);
			if (res == 0) res = Partition.CompareTo(other.Partition);
			return res;
		}
	}
}
