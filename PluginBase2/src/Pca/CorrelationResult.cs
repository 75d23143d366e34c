/*
 * Collects enrichment terms for the components in seven parallel lists, one entry per term, read
 * back by index. Add appends the terms of one component and type. Sort reorders every list with
 * the same permutation so the entries stay aligned. Count is the length of the names list.
 */
using System.Collections.Generic;
using BaseLibS.Num;

namespace PluginBase2.Pca {
    /// <summary>
    /// The enrichment terms of the components in parallel lists kept aligned by index.
    /// </summary>
    public class CorrelationResult {
        private IList<int> components = new List<int>();
        private IList<string> types = new List<string>();
        private IList<string> names = new List<string>();
        private IList<double> pvals = new List<double>();
        private IList<double> diffs = new List<double>();
        private IList<double> bhs = new List<double>();
        private IList<int> sizes = new List<int>();

        public int Count => names.Count;
        public int GetComponentAt(int i) => components[i];
        public string GetTypeAt(int i) => types[i];
        public string GetNameAt(int i) => names[i];
        public double GetPvalueAt(int i) => pvals[i];
        /// <summary>
        /// The distance of an entry is whatever was stored in diffs for it.
        /// </summary>
        public double GetDistanceAt(int i) => diffs[i];
        public int GetSizeAt(int i) => sizes[i];
        public double GetBhAt(int i) => bhs[i];

        /// <summary>
        /// Appends one entry per term, repeating component and type.
        /// </summary>
        public void Add(int component, string type, IList<string> terms, IList<double> pvals1, IList<double> diffs1,
            IList<double> bh, IList<int> sizes1) {
            // terms sets how many entries are added. Each other list must have at least
            // terms.Count items, or its indexer throws partway through, leaving the earlier lists
            // longer than the rest.
            for (int i = 0; i < terms.Count; i++) {
                components.Add(component);
                types.Add(type);
                names.Add(terms[i]);
                pvals.Add(pvals1[i]);
                diffs.Add(diffs1[i]);
                bhs.Add(bh[i]);
                sizes.Add(sizes1[i]);
            }
        }

        public void Sort() {
            // Order gives the index permutation that sorts pvals, and every list is reindexed with
            // that same permutation so index i still refers to one term.
            int[] o = ArrayUtils.Order(pvals);
            components = components.SubArray(o);
            types = types.SubArray(o);
            names = names.SubArray(o);
            pvals = pvals.SubArray(o);
            diffs = diffs.SubArray(o);
            bhs = bhs.SubArray(o);
            sizes = sizes.SubArray(o);
        }
    }
}
