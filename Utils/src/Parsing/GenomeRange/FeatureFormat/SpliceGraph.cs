/*
 * Builds a splice graph from several variants' coordinate ranges and counts reads on it. MakeNodes
 * cuts the pooled ranges into non-overlapping segments, and MakeEdges links the consecutive
 * segments each variant uses and fills Topology[segment, variant]. Reads are mapped by walking
 * their CIGAR values through the segments, where each step to another segment is looked up by gap
 * distance in a node's Distance2EdgeId. The Add overloads taking a sample index raise node and
 * edge counts, while the boolean overloads only test whether a read fits. Orient sets the walk
 * direction: when true, edges run from lower to higher segment index, otherwise from higher to
 * lower. InitScores must size the count arrays before counting, and Write and the BinaryReader
 * constructor share one field order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utils.Ngs.Alignment;
using Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap;
using Utils.Parsing.Ngs.Sam;

namespace Utils.Parsing.GenomeRange.FeatureFormat {
    public class SpliceGraph {
        private int[] _firstNodes;
        public uint Start { get; }
        public uint End { get; }
        public Node[] Nodes { get; }
        public Edge[] Edges { get; }
        public string[] Names { get; }
        public bool[,] Topology { get; }
        public bool Orient { get; }
        /// <summary>
        /// For each variant, the index of its first segment in walk direction; Fits uses it to
        /// decide whether a read may overhang a segment start.
        /// </summary>
        public int[] FirstNodes { get; }

        /// <summary>
        /// Takes prebuilt parts as given. Start and End come from the first and last node, so nodes
        /// must be non-empty and in coordinate order. Topology is assigned before GetFirstNodes
        /// reads it.
        /// </summary>
        public SpliceGraph(Node[] nodes, Edge[] edges, string[] names, bool[,] topology, bool orient) {
            Nodes = nodes;
            Start = Nodes[0].Start;
            End = Nodes[Nodes.Length - 1].End;
            Edges = edges;
            Names = names;
            Topology = topology;
            Orient = orient;
            FirstNodes = GetFirstNodes();
        }

        /// <summary>
        /// Scans each Topology column from the low end when Orient is true and from the high end
        /// otherwise, so the entry is the variant's first segment in walk direction; the result is
        /// cached in _firstNodes. A variant that covers no segment makes the scan leave the array
        /// and throw IndexOutOfRangeException.
        /// </summary>
        private int[] GetFirstNodes() {
            if (_firstNodes != null) return _firstNodes;
            _firstNodes = new int[Names.Length];
            int i;
            if (Orient) {
                for (int j = 0; j < Names.Length; j++) {
                    i = 0;
                    while (!Topology[i, j]) {
                        i++;
                    }
                    _firstNodes[j] = i;
                }
            } else {
                for (int j = 0; j < Names.Length; j++) {
                    i = Nodes.Length - 1;
                    while (!Topology[i, j]) {
                        i--;
                    }
                    _firstNodes[j] = i;
                }
            }
            return _firstNodes;
        }

        /// <summary>
        /// A null list returns before any property is set, leaving them null and Orient false.
        /// Names[i] and column i of Topology both refer to transcripts[i].
        /// </summary>
        public SpliceGraph(List<Transcript> transcripts, bool orient) {
            if (transcripts == null) return;
            Orient = orient;
            Names = transcripts.Select(x => x.Id).ToArray();
            // Exons are keyed by GetLong so that an exon shared by several transcripts becomes one
            // range. The sorted dictionary then hands them to MakeNodes in key order.
            var ranges = new SortedDictionary<long, Range>();
            foreach (var transcript in transcripts) {
                foreach (var exon in transcript.Exons) {
                    if (!ranges.ContainsKey(exon.GetLong)) {
                        ranges.Add(exon.GetLong, exon);
                    }
                }
            }
            var nodeMaker = MakeNodes(ranges.Values.ToArray());
            // Rows are segments and columns are transcripts; MakeEdges marks the cells, and it
            // must do so before GetFirstNodes reads them.
            Topology = new bool[nodeMaker.Length, Names.Length];
            var rangesOfRanges = new Range[Names.Length][];
            for (int i = 0; i < Names.Length; i++) {
                rangesOfRanges[i] = new Range[transcripts[i].Exons.Length];
                for (int j = 0; j < rangesOfRanges[i].Length; j++) {
                    rangesOfRanges[i][j] = transcripts[i].Exons[j];
                }
            }
            // MakeEdges also fills Distance2EdgeId and NodeToId2EdgeId on the nodeMaker entries
            // before they are passed to Node.
            Edges = MakeEdges(rangesOfRanges, orient, Topology, nodeMaker);
            Nodes = new Node[nodeMaker.Length];
            for (int i = 0; i < nodeMaker.Length; i++) {
                Nodes[i] = new Node(nodeMaker[i]);
            }
            Start = Nodes[0].Start;
            End = Nodes[Nodes.Length - 1].End;
            FirstNodes = GetFirstNodes();
        }

        /// <summary>
        /// Same construction from CDS ranges. Orient is set before the early return, and an empty
        /// list also returns early, leaving the other properties null.
        /// </summary>
        public SpliceGraph(List<Protein> proteins, bool orient) {
            Orient = orient;
            if (proteins == null || proteins.Count == 0) return;
            Names = proteins.Select(x => x.Id).ToArray();
            var ranges = new SortedDictionary<long, Range>();
            foreach (var protein in proteins) {
                foreach (var cds in protein.Cdss) {
                    if (!ranges.ContainsKey(cds.GetLong)) {
                        ranges.Add(cds.GetLong, cds);
                    }
                }
            }
            var nodeMaker = MakeNodes(ranges.Values.ToArray());
            var topology = new bool[nodeMaker.Length, Names.Length];
            var rangesOfRanges = new Range[Names.Length][];
            for (int i = 0; i < Names.Length; i++) {
                rangesOfRanges[i] = new Range[proteins[i].Cdss.Length];
                for (int j = 0; j < rangesOfRanges[i].Length; j++) {
                    rangesOfRanges[i][j] = proteins[i].Cdss[j];
                }
            }
            Edges = MakeEdges(rangesOfRanges, orient, topology, nodeMaker);
            Nodes = new Node[nodeMaker.Length];
            for (int i = 0; i < nodeMaker.Length; i++) {
                Nodes[i] = new Node(nodeMaker[i]);
            }
            Start = Nodes[0].Start;
            End = Nodes[Nodes.Length - 1].End;
            // Topology is assigned from the local array only here, and this must come before
            // GetFirstNodes, which reads it.
            Topology = topology;
            FirstNodes = GetFirstNodes();
        }

        /// <summary>
        /// Reads fields in the order Write emits them: nodes, edges, names, the two Topology
        /// dimensions followed by its cells row by row, and Orient. At least one node is needed for
        /// Start and End.
        /// </summary>
        public SpliceGraph(BinaryReader reader) {
            var length = reader.ReadInt32();
            Nodes = new Node[length];
            for (int i = 0; i < length; i++) {
                Nodes[i] = new Node(reader);
            }
            Start = Nodes[0].Start;
            End = Nodes[Nodes.Length - 1].End;
            length = reader.ReadInt32();
            Edges = new Edge[length];
            for (int i = 0; i < length; i++) {
                Edges[i] = new Edge(reader);
            }
            length = reader.ReadInt32();
            Names = new string[length];
            for (int i = 0; i < length; i++) {
                Names[i] = reader.ReadString();
            }
            length = reader.ReadInt32();
            int length2 = reader.ReadInt32();
            Topology = new bool[length, length2];
            for (int i = 0; i < length; i++) {
                for (int j = 0; j < length2; j++) {
                    Topology[i, j] = reader.ReadBoolean();
                }
            }
            Orient = reader.ReadBoolean();
            FirstNodes = GetFirstNodes();
        }

        /// <summary>
        /// Sweeps the sorted start and end coordinates of the distinct ranges, keeping in sum the
        /// number of ranges open. Whenever at least one range is still open at a coordinate, it
        /// emits a segment from that coordinate to the next distinct one. Example: 100–200 and
        /// 150–300 give open counts 1, 2, 1, 0 at 100, 150, 200, 300, so segments 100–150, 150–200
        /// and 200–300 with ids 0 to 2. Ranges 100–200 and 300–400 give two segments and skip the
        /// gap where the count is 0. Adjacent segments share a coordinate, which later yields a gap
        /// distance of 0.
        /// </summary>
        private static NodeMaker[] MakeNodes(Range[] uniqRange) {
            var nodes = new List<NodeMaker>();
            var ranges = new uint[uniqRange.Length * 2];
            var flag = new bool[uniqRange.Length * 2];
            for (int i = 0; i < uniqRange.Length; i++) {
                ranges[2 * i] = uniqRange[i].Start;
                ranges[2 * i + 1] = uniqRange[i].End;
                flag[2 * i] = true;
                flag[2 * i + 1] = false;
            }
            // Sorts the coordinates and carries each start or end flag along with its coordinate.
            Array.Sort(ranges, flag);
            int id = 0;
            int sum = 0;
            int k = 0;
            while (k < uniqRange.Length * 2) {
                int j = k;
                // Consumes all entries at one coordinate together, so an end and a start at the
                // same position net to no change and give a single cut, not an empty segment.
                while (k < uniqRange.Length * 2 && ranges[k] == ranges[j]) {
                    sum += flag[k] ? 1 : -1;
                    k++;
                }
                if (k == uniqRange.Length * 2 || sum == 0) continue;
                // ranges[k] is now the next distinct coordinate, which becomes this segment's end.
                nodes.Add(new NodeMaker(ranges[j], ranges[k], id++));
            }
            return nodes.ToArray();
        }

        /// <returns>Id to Edge[index]</returns>
        private static Edge[] MakeEdges(Range[][] ranges, bool orient, bool[,] topology, NodeMaker[] nodeMaker) {
            // For each variant, walks its ranges in order and visits every segment inside each
            // range, linking it to the previously visited one. Because old carries over between
            // ranges, the last segment of one range links to the first of the next with a distance
            // equal to the gap, while segments cut from one range link with distance 0. Each edge
            // is stored on its source node under both its distance and its target index.
            var id = 0;
            var pair2Id = new Dictionary<long, int>();
            var pair2Index = new Dictionary<long, int>();
            var id2Pair = new Dictionary<int, long>();
            for (int i = 0; i < topology.GetLength(1); i++) {
                var j = 0;
                var old = -1;
                for (int k = 0; k < ranges[i].Length; k++) {
                    // Assumes each variant's ranges are sorted by coordinate and that every range
                    // starts on a segment boundary, which MakeNodes guarantees because it
                    // splits at every range end.
                    while (j != nodeMaker.Length && (ranges[i][k].Start > nodeMaker[j].Start || nodeMaker[j].End > ranges[i][k].End)) {
                        j++;
                    }
                    do {
                        if (old != -1) {
                            // The gap between the previous segment's end and this one's start: 0
                            // for touching segments, otherwise the skipped width.
                            var distance = nodeMaker[j].Start - nodeMaker[old].End;
                            if (orient) {
                                // The key packs the source in the high half and the target in the
                                // low half. With Orient, the source is the lower index old, so 2
                                // to 5 gives (2 << 32) | 5.
                                var pair = ((long)old << 32) | (uint)j;
                                if (!pair2Id.ContainsKey(pair)) {
                                    pair2Id.Add(pair, id);
                                    id2Pair.Add(id, pair);
                                    id++;
                                }
                                // Several variants can pass the same edge, and the check keeps the
                                // first entry. A given source and distance always lead to the same
                                // target, since the target starts at the source end plus the
                                // distance.
                                if (!nodeMaker[old].Distance2EdgeId.ContainsKey(distance)) {
                                    nodeMaker[old].Distance2EdgeId.Add(distance, pair2Id[pair]);
                                    nodeMaker[old].NodeToId2EdgeId.Add(j, pair2Id[pair]);
                                }
                            } else {
                                // Without Orient, the edge runs from the higher index j back to
                                // old. It is stored on j and keyed by old in NodeToId2EdgeId.
                                var pair = ((long)j << 32) | (uint)old;
                                if (!pair2Id.ContainsKey(pair)) {
                                    pair2Id.Add(pair, id);
                                    id2Pair.Add(id, pair);
                                    id++;
                                }
                                if (!nodeMaker[j].Distance2EdgeId.ContainsKey(distance)) {
                                    nodeMaker[j].Distance2EdgeId.Add(distance, pair2Id[pair]);
                                    nodeMaker[j].NodeToId2EdgeId.Add(old, pair2Id[pair]);
                                }
                            }
                        }
                        old = j;
                        // Marks that variant i uses segment j. Advancing j then lets the do-while
                        // continue only while the next segment lies inside the current range.
                        topology[j, i] = true;
                        j++;
                    } while (j != nodeMaker.Length && ranges[i][k].Start <= nodeMaker[j].Start && nodeMaker[j].End <= ranges[i][k].End);
                }
            }
            var index = 0;
            var result = new Edge[pair2Id.Count];
            // Renumbers edges in key order. id2Pair maps the provisional id back to its key and pair2Index
            // maps the key to the final index, so the node maps can be rewritten below.
            foreach (var kvp in pair2Id.OrderBy(x => x.Key)) {
                // The Edge Score starts empty; InitScores must size it before counts are added.
                result[index] = new Edge(index, ((int)(kvp.Key >> 32)), (int)kvp.Key);
                pair2Index[kvp.Key] = index;
                index++;
            }
            // Rewrites the provisional ids in every node's maps to the final indices. ToArray
            // copies the keys first because the dictionaries are written while looping.
            foreach (var n in nodeMaker) {
                foreach (var d in n.Distance2EdgeId.Keys.ToArray()) {
                    n.Distance2EdgeId[d] = pair2Index[id2Pair[n.Distance2EdgeId[d]]];
                }
                foreach (var nodeTo in n.NodeToId2EdgeId.Keys.ToArray()) {
                    n.NodeToId2EdgeId[nodeTo] = pair2Index[id2Pair[n.NodeToId2EdgeId[nodeTo]]];
                }
            }
            return result;
        }

        /// <summary>
        /// The field order must match the BinaryReader constructor, with Topology written row by
        /// row after its two dimensions.
        /// </summary>
        public void Write(BinaryWriter writer) {
            writer.Write(Nodes.Length);
            for (int i = 0; i < Nodes.Length; i++) {
                Nodes[i].Write(writer);
            }
            writer.Write(Edges.Length);
            for (int i = 0; i < Edges.Length; i++) {
                Edges[i].Write(writer);
            }
            writer.Write(Names.Length);
            for (int i = 0; i < Names.Length; i++) {
                writer.Write(Names[i]);
            }
            writer.Write(Topology.GetLength(0));
            writer.Write(Topology.GetLength(1));
            for (int i = 0; i < Topology.GetLength(0); i++) {
                for (int j = 0; j < Topology.GetLength(1); j++)
                    writer.Write(Topology[i, j]);
            }
            writer.Write(Orient);
        }

        public uint Min {
            get { return Nodes[0].Start; }
        }

        public uint Max {
            get { return Nodes.Last().End; }
        }

        /// <summary>
        /// Total node counts of sample i minus total edge counts. A read crossing an edge adds to
        /// both of its segments and to the edge, so subtracting edge counts counts it once: one
        /// read over segments 0 and 1 gives 2 − 1 = 1.
        /// </summary>
        public double GetFullCoverage(int i) {
            return Nodes.Sum(t => t.Score[i]) - Edges.Sum(t => t.Score[i]);
        }

        /// <summary>
        /// For each variant, the summed length of the segments its Topology column marks.
        /// </summary>
        public uint[] Lengths {
            get {
                var lengths = new uint[Names.Length];
                for (int i = 0; i < Names.Length; i++) {
                    for (int j = 0; j < Nodes.Length; j++) {
                        if (Topology[j, i]) {
                            lengths[i] += Nodes[j].Length;
                        }
                    }
                }
                return lengths;
            }
        }

        /// <summary>
        /// Applies the same correction per variant: it adds node counts along the variant's
        /// segments in index order and subtracts the edge between each consecutive pair. Segments
        /// counted 5, 4 and 2, joined by edges counted 3 and 1, give 11 − 4 = 7.
        /// </summary>
        public double[] GetEachCoverage(int fileCounter) {
            var coverages = new double[Names.Length];
            for (int i = 0; i < Names.Length; i++) {
                var old = -1;
                for (int j = 0; j < Nodes.Length; j++) {
                    if (!Topology[j, i]) continue;
                    // The edge is stored on its source node, old when Orient is true and j
                    // otherwise, keyed by the other index. MakeEdges created one edge for each
                    // consecutive pair a variant uses.
                    if (old != -1)
                        coverages[i] -= Orient ? Edges[Nodes[old].NodeToId2EdgeId[j]].Score[fileCounter] : Edges[Nodes[j].NodeToId2EdgeId[old]].Score[fileCounter];
                    old = j;
                    coverages[i] += Nodes[j].Score[fileCounter];
                }
            }
            return coverages;
        }

        /// <summary>
        /// Packs each segment's row into a ulong, with variant j in bit j. Scanning from the last
        /// variant down, each bit is set and then shifted left, and the final right shift removes
        /// the extra shift. With two variants, row (true, false) gives 1. Bits of variants past
        /// index 63 are shifted out.
        /// </summary>
        public ulong[] TopologyBinary {
            get {
                if (Topology == null) return null;
                var result = new ulong[Topology.GetUpperBound(0) + 1];
                for (int i = Topology.GetUpperBound(0); 0 <= i; i--) {
                    for (int j = Topology.GetUpperBound(1); 0 <= j; j--) {
                        if (Topology[i, j]) {
                            result[i] |= 0b1;
                        } else {
                            result[i] |= 0b0;
                        }
                        result[i] <<= 1;
                    }
                    result[i] >>= 1;
                }
                return result;
            }
        }

        /// <summary>
        /// Each entry holds a segment index in its high 32 bits. A low half of all ones counts the
        /// segment itself; any other low half is a gap distance, looked up in that segment's
        /// Distance2EdgeId to count the edge leaving it. So (3 &lt;&lt; 32) | 120 counts the edge
        /// leaving segment 3 across a gap of 120.
        /// </summary>
        private void Add(ulong[] nodeEdge, int index) { //FYI: Edges are directed
            foreach (var t in nodeEdge) {
                // (int)t keeps the low half, which is −1 only when all of its bits are set.
                if ((int)t == -1) {
                    Nodes[t >> 32].Score[index]++;
                    continue;
                }
                Edges[Nodes[t >> 32].Distance2EdgeId[(uint)t]].Score[index]++;
            }
        }

        /// <summary>
        /// Depth-first search for the path between two segments. It returns a stack that pops in
        /// walk direction, with both ends on it, or null when no path is found. With Orient, it
        /// follows edges out of from and skips targets past to. Otherwise it follows edges out of
        /// to, whose targets are lower indices, and skips those below from.
        /// </summary>
        private Stack<int> PathFinder(int from, int to) {
            if (from == to) {
                var path = new Stack<int>();
                path.Push(from);
                return path;
            }
            Stack<int> result = null;
            if (Orient) {
                foreach (var i in Nodes[from].NodeToId2EdgeId.Keys) {
                    if (i > to) continue;
                    var subPath = PathFinder(i, to);
                    if (result == null && subPath != null) {
                        subPath.Push(from);
                        result = subPath;
                    } else if (result != null && subPath != null) {
                        // A second path found from this node makes this call return null, which
                        // its caller treats like no path.
                        return null;
                    }
                }
            } else {
                foreach (var i in Nodes[to].NodeToId2EdgeId.Keys) {
                    if (i < from) continue;
                    var subPath = PathFinder(from, i);
                    if (result == null && subPath != null) {
                        subPath.Push(to);
                        result = subPath;
                    } else if (result != null && subPath != null) {
                        return null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Counts a read pair once. If the second mate's first entry occurs in the first mate's
        /// list, the first mate's entries before that point are joined to all of the second mate's
        /// and counted together, so shared segments are not counted twice. Otherwise each mate is
        /// counted alone. When their facing segments are at most 50 indices apart and a single path
        /// joins them, the segments and edges in between are counted as well.
        /// </summary>
        private void Add(ulong[] nodeEdgeL, ulong[] nodeEdgeR, int index) {
            // Walking from high to low coordinates, the right mate comes first.
            if (!Orient) {
                var t = nodeEdgeL;
                nodeEdgeL = nodeEdgeR;
                nodeEdgeR = t;
            }
            int j = 0;
            while (j < nodeEdgeL.Length && nodeEdgeL[j] != nodeEdgeR[0]) {
                j++;
            }
            if (j == nodeEdgeL.Length) {
                Add(nodeEdgeL, index);
                Add(nodeEdgeR, index);
                var nodeL = (int)(nodeEdgeL[nodeEdgeL.Length - 1] >> 32);
                var nodeR = (int)(nodeEdgeR[0] >> 32);
                // Beyond 50 segments no path search is made, which also limits how deep PathFinder
                // recurses.
                if (Math.Abs(nodeR - nodeL) > 50) return;
                var path = Orient ? PathFinder(nodeL, nodeR) : PathFinder(nodeR, nodeL);
                if (path == null) return;
                // The first pop is nodeL, already counted with its mate, so only its edge to the
                // next segment is added. The loop leaves nodeR on the stack for the same reason.
                var node = path.Pop();
                Edges[Nodes[node].NodeToId2EdgeId[path.Peek()]].Score[index]++;
                while (path.Count != 1) {
                    node = path.Pop();
                    Nodes[node].Score[index]++;
                    Edges[Nodes[node].NodeToId2EdgeId[path.Peek()]].Score[index]++;
                }
                return;
            }
            // Example: L = [a, b, c] and R = [b, c, d] give j = 1 and the merged list [a, b, c,
            // d].
            var result = new ulong[j + nodeEdgeR.Length];
            Array.Copy(nodeEdgeL, 0, result, 0, j);
            Array.Copy(nodeEdgeR, 0, result, j, nodeEdgeR.Length);
            Add(result, index);
        }

        /// <summary>
        /// Counts one aligned read or pair into sample index. For NotStranded, both strand readings
        /// are tried, but flipping switchStrand flips the strand CollectNodeEdges computes, so only
        /// one call per mate adds entries.
        /// </summary>
        public void Add(Alignment<BamRecord> alignment, StrandSpecificityEnum strandSpecificity, int index) {
            if (alignment.SeqR == null) {
                var nodeEdge = new List<ulong>();
                switch (strandSpecificity) {
                    case StrandSpecificityEnum.NotStranded:
                        CollectNodeEdges(alignment.SeqL, true, ref nodeEdge);
                        CollectNodeEdges(alignment.SeqL, false, ref nodeEdge);
                        break;
                    case StrandSpecificityEnum.StrandedForward:
                        CollectNodeEdges(alignment.SeqL, false, ref nodeEdge);
                        break;
                    case StrandSpecificityEnum.StrandedReverse:
                        CollectNodeEdges(alignment.SeqL, true, ref nodeEdge);
                        break;
                }
                Add(nodeEdge.ToArray(), index);
                return;
            }
            var nodeEdgeL = new List<ulong>();
            var nodeEdgeR = new List<ulong>();
            switch (strandSpecificity) {
                case StrandSpecificityEnum.NotStranded:
                    CollectNodeEdges(alignment.SeqL, true, ref nodeEdgeL);
                    CollectNodeEdges(alignment.SeqR, false, ref nodeEdgeR);
                    CollectNodeEdges(alignment.SeqL, false, ref nodeEdgeL);
                    CollectNodeEdges(alignment.SeqR, true, ref nodeEdgeR);
                    break;
                case StrandSpecificityEnum.StrandedForward:
                    CollectNodeEdges(alignment.SeqL, false, ref nodeEdgeL);
                    CollectNodeEdges(alignment.SeqR, false, ref nodeEdgeR);
                    break;
                case StrandSpecificityEnum.StrandedReverse:
                    CollectNodeEdges(alignment.SeqL, true, ref nodeEdgeL);
                    CollectNodeEdges(alignment.SeqR, true, ref nodeEdgeR);
                    break;
            }
            // A mate outside the graph or on the other strand leaves its list empty, and the pair
            // is then not counted.
            if (nodeEdgeL.Count == 0 || nodeEdgeR.Count == 0) return;
            Add(nodeEdgeL.ToArray(), nodeEdgeR.ToArray(), index);
        }

        /// <summary>
        /// Locates the segment where the read starts in walk direction, builds a Cigar from its
        /// CIGAR, and appends the entries from the segment walk.
        /// </summary>
        private void CollectNodeEdges(BamRecord seq, bool switchStrand, ref List<ulong> result) {
            // 0x10 is the SAM reverse-strand flag. The read is used only when its effective
            // strand, after the optional switch, matches Orient. A second mate (0x1 and 0x80) is
            // turned to the fragment strand, as in the acceptance test.
            var forward = (((seq.Flag & 0x10) != 0) == switchStrand) != (((seq.Flag & 0x1) != 0) && ((seq.Flag & 0x80) != 0));
            if (forward != Orient) return;
            int i;
            Cigar cigar;
            if (forward) {
                // Finds the first segment that ends after the read start; a read starting past the
                // last segment adds nothing.
                for (i = 0; i != Nodes.Length; i++) {
                    if (Nodes[i].End <= seq.Pos) continue;
                    break;
                }
                if (i == Nodes.Length) return;
                cigar = new Cigar(seq.CigarB, true);
                // Widens the first CIGAR operation by the offset from the segment start, so the
                // walk in CollectNodeEdges can consume whole segment lengths from the start of node i.
                cigar.Values[0] += (int)(seq.Pos - Nodes[i].Start);
                CollectNodeEdges(i, cigar, ref result);
            } else {
                // Mirror case: the last segment that starts before the read end, with the first
                // CIGAR value widened by the distance from the read end to that segment's end.
                for (i = Nodes.Length - 1; i != -1; i--) {
                    if (seq.PosEnd > Nodes[i].Start) break;
                }
                if (i == -1) return;
                cigar = new Cigar(seq.CigarB, false);
                cigar.Values[0] += (int)(Nodes[i].End - seq.PosEnd);
                CollectNodeEdges(i, cigar, ref result);
            }
        }

        /// <summary>
        /// Only tests whether the read, or both mates, fit the graph on its strand; no counts
        /// change. A strand value outside the three cases throws.
        /// </summary>
        public bool Add(Alignment<BamRecord> alignment, StrandSpecificityEnum strandSpecificity, bool includeBoundaryRead) {
            if (alignment.SeqR == null) {
                switch (strandSpecificity) {
                    case StrandSpecificityEnum.NotStranded:
                        return (Fits(alignment.SeqL, true, includeBoundaryRead) || Fits(alignment.SeqL, false, includeBoundaryRead));
                    case StrandSpecificityEnum.StrandedForward:
                        return Fits(alignment.SeqL, false, includeBoundaryRead);
                    case StrandSpecificityEnum.StrandedReverse:
                        return Fits(alignment.SeqL, true, includeBoundaryRead);
                    default:
                        throw new ArgumentOutOfRangeException(nameof(strandSpecificity), strandSpecificity, null);
                }
            }
            switch (strandSpecificity) {
                case StrandSpecificityEnum.NotStranded:
                    return (Fits(alignment.SeqL, true, includeBoundaryRead) || Fits(alignment.SeqL, false, includeBoundaryRead))
                           &&
                           (Fits(alignment.SeqR, true, includeBoundaryRead) || Fits(alignment.SeqR, false, includeBoundaryRead));
                case StrandSpecificityEnum.StrandedForward:
                    return Fits(alignment.SeqL, false, includeBoundaryRead) && Fits(alignment.SeqR, false, includeBoundaryRead);
                case StrandSpecificityEnum.StrandedReverse:
                    return Fits(alignment.SeqL, true, includeBoundaryRead) && Fits(alignment.SeqR, true, includeBoundaryRead);
                default:
                    throw new ArgumentOutOfRangeException(nameof(strandSpecificity), strandSpecificity, null);
            }
        }

        /// <summary>
        /// Single-record form of the same fit test.
        /// </summary>
        public bool Add(BamRecord rec, StrandSpecificityEnum strandSpecificity, bool includeBoundaryRead) {
            switch (strandSpecificity) {
                case StrandSpecificityEnum.NotStranded:
                    return (Fits(rec, true, includeBoundaryRead) || Fits(rec, false, includeBoundaryRead));
                case StrandSpecificityEnum.StrandedForward:
                    return Fits(rec, false, includeBoundaryRead);
                case StrandSpecificityEnum.StrandedReverse:
                    return Fits(rec, true, includeBoundaryRead);
                default:
                    throw new ArgumentOutOfRangeException(nameof(strandSpecificity), strandSpecificity, null);
            }
        }

        /// <summary>
        /// Uses the same strand rule as CollectNodeEdges, written per case: a second mate takes the
        /// reverse flag as it is, any other read takes it inverted, and then switchStrand flips it.
        /// </summary>
        private bool Fits(BamRecord seq, bool switchStrand, bool includeBoundaryRead) {
            int i;
            Cigar cigar;
            bool flag;
            if (((seq.Flag & 0x1) != 0) && ((seq.Flag & 0x80) != 0)) {
                flag = ((seq.Flag & 0x10) != 0) != switchStrand;
            } else {
                flag = ((seq.Flag & 0x10) == 0) != switchStrand;
            }
            if (flag != Orient) return false;
            if (flag) {
                for (i = 0; i != Nodes.Length; i++) {
                    if (Nodes[i].End <= seq.Pos) continue;
                    break;
                }
                // Rejects a read past the last segment, or one lying wholly before segment i.
                if (i == Nodes.Length || seq.PosEnd < Nodes[i].Start) return false;
                // A read overhanging the start of segment i fits only if i begins some variant and
                // includeBoundaryRead is true. This line rejects such a read without the flag, and
                // the next rejects overhangs at any other segment.
                if (!includeBoundaryRead && seq.Pos < Nodes[i].Start && FirstNodes.Any(t => i == t)) return false;
                if (seq.Pos < Nodes[i].Start && FirstNodes.All(t => i != t)) return false;
                cigar = new Cigar(seq.CigarB, true);
                cigar.Values[0] += (int)(seq.Pos - Nodes[i].Start);
            } else {
                for (i = Nodes.Length - 1; i != -1; i--) {
                    if (Nodes[i].Start >= seq.PosEnd) continue;
                    break;
                }
                // The mirror tests for the reverse walk compare the read end with the segment end.
                if (i == -1 || seq.Pos > Nodes[i].End) return false;
                if (!includeBoundaryRead && seq.PosEnd > Nodes[i].End && FirstNodes.Any(t => i == t)) return false;
                if (seq.PosEnd > Nodes[i].End && FirstNodes.All(t => i != t)) return false;
                cigar = new Cigar(seq.CigarB, false);
                cigar.Values[0] += (int)(Nodes[i].End - seq.PosEnd);
            }
            return Fits(i, 0, cigar, includeBoundaryRead);
        }

        /// <summary>
        /// Walks the CIGAR values through the segments starting at segment i, subtracting each
        /// segment's length from value j. A negative result means the value ends inside the
        /// segment, so the read fits. Zero means it ends at the segment end, so the next value must
        /// be a gap distance with an edge on this segment. A positive result needs a touching
        /// segment, found under distance 0. Example: touching segments of lengths 50 and 30 with
        /// value 80 give 30, then 0 with no value left, so the result is true.
        /// </summary>
        private bool Fits(int i, int j, Cigar c, bool includeBoundaryRead) {
            for (;;) {
                c.Values[j] -= (int)Nodes[i].Length;
                switch (c.Values[j].CompareTo(0)) {
                    case -1:
                        return true;
                    case 0:
                        if (c.Types.Length == ++j) return true;
                        // TryGetValue puts the edge index in i, which the next line turns into the
                        // target segment; j then skips past the gap value.
                        if (!Nodes[i].Distance2EdgeId.TryGetValue((uint)c.Values[j], out i)) return false;
                        i = Nodes[Edges[i].NodeTo].Id;
                        j++;
                        break;
                    default:
                        // Running past a segment with no touching successor fits only at a segment
                        // marked IsLast, and only when includeBoundaryRead is true.
                        if (!Nodes[i].Distance2EdgeId.ContainsKey(0)) return Nodes[i].IsLast && includeBoundaryRead;
                        i = Nodes[Edges[Nodes[i].Distance2EdgeId[0]].NodeTo].Id;
                        break;
                }
            }
        }

        /// <summary>
        /// Follows the same walk as Fits, but appends a segment entry for each segment passed and,
        /// for each step, an edge entry holding the gap distance, or 0 for touching segments, in
        /// the packing Add(ulong[], int) reads. Unlike Fits, the segment length is subtracted right
        /// after each move.
        /// </summary>
        private void CollectNodeEdges(int i, Cigar c, ref List<ulong> result) {
            int j = 0;
            c.Values[j] -= (int)Nodes[i].Length;
            for (;;) {
                switch (c.Values[j].CompareTo(0)) {
                    case -1: {
                        result.Add(((ulong)i << 32) | 0xFFFFffff);
                        return;
                    }
                    case 0: {
                        j++;
                        // A matched gap adds the segment and the edge, moves to the target, and
                        // skips past the gap value.
                        if (c.Types.Length != j && Nodes[i].Distance2EdgeId.ContainsKey((uint)c.Values[j])) {
                            result.Add(((ulong)i << 32) | 0xFFFFffff);
                            result.Add(((ulong)i << 32) | (uint)c.Values[j]);
                            i = Nodes[Edges[Nodes[i].Distance2EdgeId[(uint)c.Values[j]]].NodeTo].Id;
                            j++;
                            c.Values[j] -= (int)Nodes[i].Length;
                            continue;
                        }
                        // A read ending exactly at a segment boundary counts its final node.
                        if (c.Types.Length == j) result.Add(((ulong)i << 32) | 0xFFFFffff);
                        // When values are left but no edge matches, the walk stops here without
                        // adding segment i.
                        return;
                    }
                    default: {
                        if (Nodes[i].Distance2EdgeId.ContainsKey(0)) {
                            result.Add(((ulong)i << 32) | 0xFFFFffff);
                            result.Add((ulong)i << 32);
                            i = Nodes[Edges[Nodes[i].Distance2EdgeId[0]].NodeTo].Id;
                            c.Values[j] -= (int)Nodes[i].Length;
                            continue;
                        }
                        // Without a touching successor, the segment counts only if it is marked
                        // IsLast; otherwise the walk stops without it.
                        if (Nodes[i].IsLast) {
                            result.Add(((ulong)i << 32) | 0xFFFFffff);
                        } else {
                            return;
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces every node and edge Score with a zeroed array of the given length, dropping
        /// earlier counts. Sample indices passed to the counting Add must be below length.
        /// </summary>
        public void InitScores(int length) {
            foreach (var node in Nodes) {
                node.Score = new int[length];
            }
            foreach (var edge in Edges) {
                edge.Score = new int[length];
            }
        }
    }
}
