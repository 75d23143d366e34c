/*
 * Keeps one row per tested pair of terms in eleven parallel lists: the two category column names,
 * the two term names, the p-value, the enrichment factor, three sizes, the intersection and the
 * BhFdr value. Add appends rows by splitting each combined term into its two names. Sort reorders
 * all lists with one permutation so the largest enrichment factor comes first. The internal
 * getters read row i across the lists.
 */
using System.Collections.Generic;
using BaseLibS.Num;

namespace PluginBase.Annot
{
    /// <summary>
    /// Holds parallel lists, one entry per tested pair of terms. Every list must have the same
    /// length and order, and Sort must permute all of them together.
    /// </summary>
    public class TermPairEnrichmentResult
    {
        /// <summary>
        /// Row k of the result sits at index k of every list below, so a new list must be filled in
        /// Add and permuted in Sort like the others.
        /// </summary>
        private IList<string> allCategoryType1 = new List<string>();
        private IList<string> allCategory1 = new List<string>();
        private IList<string> allCategoryType2 = new List<string>();
        private IList<string> allCategory2 = new List<string>();
        private IList<double> allPvals = new List<double>();
        private IList<double> allEnrichmentFactor = new List<double>();
        private IList<int> allTotalSize = new List<int>();
        private IList<int> allCategorySize = new List<int>();
        private IList<int> allClusterSize = new List<int>();
        private IList<int> allIntersection = new List<int>();
        private IList<double> allBhFdr = new List<double>();
        /// <summary>
        /// Reading the length of one list stands for all of them only while Add and Sort keep the
        /// eleven lists the same length.
        /// </summary>
        internal int Count => allCategoryType1.Count;

        /// <summary>
        /// Orders by enrichment factor, descending; the copy loop turns the reversed order into an
        /// int array for SubArray.
        /// </summary>
        internal void Sort()
        {
            // Example: factors {1.5, 4, 2} give the ascending order {0, 2, 1}, reversed to {1, 2,
            // 0}, so row 1 with factor 4 comes first.
            var ix = ArrayUtils.Order(allEnrichmentFactor);
            ix.Revert();
            var list = new List<int>();
            foreach (var i in ix)
            {
                list.Add(i);
            }
            ix = list.ToArray();
            // Every list, the factor list included, must take this same index array; a list left
            // out would pair its values with the wrong rows.
            allCategoryType1 = allCategoryType1.SubArray(ix);
            allCategory1 = allCategory1.SubArray(ix);
            allCategoryType2 = allCategoryType2.SubArray(ix);
            allCategory2 = allCategory2.SubArray(ix);
            allPvals = allPvals.SubArray(ix);
            allEnrichmentFactor = allEnrichmentFactor.SubArray(ix);
            allCategorySize = allCategorySize.SubArray(ix);
            allTotalSize = allTotalSize.SubArray(ix);
            allClusterSize = allClusterSize.SubArray(ix);
            allIntersection = allIntersection.SubArray(ix);
            allBhFdr = allBhFdr.SubArray(ix);
        }

        /// <summary>
        /// Index i counts rows in their current order, which is the order after the last Sort, or
        /// the order of adding if Sort has not run.
        /// </summary>
        internal string GetType1At(int i)
        {
            return allCategoryType1[i];
        }
        internal string GetName1At(int i)
        {
            return allCategory1[i];
        }
        internal string GetType2At(int i)
        {
            return allCategoryType2[i];
        }
        internal string GetName2At(int i)
        {
            return allCategory2[i];
        }
        internal double GetPvalueAt(int i)
        {
            return allPvals[i];
        }
        internal double GetEnrichmentFactorAt(int i)
        {
            return allEnrichmentFactor[i];
        }
        internal int GetCategorySizeAt(int i)
        {
            return allCategorySize[i];
        }
        internal int GetTotalSizeAt(int i)
        {
            return allTotalSize[i];
        }
        internal int GetClusterSizeAt(int i)
        {
            return allClusterSize[i];
        }
        internal int GetIntersectionAt(int i)
        {
            return allIntersection[i];
        }
        internal double GetBhAt(int i)
        {
            return allBhFdr[i];
        }
        /// <summary>
        /// Each term string must contain ';', since parts[1] is read and a term without it throws.
        /// Text after a second ';' is dropped. All arrays are indexed up to pvals.Length.
        /// </summary>
        internal void Add(string categoryName1, string categoryName2, string[] allTerms, double[] pvals, double[] enrichmentFactors, int[] allCategory, int[] allTotal, int[] intersection, int[] clusterSize, double[] allBhFdrx)
        {
            for (int i = 0; i < pvals.Length; i++)
            {
                // Example: the term "A;B" stores "A" as the first name under categoryName1 and "B"
                // as the second name under categoryName2.
                var parts = allTerms[i].Split(';');
                allCategoryType1.Add(categoryName1);
                allCategory1.Add(parts[0]);
                allCategoryType2.Add(categoryName2);
                allCategory2.Add(parts[1]);
                allPvals.Add(pvals[i]);
                allEnrichmentFactor.Add(enrichmentFactors[i]);
                allCategorySize.Add(allCategory[i]);
                allTotalSize.Add(allTotal[i]);
                allClusterSize.Add(clusterSize[i]);
                allIntersection.Add(intersection[i]);
                allBhFdr.Add(allBhFdrx[i]);
            }
        }

    }
}
