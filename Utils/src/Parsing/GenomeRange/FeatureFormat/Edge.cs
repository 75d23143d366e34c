/*
 * Holds one directed connection between two node indices with one integer count per sample. It is
 * stored in a binary stream as three Int32 values, a length, then each count as a Single. Sum
 * merges a chain of edges into one.
 */
using System.IO;

namespace Utils.Parsing.GenomeRange.FeatureFormat {
    public class Edge : ISavable {
        public int Id { get; set; }
        public int NodeFrom { get; }
        public int NodeTo { get; }
        public int[] Score { get; set; }

        public Edge(int id, int nodeFrom, int nodeTo, int[] score = null) {
            Id = id;
            NodeFrom = nodeFrom;
            NodeTo = nodeTo;
            // A null score becomes an empty array, so Write and Sum can always read Length.
            Score = score ?? new int[0];
        }

        public Edge(BinaryReader reader) {
            Id = reader.ReadInt32();
            NodeFrom = reader.ReadInt32();
            NodeTo = reader.ReadInt32();
            var length = reader.ReadInt32();
            Score = new int[length];
            for (int i = 0; i < length; i++) {
                Score[i] = (int)reader.ReadSingle();
            }
        }

        public void Write(BinaryWriter writer) {
            writer.Write(Id);
            writer.Write(NodeFrom);
            writer.Write(NodeTo);
            writer.Write(Score.Length);
            foreach (var i in Score) {
                float b = i;
                writer.Write(b);
            }
        }

        /// <summary>
        /// The array a must be non-empty, and each Score must be at least as long as a[0].Score.
        /// With normalise, each per-sample sum is divided by the edge count and truncated, so
        /// counts 3 and 4 give 3.
        /// </summary>
        public static Edge Sum(int id, Edge[] a, bool normalise = true) {
            var score = new int[a[0].Score.Length];
            for (int i = 0; i < score.Length; i++) {
                var sum = 0;
                for (int j = 0; j < a.Length; j++) {
                    sum += a[j].Score[i];
                }
                score[i] = normalise ? (int)((double)sum / a.Length) : sum;
            }
            return new Edge(id, a[0].NodeFrom, a[a.Length - 1].NodeTo, score);
        }
    }
}
