/*
 * Stores enrichment rows for pairs of expression columns in parallel lists indexed by row, with
 * two difference values per row. Add fills rows in batches from per-term arrays, and the getters
 * read one field of a row. Sort permutes every list by the same p-value order.
 */
using System.Collections.Generic;
using BaseLibS.Num;

namespace PluginBase.Annot
{
    /// <summary>
    /// Like ColumnEnrichmentResult, but for a pair of columns with a difference value on each side; the
    /// lists must stay equal in length and order.
    /// </summary>
    public class ColumnPairEnrichmentResult
    {
        /// <summary>
        /// Taken from the first column-name list, which stays as long as the others because Add and
        /// Sort update all nine lists together.
        /// </summary>
        public int Count => expName1.Count;

        private IList<string> expName1 = new List<string>();
        private IList<string> expName2 = new List<string>();
        private IList<string> catName1 = new List<string>();
        private IList<double> pvals1 = new List<double>();
        private IList<double> bhFdr1 = new List<double>();
        private IList<int> sizes1 = new List<int>();
        private IList<double> diffs1 = new List<double>();
        private IList<double> diffs2 = new List<double>();
        private IList<string> terms1 = new List<string>();

        public string GetColumn1At(int i)
        {
            return expName1[i];
        }

        public string GetColumn2At(int i)
        {
            return expName2[i];
        }
        public string GetTypeAt(int i)
        {
            return catName1[i];
        }
        public string GetNameAt(int i)
        {
            return terms1[i];
        }
        public int GetSizeAt(int i)
        {
            return sizes1[i];
        }
        public double GetDifference1At(int i)
        {
            return diffs1[i];
        }
        public double GetDifference2At(int i)
        {
            return diffs2[i];
        }
        public double GetPvalueAt(int i)
        {
            return pvals1[i];
        }
        public double GetBhAt(int i)
        {
            return bhFdr1[i];
        }

        /// <summary>
        /// Applies one permutation, from ArrayUtils.Order on the p-values, to all nine lists. This
        /// keeps the second column name and the second difference aligned with their row.
        /// </summary>
        public void Sort()
        {
            var ix = ArrayUtils.Order(pvals1);
            expName1 = expName1.SubArray(ix);
            expName2 = expName2.SubArray(ix);
            catName1 = catName1.SubArray(ix);
            pvals1 = pvals1.SubArray(ix);
            bhFdr1 = bhFdr1.SubArray(ix);
            sizes1 = sizes1.SubArray(ix);
            diffs1 = diffs1.SubArray(ix);
            diffs2 = diffs2.SubArray(ix);
            terms1 = terms1.SubArray(ix);
        }
        /// <summary>
        /// Adds pvals.Length rows, repeating colname1, colname2 and categoryColumnName on each.
        /// diffsX fills the first difference list and diffsY the second. Any array shorter than
        /// pvals makes indexing throw.
        /// </summary>
        public void Add(string colname1, string colname2, string categoryColumnName, double[] pvals, double[] bhFdr, int[] sizes, double[] diffsX, double[] diffsY, string[] allTerms)
        {
            for (int i = 0; i < pvals.Length; i++)
            {
                expName1.Add(colname1);
                expName2.Add(colname2);
                catName1.Add(categoryColumnName);
                pvals1.Add(pvals[i]);
                bhFdr1.Add(bhFdr[i]);
                sizes1.Add(sizes[i]);
                diffs1.Add(diffsX[i]);
                diffs2.Add(diffsY[i]);
                terms1.Add(allTerms[i]);
                
            }
        }
    }
}
