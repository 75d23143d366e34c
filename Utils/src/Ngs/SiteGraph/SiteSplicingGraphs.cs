/*
 * Finds alternative splicing events in a graph of splice sites. Each event is a group of two or
 * more paths that leave a common earlier node and end at the same later node, and each path
 * carries a BitArrayM partition of the transcripts that take it. SiteSpliceGraph builds a Graph
 * from the sites and calls CollapseUninformative to get a reduced graph. It runs a backward search
 * from every node with several in-edges, and SplitPartitions moves the candidate paths one node
 * further upstream at each step. The paths it finds are translated back through reduceMap,
 * expanded into site sequences by Path.GetFullPath, and stored as SitePath arrays inside
 * AlternativeSpliceEvent objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils.Ngs.SiteGraph
{
    /// <summary>
    /// One path of an event, given as its full site sequence together with the transcripts that
    /// follow it.
    /// </summary>
    public class SitePath : IComparable<SitePath>
    {
        public Site[] Sites;
        public BitArrayM Partition;
        public SitePath(Site[] sites, BitArrayM partition)
        {
            Sites = sites;
            Partition = partition;
        }

        /// <summary>
        /// Orders paths by their inner sites, from index 1 up to the second-to-last site of the
        /// shorter path, so both end sites are skipped. If all compared sites match, paths of equal
        /// length fall back to Partition; otherwise the path whose inner sites ran out first sorts
        /// lower. Example: lengths 3 and 4 give l1=2 and l2=3; only Sites[1] is compared, the loop
        /// stops at i=2 == l1, and the 3-site path returns -1.
        /// </summary>
        public int CompareTo(SitePath other)
        {
            var l1 = Sites.Length - 1;
            var l2 = other.Sites.Length - 1;
            int i = 1;
            for (; i < l1 && i < l2; i++)
            {
                var val = Sites[i].CompareTo(other.Sites[i]);
                if (val != 0)
                    return val;
            }
            if (l2 == l1)
            {
                return Partition.CompareTo(other.Partition);
            }
            else
            {
                // i equals l1 only when this path's inner sites were used up. The final else
                // covers paths too short for the loop to run at all, such as a one-site path
                // (l1=0) against a three-site path.
                if (i == l1)
                {
                    return -1;
                }
                else
                {
                    if (i == l2)
                    {
                        return 1;
                    }
                    else
                    {
                        return Partition.CompareTo(other.Partition);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same inner-site loop as CompareTo but returns 0 once the shorter path's inner
        /// sites all match, ignoring both length and Partition.
        /// </summary>
        public int CompareJustSites(SitePath other)
        {
            var l1 = Sites.Length - 1;
            var l2 = other.Sites.Length - 1;

            for (int i = 1; i < l1 && i < l2; i++)
            {
                var val = Sites[i].CompareTo(other.Sites[i]);
                if (val != 0)
                    return val;
            }

            return 0;
        }
    }

    /// <summary>
    /// A segment between two nodes, limited to the transcripts in Partition. During the search From
    /// is moved upstream while To stays fixed.
    /// </summary>
    public class Path : IComparable<Path>, ICloneable
    {
        public Node From;
        public Node To;
        public BitArrayM Partition;

        public Path(Node nodeFrom, Node nodeTo, BitArrayM partition)
        {
            From = nodeFrom;
            To = nodeTo;
            Partition = partition;
        }

        /// <summary>
        /// Rebuilds the node sequence by walking forward from From until To is reached, and the
        /// result includes both ends. At each node it takes the first out-edge for which
        /// Partition.IsPartOf(edge.Partition) holds. The walk relies on such an edge existing at
        /// every node before To.
        /// </summary>
        public Node[] GetFullPath()
        {
            var path = new List<Node>();

            var from = From;
            var to = To;

            path.Add(from);

            while (from != to)
            {
                foreach (var edge in from.OutEdges)
                {
                    if (!Partition.IsPartOf(edge.Partition))
                        continue;
                    from = edge.To;
                    break;
                }
                path.Add(from);
            }

            return path.ToArray();
        }

        /// <summary>
        /// Orders by From node, then by To node, then by Partition.
        /// </summary>
        public int CompareTo(Path other)
        {
            int val = From.CompareTo(other.From);
            if (val != 0)
                return val;

            val = To.CompareTo(other.To);
            if (val != 0)
                return val;

            return Partition.CompareTo(other.Partition);
        }

        /// <summary>
        /// Partition goes through BitArrayM.Clone instead of being shared by reference, while From
        /// and To stay shared node references.
        /// </summary>
        public object Clone()
        {
            return new Path(From, To, (BitArrayM)Partition.Clone());
        }
    }

    public class SiteSpliceGraph
    {
        #region filed & properties

        private Graph _graph;
        public Site[] Sites { get; }
        public AlternativeSpliceEvent[] AlternativeSpliceEvents { get; internal set; }
        #endregion

        #region constructor

        /// <summary>
        /// Sites is read back from the built graph's nodes, so its length and order follow
        /// Graph.Nodes rather than the input array.
        /// </summary>
        public SiteSpliceGraph(Site[] sites)
        {
            _graph = new Graph(sites);
            Sites = new Site[_graph.Nodes.Length];
            for (int s = 0; s < _graph.Nodes.Length; s++)
            {
                Sites[s] = _graph.Nodes[s].Site;
            }
        }
        #endregion

        /// <summary>
        /// Replaces AlternativeSpliceEvents with the events found in the reduced graph. Each
        /// event's paths come back with endpoints in the reduced graph, and reduceMap translates
        /// those endpoints before GetFullPath lists every site in between.
        /// </summary>
        public void FindAlternativeSpliceEvents(bool onlyInternal = true)
        {
            var reducedGraph = _graph.CollapseUninformative(out var reduceMap, out var backEdgeMap);
            var alternativeSpliceEvents = new List<AlternativeSpliceEvent>();

            foreach (var e in FindAlternativeSpliceEventsImpl(reducedGraph, onlyInternal))
            {
                var sitePaths = new SitePath[e.Length];
                Site[] sites;

                for (int p = 0; p < e.Length; p++)
                {
                    // The yielded paths are clones, so overwriting From and To here leaves the
                    // search's working paths untouched.
                    var path = e[p];
                    path.From = reduceMap[path.From];
                    path.To = reduceMap[path.To];
                    var sPaths = path.GetFullPath();
                    sites = new Site[sPaths.Length];

                    for (int i = 0; i < sPaths.Length; i++)
                    {
                        sites[i] = sPaths[i].Site;
                    }

                    sitePaths[p] = new SitePath(sites, path.Partition);
                }

                alternativeSpliceEvents.Add(new AlternativeSpliceEvent(sitePaths));
            }

            AlternativeSpliceEvents= alternativeSpliceEvents.ToArray();
        }

        /// <summary>
        /// Lazily yields events and treats lower node indices as upstream. For each target t it
        /// starts one path per in-edge at that edge's source, then steps back through earlier
        /// nodes. An event is reported when two or more paths meet at the same earlier node ns and
        /// no node in between is shared by all of their transcripts.
        /// </summary>
        private static IEnumerable<Path[]> FindAlternativeSpliceEventsImpl(Graph g, bool onlyInternal = true)
        {
            // With onlyInternal, the first node can't start a path and the last node can't be a
            // target.
            int start = onlyInternal ? 1 : 0;
            int end = onlyInternal ? g.Nodes.Length - 1 : g.Nodes.Length;
            var paths = new List<Path>(g.Ntranscripts);
            var selectedPaths = new List<Path>(g.Ntranscripts);
            // Scratch bit array that is reused for the union of the selected partitions of every
            // candidate.
            var tmp = new BitArrayM(g.Ntranscripts, false);
            for (int t = start; t < end; t++)
            {
                var nt = g.Nodes[t];
                var inEdges = nt.InEdges;
                // A node needs at least two in-edges to end alternative paths. Nodes with more
                // in-edges than there are transcripts are skipped too.
                if (2 > inEdges.Length || inEdges.Length > g.Ntranscripts)
                    continue;

                // Partitions are cloned because SplitPartitions narrows them in place with And.
                foreach (var e in inEdges)
                {
                    paths.Add(new Path(e.From, e.To, (BitArrayM)e.Partition.Clone()));
                }

                for (int s = t - 1; s >= start; s--)
                {
                    var ns = g.Nodes[s];
                    // An earlier node that shares no transcripts with the target can't start any
                    // of the target's paths.
                    if (ns.Site.Transcripts.IsIntersectEmpty(nt.Site.Transcripts))
                        continue;

                    selectedPaths.Clear();
                    // Only paths that currently start at ns, and whose transcripts all pass
                    // through ns, are candidates.
                    foreach (var path in paths)
                    {
                        if (path.From == ns && path.Partition.IsPartOf(ns.Site.Transcripts))
                        {
                            selectedPaths.Add(path);
                        }
                    }

                    if (selectedPaths.Count == 0)
                        continue;

                    if (selectedPaths.Count != 1)
                    {
                        var occuredBeforeTerminal = false;
                        // Collects in tmp the union of every selected partition, starting from the
                        // first two.
                        selectedPaths[0].Partition.Or(selectedPaths[1].Partition, tmp);
                        for (int i = 2; i < selectedPaths.Count; i++)
                        {
                            tmp.Or(selectedPaths[i].Partition);
                        }

                        // If all selected transcripts also pass through one node strictly between
                        // ns and t, then ns is not where these paths separate, and no event is
                        // reported for ns.
                        for (int i = s + 1; i < t; i++)
                        {
                            if (!tmp.IsPartOf(g.Nodes[i].Site.Transcripts))
                                continue;
                            occuredBeforeTerminal = true;
                            break;
                        }

                        if (!occuredBeforeTerminal)
                        {
                            // Clones are yielded because the caller rewrites From and To, and
                            // SplitPartitions keeps moving the working paths after this yield.
                            var finalPaths = new Path[selectedPaths.Count];
                            for (int i = 0; i < finalPaths.Length; i++)
                            {
                                finalPaths[i] = (Path)selectedPaths[i].Clone();
                            }
                            yield return finalPaths;
                        }
                    }

                    // When every transcript of t is also one of ns's transcripts, the backward
                    // walk for t ends at ns.
                    if (ns.Site.Transcripts.IsSame(nt.Site.Transcripts))
                        break;

                    // Steps the selected paths back through ns's in-edges. This runs when only one
                    // path was selected and also after an event was reported.
                    SplitPartitions(paths, selectedPaths, ns);
                }

                // paths is reused for every target, so it is emptied before the next t.
                paths.Clear();
            }
        }
        #region helper
        /// <summary>
        /// For each selected path, every in-edge of node whose partition overlaps the path's
        /// partition yields a path that starts at that edge's source and carries the intersection.
        /// The first overlapping edge reuses the path object; each further edge adds a clone to
        /// paths. A path that overlaps no in-edge is left unchanged. Example: path {A,B,C} with
        /// in-edges e0 {A} and e1 {B,C} gives a clone from e1.From with {B,C}, and the path moves
        /// to e0.From with {A}.
        /// </summary>
        private static void SplitPartitions(List<Path> paths, List<Path> selPaths, Node node)
        {
            foreach (var path in selPaths)
            {
                int newPathIndex = -1;
                for (int i = 0; i < node.InEdges.Length; i++)
                {
                    if (path.Partition.IsIntersectEmpty(node.InEdges[i].Partition))
                        continue;

                    // The first overlap is only remembered here. The path itself is narrowed after
                    // the loop, so the clones made below still copy its full partition.
                    if (newPathIndex == -1)
                    {
                        newPathIndex = i;
                        continue;
                    }

                    var newPath = (Path)path.Clone();
                    newPath.From = node.InEdges[i].From;
                    // Stores in the clone's partition its overlap with this in-edge's transcripts.
                    newPath.Partition.And(node.InEdges[i].Partition, newPath.Partition);
                    paths.Add(newPath);
                }

                if (newPathIndex == -1)
                    continue;

                // Moves the path itself to the first overlapping edge's source and narrows it the
                // same way.
                path.From = node.InEdges[newPathIndex].From;
                path.Partition.And(node.InEdges[newPathIndex].Partition, path.Partition);
            }
        }
        #endregion
    }
}
