/*
 * Builds a permutation of n indices in which indices covered by no cluster come first, followed by
 * the members of clusters. Clusters that share members are collected into connected components, so
 * overlapping clusters end up next to each other. Each index is placed once, at its first
 * occurrence. Members are expected to lie in [0, n).
 */
using System;
using BaseLibS.Num;
using System.Collections.Generic;
namespace PluginBase.Biclust {
	public static class ClusterOrder {
		public static int[] GetPermutation(IList<HashSet<int>> clusters, int n) {
			var ccs = GetConnectedClusters(clusters);
			var order = GetComplement(clusters, n);
			var clusterOrder = new int[n];
			// Uncovered indices fill the front; the placed set then keeps members shared by
			// overlapping clusters from being written twice.
			Array.Copy(order, clusterOrder, order.Length);
			var pos = order.Length;
			var placed = new HashSet<int>();
			foreach (var cc in ccs) {
				foreach (var c in cc) {
					foreach (var i in clusters[c]) {
						if (placed.Add(i)) {
							clusterOrder[pos++] = i;
						}
					}
				}
			}
			return clusterOrder;
		}
		private static int[] GetComplement(IEnumerable<HashSet<int>> clusters, int n) {
			var indsInClusters = new HashSet<int>();
			foreach (var c in clusters) {
				indsInClusters.UnionWith(c);
			}
			return ArrayUtils.Complement(indsInClusters, n);
		}
		/// <summary>
		/// Components are seeded from the lowest cluster index not yet taken, so they appear in
		/// order of their first cluster.
		/// </summary>
		private static int[][] GetConnectedClusters(IList<HashSet<int>> clusters) {
			if (clusters.Count == 0) {
				return new int[0][];
			}
			var taken = new bool[clusters.Count];
			int next;
			var clustersInConnectedComponents = new List<int[]>();
			while ((next = GetNext(taken)) >= 0) {
				taken[next] = true;
				var connected = GetConnected(next, taken, clusters);
				clustersInConnectedComponents.Add(ArrayUtils.Concat(connected, next));
			}
			return clustersInConnectedComponents.ToArray();
		}
		/// <summary>
		/// Repeats full passes until one adds nothing, because a cluster skipped earlier may
		/// overlap a later addition. Example: A={1,2} as seed, B={5}, C={2,5}. The first pass adds
		/// C (union {1,2,5}), and the second pass adds B.
		/// </summary>
		private static IList<int> GetConnected(int seed, IList<bool> taken, IList<HashSet<int>> clusters) {
			var clus = new HashSet<int>(clusters[seed]);
			bool next;
			var connected = new List<int>();
			do {
				next = false;
				for (var i = 0; i < taken.Count; i++) {
					if (taken[i]) {
						continue;
					}
					if (clus.Overlaps(clusters[i])) {
						connected.Add(i);
						clus.UnionWith(clusters[i]);
						taken[i] = true;
						next = true;
					}
				}
			} while (next);
			return connected;
		}
		/// <summary>
		/// Returns the first untaken cluster index, or -1 when all are taken, which ends the
		/// component loop.
		/// </summary>
		private static int GetNext(IList<bool> taken) {
			for (var i = 0; i < taken.Count; i++) {
				if (!taken[i]) {
					return i;
				}
			}
			return -1;
		}
	}
}
