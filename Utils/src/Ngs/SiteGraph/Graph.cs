/*
 * Builds a directed graph of splice sites: a root node at int.MinValue, one node per site in
 * sorted order, and a leaf node at int.MaxValue. Each transcript links the consecutive sites it
 * contains and sets its bit in the shared edge's Partition. FinalSort keeps Nodes and Edges
 * sorted, which CompareTo and the binary search in CollapseUninformative rely on. Clone copies
 * nodes and edges while sharing Site objects. CollapseUninformative works on a clone to bypass
 * nodes that have one incoming and one outgoing edge, and reports which new objects came from
 * which originals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils.Ngs.SiteGraph
{
	public class Graph : ICloneable, IComparable<Graph>
	{
		public Node[] Nodes;
		public Edge[] Edges;

		/// <summary>
		/// The transcript count is the root's bitset Length.
		/// </summary>
		public int Ntranscripts => Nodes[0].Site.Transcripts.Length;

		public Graph(Node[] nodes, Edge[] edges)
		{
			Nodes = nodes;
			Edges = edges;
			FinalSort();
		}

		public Graph(Site[] sites)
		{
			// sites must be non-empty, and every site's Transcripts set should have this length.
			var ntranscripts = sites[0].Transcripts.Length;

			Nodes = new Node[sites.Length + 2];
			Nodes[0] = new Node(new Site(int.MinValue, SiteType.Root, new BitArrayM(ntranscripts, true)), null, null);
			// Sorts the caller's array in place by position, then type; node i then holds sites[i
			// - 1].
			Array.Sort(sites);
			for (var i = 1; i < Nodes.Length - 1; i++)
			{
				Nodes[i] = new Node(sites[i - 1], null, null);
			}
			Nodes[Nodes.Length - 1] = new Node(new Site(int.MaxValue, SiteType.Leaf, new BitArrayM(ntranscripts, true)), null, null);

			var tmpEdges = new SortedSet<Edge>();
			var tmpOutEdges = new SortedSet<Edge>[Nodes.Length];
			var tmpInEdges = new SortedSet<Edge>[Nodes.Length];
			for (var i = 0; i < Nodes.Length; i++)
			{
				tmpInEdges[i] = new SortedSet<Edge>();
				tmpOutEdges[i] = new SortedSet<Edge>();
			}

			// Example: with three sites and a transcript containing the first and third, the walk
			// makes the edges root to node 1, node 1 to node 3, and node 3 to the leaf (node 4).
			for (var index = 0; index < ntranscripts; index++)
			{
				var from = 0;
				var to = from + 1;
				// The inner loop skips sites the transcript lacks; the leaf is never skipped, so
				// every walk ends there.
				while (to != Nodes.Length)
				{
					while (to < Nodes.Length - 1 && !sites[to - 1].Transcripts[index]) to++;
					// The search is linear over all edges and matches by the end nodes, so sites that
					// share a position but differ in type keep their own edges.
					var e = Find(tmpEdges, Nodes[from], Nodes[to]);
					if (e == null)
					{
						e = new Edge(Nodes[from], Nodes[to], new BitArrayM(ntranscripts, false));
						tmpInEdges[to].Add(e);
						tmpOutEdges[from].Add(e);
						tmpEdges.Add(e);
					}

					// Transcripts that use the same pair of nodes share one edge, each setting its
					// own bit.
					e.Partition.SetValue(index, true);
					from = to;
					to++;
				}
			}

			Edges = tmpEdges.ToArray();

			for (var i = 0; i < Nodes.Length; i++)
			{
				Nodes[i].SetInOutEdges(tmpInEdges[i].ToArray(), tmpOutEdges[i].ToArray());
			}

			FinalSort();
		}

		private void FinalSort()
		{
			Array.Sort(Nodes);
			Array.Sort(Edges);
		}

		private static Edge Find(IEnumerable<Edge> edges, Node from, Node to)
		{
			foreach (var e in edges)
			{
				if (e.From == from && e.To == to)
					return e;
			}

			return null;
		}

		public Graph CollapseUninformative(out Dictionary<Node, Node> new2OldNodes, out Dictionary<Edge, Edge> new2OldEdges)
		{
			var g = (Graph)Clone();

			var toRemove = new List<int>();
			var toRemove2 = new List<int>();

			//First one is ignored as it is the root, last one is ignored as it is leaf
			for (var i = 1; i < Nodes.Length - 1; i++)
			{
				// Degrees are read from this graph while rewiring happens in g; the clone keeps
				// the same node and edge order, so index i addresses the same item in both.
				if (Nodes[i].InDeg != 1 || Nodes[i].OutDeg != 1) continue;

				toRemove.Add(i);

				var curNode = g.Nodes[i];
				var inEdge = curNode.InEdges[0];
				var outEdge = curNode.OutEdges[0];
				var nextNode = outEdge.To;
				// A to B to C becomes A to C by redirecting B's in-edge and dropping B's out-edge.
				// In a chain, the redirected edge becomes the next node's in-edge, so A to B to C
				// to D ends as one edge from A to D.
				inEdge.To = nextNode;

				for (var j = 0; j < nextNode.InEdges.Length; j++)
				{
					if (nextNode.InEdges[j] == outEdge)
					{
						nextNode.InEdges[j] = inEdge;
						break;
					}
				}

				// Nodes are visited in sorted order and each out-edge starts at the current node,
				// so these indices come out ascending, as the merge loop below needs.
				toRemove2.Add(Array.BinarySearch(Edges, outEdge));
			}

			var nodesResult = new Node[Nodes.Length - toRemove.Count];
			new2OldNodes = new Dictionary<Node, Node>(nodesResult.Length);
			var edgesResult = new Edge[Edges.Length - toRemove2.Count];
			new2OldEdges = new Dictionary<Edge, Edge>(edgesResult.Length);

			// j0 counts the items removed so far, shifting each kept item down by that many
			// places.
			var j0 = 0;
			for (var i = 0; i < Nodes.Length; i++)
			{
				if (j0 < toRemove.Count && i == toRemove[j0])
				{
					j0++;
				}
				else
				{
					nodesResult[i - j0] = g.Nodes[i];
					// After rewiring, a kept edge may have a different To than the original it
					// maps to.
					new2OldNodes.Add(g.Nodes[i], Nodes[i]);
				}
			}

			j0 = 0;
			for (var i = 0; i < g.Edges.Length; i++)
			{
				if (j0 < toRemove2.Count && i == toRemove2[j0])
				{
					j0++;
				}
				else
				{
					edgesResult[i - j0] = g.Edges[i];
					new2OldEdges.Add(g.Edges[i], Edges[i]);
				}
			}

			g.Nodes = nodesResult;
			g.Edges = edgesResult;
			return g;
		}

		public object Clone()
		{
			var nodes = new Node[Nodes.Length];
			var edges = new Edge[Edges.Length];
			var old2NewNodes = new Dictionary<Node, Node>();
			var old2NewEdges = new Dictionary<Edge, Edge>();

			for (var i = 0; i < Nodes.Length; i++)
			{
				// Site objects are shared while Partition sets are cloned; the new Graph sorts
				// again.
				nodes[i] = new Node(Nodes[i].Site, null, null);
				old2NewNodes.Add(Nodes[i], nodes[i]);
			}
			for (var i = 0; i < Edges.Length; i++)
			{
				edges[i] = new Edge(old2NewNodes[Edges[i].From], old2NewNodes[Edges[i].To], (BitArrayM)Edges[i].Partition.Clone());
				old2NewEdges.Add(Edges[i], edges[i]);
			}
			for (var i = 0; i < Nodes.Length; i++)
			{
				var inEdges = new Edge[Nodes[i].InEdges.Length];
				var outEdges = new Edge[Nodes[i].OutEdges.Length];
				for (var j = 0; j < inEdges.Length; j++)
				{
					inEdges[j] = old2NewEdges[Nodes[i].InEdges[j]];
				}
				for (var j = 0; j < outEdges.Length; j++)
				{
					outEdges[j] = old2NewEdges[Nodes[i].OutEdges[j]];
				}

				nodes[i].SetInOutEdges(inEdges, outEdges);
			}

			return new Graph(nodes, edges);
		}

		public int CompareTo(Graph other)
		{
			// Compares node count, then nodes, then edge count, then edges, in order.
			var res = Nodes.Length.CompareTo(other.Nodes.Length);
			if (res != 0) return res;

			for (var i = 0; i < Nodes.Length; i++)
			{
				res = Nodes[i].CompareTo(other.Nodes[i]);
				if (res != 0) return res;
			}

			res = Edges.Length.CompareTo(other.Edges.Length);
			if (res != 0) return res;

			for (var i = 0; i < Edges.Length; i++)
			{
				res = Edges[i].CompareTo(other.Edges[i]);
				if (res != 0) return res;
			}

			return 0;
		}
	}
}
