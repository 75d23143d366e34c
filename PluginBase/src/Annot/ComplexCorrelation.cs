/*
 * Filters the category columns of a matrix down to the terms whose member rows lie unusually close
 * together in value space. ProcessData builds a triangular Euclidean distance matrix over the rows
 * once. CalcAllTermDistances then scores every term in the chosen columns by the median pairwise
 * distance, once on the real rows and once on randomly permuted rows. Both sets feed a
 * BayesianInversion2D on negated distance and log size, and terms are ranked by its value and cut
 * where the share of randomized terms passes the FDR. FilterCategories then strips all other terms
 * and drops the unselected columns, and every randomized pass shares one static seeded Random2.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BaseLibS.Api;
using BaseLibS.Num;
using BaseLibS.Param;
using BaseLibS.Table;
using NumPluginBase.Distance;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using Utils;

namespace PluginBase.Annot
{
    public class ComplexCorrelation : IMatrixProcessing
    {
        /// <summary>
        /// Reports one thread to the host, while the inversion itself receives
        /// processInfo.Settings.Nthreads.
        /// </summary>
        public int GetMaxThreads(Parameters parameters)
        {
            return 1;
        }

        public bool HasButton => false;

        public BaseLibS.Graph.Bitmap2 DisplayImage => null;

        public string Description => "";

        public string HelpOutput => "";

        public string[] HelpSupplTables => new string[] { };

        public int NumSupplTables => 0;

        public string[] HelpDocuments => new string[] { };

        public int NumDocuments => 0;

        public string Name => "Complex correlation";

        public string Heading => "Annot. columns";

        /// <summary>
        /// Active only in builds where BuildType.publicVersion is false.
        /// </summary>
        public bool IsActive => !BuildType.publicVersion;

        public float DisplayRank => 8;

        public string Url => "http://plugindocs.example/doku.php?id=perseus:bioinformatics:activities:MatrixProcessing:Annotcolumns:ComplexCorrelation";

        [SuppressMessage("ReSharper", "UnusedVariable")]
        public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables,
            ref IDocumentData[] documents, ProcessInfo processInfo)
        {
            int[] catIndices = param.GetParam<int[]>("Categories").Value;
            int minSize = param.GetParam<int>("Min. size").Value;
            int maxSize = param.GetParam<int>("Max. size").Value;
            // Passed as the randomize argument, so the first scoring pass uses the real row
            // indices.
            const bool normalize = false;
            var distance = new EuclideanDistance();
            var distances = CalcDistanceMatrix(distance, mdata);
            CalcAllTermDistances(catIndices, mdata, minSize, maxSize, out var allVals, out var sizes, out var avDist, out var catIndices0, normalize, distances);
            // The second pass, with randomize true, maps each term's rows through a random
            // permutation. This keeps term sizes but scatters the members, and the result serves
            // as the background.
            CalcAllTermDistances(catIndices, mdata, minSize, maxSize, out var allValsR, out var sizesR, out var avDistR, out var categoryIndicesR, true, distances);
            var fdr = param.GetParam<double>("FDR").Value;
            // Observed terms occupy indices 0 to offset-1 and randomized terms follow them, with w
            // marking which is which.
            var len = allVals.Length + allValsR.Length;
            var offset = allVals.Length;
            var xx = new double[len];
            var yy = new double[len];
            var w = new bool[len];
            var vals = new string[len];
            var catIndices1 = new int[len];
            for (int i = 0; i < allVals.Length; i++)
            {
                // Distances are negated so closer groups get larger x values. y is the natural log
                // of the term size, so a term of 20 rows gives about 3.0.
                xx[i] = -avDist[i];
                yy[i] = Math.Log(sizes[i]);
                w[i] = true;
                vals[i] = allVals[i];
                catIndices1[i] = catIndices0[i];
            }
            for (int i = 0; i < allValsR.Length; i++)
            {
                xx[i+offset] = -avDistR[i];
                yy[i+offset] = Math.Log(sizesR[i]);
                w[i+offset] = false;
                vals[i+offset] = allValsR[i];
                catIndices1[i+offset] = categoryIndicesR[i];
            }
            // Built from all points, with w separating observed from randomized. Each point is
            // then scored back through GetValue at its own coordinates.
            var inversion = new BayesianInversion2D(xx, yy, w, processInfo.Settings.Nthreads, 0, null, BuildType.debug);
            var p = new double[xx.Length];
            for (int i = 0; i < p.Length; i++)
            {
                p[i] = inversion.GetValue(xx[i], yy[i]);
            }
            // Sorts all arrays by the inversion value using one permutation, so each point keeps
            // its label, term and column.
            var ix = ArrayUtils.Order(p);
            p = p.SubArray(ix);
            xx = xx.SubArray(ix);
            yy = yy.SubArray(ix);
            w = w.SubArray(ix);
            vals = vals.SubArray(ix);
            catIndices1 = catIndices1.SubArray(ix);
            double totCount = 0;
            double falseCount = 0;
            var end = p.Length;
            // Walks down the ranking counting observed and randomized terms, and stops before the
            // first position where randomized/observed exceeds fdr. With fdr 0.05, after 20
            // observed and 2 randomized terms the ratio is 0.1, so end is set to that index. If
            // the first entry is randomized, the ratio is 1/0, which is infinity, and end becomes
            // 0.
            for (int i = 0; i < p.Length; i++)
            {
                if (w[i])
                {
                    totCount++;
                }
                else
                {
                    falseCount++;
                }
                if (falseCount / totCount > fdr)
                {
                    end = i;
                    break;
                }
            }
            Array.Resize(ref p, end);
            Array.Resize(ref xx, end);
            Array.Resize(ref yy, end);
            Array.Resize(ref w, end);
            Array.Resize(ref vals, end);
            Array.Resize(ref catIndices1, end);

            // Within the kept prefix, only observed terms survive; the randomized ones were needed
            // only to place the cut.
            var observedInds = new List<int>();
            for (int i = 0; i < w.Length; i++)
            {
                if (w[i])
                {
                    observedInds.Add(i);
                }
            }

            var ix1 = observedInds.ToArray();
            p = p.SubArray(ix1);
            xx = xx.SubArray(ix1);
            yy = yy.SubArray(ix1);
            w = w.SubArray(ix1);
            vals = vals.SubArray(ix1);
            catIndices1 = catIndices1.SubArray(ix1);
            // Maps each category column index to the set of term names that passed. A column with
            // no passing term gets no key.
            var newMap = new Dictionary<int, HashSet<string>>();
            for (int i = 0; i < catIndices1.Length; i++)
            {
                if (!newMap.ContainsKey(catIndices1[i]))
                {
                    newMap.Add(catIndices1[i], new HashSet<string>());
                }
                newMap[catIndices1[i]].Add(vals[i]);
            }
            var oldNames = mdata.CategoryColumnNames;
            FilterCategories(mdata, newMap);
        }
        /// <summary>
        /// Rewrites each category column that has a key in map so that every row keeps only the
        /// entries in that column's set, then removes the columns without a key. For example, with
        /// map {2: {"A"}}, a row holding A and B in column 2 becomes just A, and all other category
        /// columns are dropped. Names and columns are both reduced by the same keep indices.
        /// </summary>
        public static void FilterCategories(IMatrixData data, Dictionary<int, HashSet<string>> map)
        {
            var keep = new List<int>();
            for (int j = 0; j < data.CategoryColumnCount; j++)
            {
                if (map.ContainsKey(j))
                {
                    keep.Add(j);
                    var columnSet = map[j];
                    var newCol = new string[data.RowCount][];
                    for (int i = 0; i < data.RowCount; i++)
                    {
                        var oldSet = data.GetCategoryColumnEntryAt(j, i);
                        newCol[i] = Filter(oldSet, columnSet);
                    }
                    data.SetCategoryColumnAt(newCol, j);
                    
                }
            }
            var ixRemainingCategoryColumns = keep.ToArray();
            data.CategoryColumnNames = data.CategoryColumnNames.SubList(ixRemainingCategoryColumns);
            data.CategoryColumns = PerseusPluginLib.Utils.PerseusPluginUtils.GetCategoryColumns(data, ixRemainingCategoryColumns);
        }

        /// <summary>
        /// Keeps the entries of strings that are in b, in their input order. An empty input or no
        /// matches gives an empty array.
        /// </summary>
        private static string[]Filter(IEnumerable<string> strings, ICollection<string> b)
        {
            var list = new List<string>();
            foreach (var s in strings)
            {
                if (b.Contains(s))
                {
                    list.Add(s);
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// Builds a table of type, name, p-value and count, with the p-value rounded to five
        /// significant digits. lens holds log sizes, so Count is exp(lens) rounded back to an
        /// integer; for example, log 20 gives 20.
        /// </summary>
        private static DataTable2 CreateSupplTable(IList<string> catKind, IList<string> vals, IList<double> pep,
            IList<double> lens)
        {
            var supplTable = new DataTable2("suppl", "");
            supplTable.AddColumn("Type", 70, ColumnType.Text, "");
            supplTable.AddColumn("Name", 70, ColumnType.Text, "");
            supplTable.AddColumn("P value", 70, ColumnType.Numeric, "");
            supplTable.AddColumn("Count", 70, ColumnType.Numeric, "");

            for (int i = 0; i < catKind.Count; i++)
            {
                var dataRow = supplTable.NewRow();
                dataRow["Type"] = catKind[i];
                dataRow["Name"] = vals[i];
                dataRow["P value"] = pep[i].RoundSignificantDigits(5);
                dataRow["Count"] = Math.Round(Math.Exp(lens[i]));

                supplTable.AddRow(dataRow);
            }

            return supplTable;
        }
        /// <summary>
        /// Returns a lower-triangular matrix in which row i holds i floats and matrix[i][j] is the
        /// distance between rows i and j for j &lt; i. Callers must therefore index with the larger
        /// row first, and the diagonal is not stored.
        /// </summary>
        private static float[][] CalcDistanceMatrix(IDistance distance, IMatrixData data)
        {
            var vecs = new float[data.Values.RowCount][];
            for (int i = 0; i < vecs.Length; i++)
            {
                vecs[i] = data.Values.GetRow(i).ToFloats();
            }
            var matrix = new float[data.RowCount][];
            for (int i = 0; i < matrix.Length; i++)
            {
                matrix[i] = new float[i];
                for (int j = 0; j < i; j++)
                {
                    matrix[i][j] = (float)distance.Get(vecs[i], vecs[j]);
                }
            }
            return matrix;
        }
        /// <summary>
        /// Seed 7 fixes the permutation sequence. Because the field is static, each randomized pass
        /// continues that sequence rather than restarting it.
        /// </summary>
        private static readonly Random2 random = new Random2(7);
        
        

        /// <summary>
        /// Concatenates the per-column term results and records the source column of each term. It
        /// then sorts all four outputs by average distance with one shared permutation.
        /// </summary>
        private static void CalcAllTermDistances(IEnumerable<int> catIndices, IMatrixData matrixData, int minSize, int maxSize,
            out string[] allVals, out int[] sizes, out double[] avDist, out int[] catInd, bool randomize,
            IList<float[]> distances)
        {
            var allValsList = new List<string>();
            var sizesList = new List<int>();
            var avDistList = new List<double>();
            var catIndList = new List<int>();
            foreach (var catIndex in catIndices)
            {
                CalcTermDistances(matrixData, catIndex, minSize, maxSize, out var newVals, out var newSizes, out var newAvDist, randomize,
                    distances);
                allValsList.AddRange(newVals);
                sizesList.AddRange(newSizes);
                avDistList.AddRange(newAvDist);
                foreach (int t in newSizes)
                {
                    catIndList.Add(catIndex);
                }
            }
            allVals = allValsList.ToArray();
            sizes = sizesList.ToArray();
            avDist = avDistList.ToArray();
            catInd = catIndList.ToArray();
            var ix = ArrayUtils.Order(avDist);
            allVals = allVals.SubArray(ix);
            sizes = sizes.SubArray(ix);
            avDist = avDist.SubArray(ix);
            catInd = catInd.SubArray(ix);
        }
        private static void CalcTermDistances(IMatrixData matrixData, int catIndex, int minSize, int maxSize, out string[] allVals,
            out int[] sizes, out double[] avDist, bool randomize, IList<float[]> distances)
        {
            // Each row's entries are sorted in place because GetIndices finds terms with
            // Array.BinarySearch, which needs sorted arrays.
            var cat = matrixData.GetCategoryColumnAt(catIndex);
            foreach (var arr in cat)
            {
                Array.Sort(arr);
            }
            allVals = ArrayUtils.Concat(cat).UniqueValues();
            allVals = GetValidCategories(cat, allVals, minSize, maxSize);
            sizes = new int[allVals.Length];
            avDist = new double[allVals.Length];
            // With randomize, the permutation relabels rows, so a term on rows 0, 5 and 9 is
            // scored on perm[0], perm[5] and perm[9] and keeps its size.
            var perm = randomize ? random.NextPermutation(matrixData.RowCount) : ArrayUtils.ConsecutiveInts(matrixData.RowCount);
            for (int i = 0; i < allVals.Length; i++)
            {
                var val = allVals[i];
                var indices = GetIndices(cat, val);
                sizes[i] = indices.Length;
                if (randomize)
                {
                    indices = perm.SubArray(indices);
                }
                avDist[i] = CalcAvDist(indices, distances);
            }
            // NaN averages, which CalcAvDist returns when no pair distance is finite, are replaced
            // with the value ArrayUtils.Max returns for the array.
            var max = ArrayUtils.Max(avDist);
            for (int i = 0; i < avDist.Length; i++)
            {
                if (double.IsNaN(avDist[i]))
                {
                    avDist[i] = max;
                }
            }
        }
        /// <summary>
        /// Takes the median of all n(n-1)/2 pairwise distances among the given rows, reading the
        /// triangular matrix with the larger index first; 4 rows give 6 pairs. NaN distances count
        /// as float.MaxValue, so if they reach the median, the largest finite distance is used
        /// instead. NaN is returned when no finite distance exists.
        /// </summary>
        private static double CalcAvDist(IList<int> inds, IList<float[]> distances)
        {
            var n = inds.Count;
            var pairDistances = new float[n * (n - 1) / 2];
            var cnt = 0;
            for (int i = 0; i < n; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    var i1 = inds[i];
                    var i2 = inds[j];
                    var xi1 = Math.Min(i1, i2);
                    var xi2 = Math.Max(i1, i2);
                    var d = distances[xi2][xi1];
                    pairDistances[cnt] = float.IsNaN(d) ? float.MaxValue : d;
                    cnt++;
                }
            }
            var median = ArrayUtils.Median(pairDistances);
            if (median < float.MaxValue)
            {
                return median;
            }
            var max = float.MinValue;
            foreach (var f in pairDistances)
            {
                if (f > max && f < float.MaxValue)
                {
                    max = f;
                }
            }
            if (max < float.MaxValue && max > float.MinValue)
            {
                return max;
            }

            return double.NaN;
        }

        /// <summary>
        /// Keeps the terms whose row count lies between minSize and maxSize inclusive. With the
        /// defaults of 3 and 3000, a term on 2 rows is skipped.
        /// </summary>
        private static string[] GetValidCategories(IList<string[]> cat, IEnumerable<string> allVals, int minSize, int maxSize)
        {
            var list = new List<string>();
            foreach (var val in allVals)
            {
                var indices = GetIndices(cat, val);
                if (indices.Length < minSize || indices.Length > maxSize)
                {
                    continue;
                }
                list.Add(val);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Returns the indices of rows whose entry array contains val. It relies on the sorting
        /// done in CalcTermDistances.
        /// </summary>
        private static int[] GetIndices(IList<string[]> cat, string val)
        {
            var list = new List<int>();
            for (int i = 0; i < cat.Count; i++)
            {
                if (Array.BinarySearch(cat[i], val) >= 0)
                {
                    list.Add(i);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Offers every category column, all selected by default, with a minimum size of 3, a
        /// maximum size of 3000 and an FDR of 0.05.
        /// </summary>
        public Parameters GetParameters(IMatrixData mdata, ref string errorString)
        {
            var catNames = mdata.CategoryColumnNames;
            var vals = ArrayUtils.ConsecutiveInts(catNames.Count);
            return new Parameters(new Parameter[]
            {
                new MultiChoiceParam("Categories")
                {
                    Values = catNames,
                    Value = vals
                },
                new IntParam("Min. size", 3),
                new IntParam("Max. size", 3000),
                new DoubleParam("FDR", 0.05)
            });
        }
    }
}
