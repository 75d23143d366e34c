/*
 * Graph vertex that wraps a Site together with its in- and out-edge arrays. SetInOutEdges stores
 * sorted copies, so later changes to the callers' arrays are not seen. Null edge arrays mean not
 * yet set and report a degree of -1, as distinct from zero. Nodes order by their Site.
 */
using System;

namespace Utils.Ngs.SiteGraph
{
	public class Node : IComparable<Node>
	{
		public Site Site;
		public Edge[] InEdges { get; private set; }
		public Edge[] OutEdges { get; private set; }
		public int InDeg => InEdges?.Length ?? -1;
		public int OutDeg => OutEdges?.Length ?? -1;

		public Node(Site s, Edge[] inEdge, Edge[] outEdge)
		{
			Site = s;
			SetInOutEdges(inEdge, outEdge);
		}

		public void SetInOutEdges(Edge[] inEdge, Edge[] outEdge)
		{
			if (inEdge != null)
			{
				InEdges = new Edge[inEdge.Length];
				inEdge.CopyTo(InEdges, 0);
				Array.Sort(InEdges, (x, y) => x.CompareTo(y));
			}
			else
			{
				InEdges = null;
			}

			if (outEdge != null)
			{
				OutEdges = new Edge[outEdge.Length];
				outEdge.CopyTo(OutEdges, 0);
				Array.Sort(OutEdges, (x, y) => x.CompareTo(y));
			}
			else
			{
				OutEdges = null;
			}
		}

		public int CompareTo(Node other)
		{
			return other == null ? 1 : Site.CompareTo(other.Site);
		}
	}
}
