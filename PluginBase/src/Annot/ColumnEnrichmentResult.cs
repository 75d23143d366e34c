/*
 * Collects enrichment rows for single expression columns in nine parallel lists, and index i in
 * every list describes the same row. Add appends rows in batches, and the getters read one row
 * field by field. Sort reorders all the lists together by p-value.
 */
using System.Collections.Generic;
using BaseLibS.Num;

namespace PluginBase.Annot
{
    public class ColumnEnrichmentResult
    {
        /// <summary>
        /// This counts the column-name list. It equals the length of the other lists because Add
        /// and Sort always change all nine together.
        /// </summary>
        public int Count => expName1.Count;

        private IList<string> expName1 = new List<string>();
        private IList<string> catName1 = new List<string>();
        private IList<double> pvals1 = new List<double>();
        private IList<double> bhFdr1 = new List<double>();
        private IList<double> mean1 = new List<double>();
        private IList<double> median1 = new List<double>();
        private IList<int> sizes1 = new List<int>();
        private IList<double> diffs1 = new List<double>();
        private IList<string> terms1 = new List<string>();

        public string GetColumnAt(int i)
        {
            return expName1[i];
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
        public double GetDifferenceAt(int i)
        {
            return diffs1[i];
        }
        public double GetPvalueAt(int i)
        {
            return pvals1[i];
        }
        public double GetBhAt(int i)
        {
            return bhFdr1[i];
        }
        public double GetMeanAt(int i)
        {
            return mean1[i];
        }
        public double GetMedianAt(int i)
        {
            return median1[i];
        }


        /// <summary>
        /// Every list is permuted with the same index array, taken from ArrayUtils.Order on the
        /// p-values. If one list were left out, its values would pair with the wrong rows.
        /// </summary>
        public void Sort()
        {
            var ix = ArrayUtils.Order(pvals1);
            expName1 = expName1.SubArray(ix);
            catName1 = catName1.SubArray(ix);
            bhFdr1 = bhFdr1.SubArray(ix);
            pvals1 = pvals1.SubArray(ix);
            sizes1 = sizes1.SubArray(ix);
            diffs1 = diffs1.SubArray(ix);
            terms1 = terms1.SubArray(ix);
            mean1 = mean1.SubArray(ix);
            median1 = median1.SubArray(ix);
        }
        
        /// <summary>
        /// Appends one row per p-value and repeats expName and catName on each row. The other
        /// arrays must hold at least pvals.Length items or indexing throws, and an empty pvals adds
        /// nothing. For example, three p-values add three rows that share one column name.
        /// </summary>
        public void Add(string expName, string catName, double[] pvals, double[] bhFdr, int[] sizes, double[] diffs, string[]terms, double[]mean, double[]median)
        {
            for (int i = 0; i < pvals.Length; i++)
            {
                expName1.Add(expName);
                catName1.Add(catName);
                pvals1.Add(pvals[i]);
                bhFdr1.Add(bhFdr[i]);
                sizes1.Add(sizes[i]);
                diffs1.Add(diffs[i]);
                terms1.Add(terms[i]);
                mean1.Add(mean[i]);
                median1.Add(median[i]);

            }
        }

    }
}
