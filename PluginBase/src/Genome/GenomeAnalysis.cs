/*
 * Replaces every expression value of a matrix with a position-based significance score. Rows are
 * grouped by a single-valued chromosome category and ordered by a numeric position, and each
 * expression column is split into per-chromosome profiles of its non-NaN values. Windows of
 * growing length slide along each profile, and each window gets a one-sample t-test p-value. A
 * cutoff is chosen at the requested FDR by comparing the observed p-values with those from
 * profiles shuffled across chromosomes. Each point then takes, among the significant windows
 * covering it, the window median of largest magnitude, and ProcessData writes that value back to
 * the row it came from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseLib.Graphic;
using BaseLibS.Api;
using BaseLibS.Graph;
using BaseLibS.Num;
using BaseLibS.Param;
using BaseLibS.Util;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PluginBase.Properties;
using BaseLibS.Num.Matrix;
using BaseLibS.Num.Test.Univariate.OneSample;
using Utils.Num.Test.Univariate.OneSample;
using MatrixIndexer = BaseLibS.Num.Matrix.MatrixIndexer;


namespace PluginBase.Genome
{
    public class GenomeAnalysis : IMatrixProcessing
    {
        private readonly OneSampleTest test = new OneSampleTTest();
        /// <summary>
        /// Static and seeded with 7, so all instances draw from one shared sequence, and later runs
        /// continue that sequence rather than restart it.
        /// </summary>
        private static readonly Random2 random = new Random2(7);

        public bool HasButton
        {
            get { return false; }
        }

        public Bitmap2 DisplayImage
        {
            get { return Resources.genomeButton_Image.ToBitmap2(); }
        }

        public string Description
        {
            get { return ""; }
        }

        public string HelpOutput
        {
            get { return ""; }
        }

        public string[] HelpSupplTables
        {
            get { return new string[] { }; }
        }

        public int NumSupplTables
        {
            get { return 0; }
        }

        public string[] HelpDocuments
        {
            get { return new string[] { }; }
        }

        public int NumDocuments
        {
            get { return 0; }
        }

        public string Name
        {
            get { return "Genome profiling"; }
        }

        public string Heading
        {
            get { return "Genome"; }
        }

        public bool IsActive
        {
            get { return !Utils.BuildType.publicVersion; }
        }

        public float DisplayRank
        {
            get { return 0; }
        }

        public string Url
        {
            get { return "http://docs.example/doku.php?id=perseus:internal:activities:MatrixProcessing:Genome:GenomeAnalysis"; }
        }

        public int GetMaxThreads(Parameters parameters)
        {
            return 1;
        }

        public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables, ref IDocumentData[] documents, ProcessInfo processInfo)
        {
            int randomization = param.GetParam<int>("Number of randomizations").Value;
            double fdr = param.GetParam<double>("FDR").Value;
            // Both values are indexes into the category and numeric column lists offered by
            // GetParameters.
            int chrComponent = param.GetParam<int>("Chromosome column").Value;
            int posComponent = param.GetParam<int>("Position column").Value;
            string[][] chromo = mdata.GetCategoryColumnAt(chrComponent);
            double[] pos = mdata.NumericColumns[posComponent];
            ISet<string> chromoSet = new HashSet<string>();
            for (int i = 0; i < chromo.Length; i++)
            {
                // Rows without exactly one chromosome name, or without a position, are emptied
                // here. CalcIndices then skips them, no NaN position reaches its sort, and their
                // output stays NaN.
                if (chromo[i].Length != 1 || double.IsNaN(pos[i]))
                {
                    chromo[i] = new string[0];
                }
                else
                {
                    chromoSet.Add(chromo[i][0]);
                }
            }
            // A set keeps each chromosome once, and SortChromosomes then fixes the order of the
            // per-chromosome profile arrays.
            string[] allChromo = ArrayUtils.ToArray(chromoSet);
            allChromo = SortChromosomes(allChromo);

            int[][] indices = CalcIndices(allChromo, chromo, pos);
            int[][][] avPos;
            // profiles[column][chromosome] holds the non-NaN values in position order, and avPos
            // holds the matching row numbers, so the two arrays stay index-aligned.
            double[][][] profiles = CalcProfiles(mdata.Values, indices, out avPos);
            double[][][] sig = CalcSignificanceProfile(profiles, fdr, randomization);

            // Filling with NaN first means cells never reached through avPos (excluded rows and
            // NaN inputs) come out as NaN. Covered points outside any significant window get 0
            // from CalcSignificanceProfile.
            double[,] s = new double[mdata.RowCount, mdata.ColumnCount];
            for (int i = 0; i < s.GetLength(0); i++)
            {
                for (int j = 0; j < s.GetLength(1); j++)
                {
                    s[i, j] = double.NaN;
                }
            }
            for (int i = 0; i < profiles.Length; i++)
            {
                for (int j = 0; j < profiles[i].Length; j++)
                {
                    for (int k = 0; k < profiles[i][j].Length; k++)
                    {
                        s[avPos[i][j][k], i] = sig[i][j][k];
                    }
                }
            }
            // The whole value matrix is replaced, and supplTables and documents are left as they
            // were.
            mdata.Values.Set(s);
        }

        private double[][][] CalcSignificanceProfile(IList<double[][]> profiles, double fdr, int nrand)
        {
            // Window lengths are capped at half the longest chromosome profile of the first
            // expression column, using integer division. For example, 20 points give maxsize 10
            // and sizes 3, 4, 6 and 8.
            int maxsize = ArrayUtils.Max(GetLengths(profiles[0]))/2;
            double fact = Math.Sqrt(2);
            IEnumerable<int> sizes = GetSizes(3, maxsize, fact);
            // res starts at 0, so points under no significant window keep 0.
            double[][][] res = new double[profiles.Count][][];
            for (int i = 0; i < profiles.Count; i++)
            {
                res[i] = new double[profiles[i].Length][];
                for (int j = 0; j < profiles[i].Length; j++)
                {
                    res[i][j] = new double[profiles[i][j].Length];
                }
            }
            foreach (int size in sizes)
            {
                int[][][] sig = CalcSignificance(profiles, size, fdr, nrand);
                for (int i = 0; i < sig.Length; i++)
                {
                    for (int j = 0; j < sig[i].Length; j++)
                    {
                        for (int k = 0; k < sig[i][j].Length; k++)
                        {
                            // Window starts from CalcSignificance are at most count-size-1, so
                            // start+size stays inside the profile.
                            double[] subProfile = ArrayUtils.SubArray(profiles[i][j], sig[i][j][k], sig[i][j][k] + size);
                            double med = ArrayUtils.Median(subProfile);
                            for (int p = sig[i][j][k]; p < sig[i][j][k] + size; p++)
                            {
                                // Each point keeps the median with the largest magnitude across
                                // all sizes and windows. Because the comparison is strict, the
                                // earlier median wins a tie, and a median of exactly 0 never
                                // replaces the initial 0.
                                if (Math.Abs(med) > Math.Abs(res[i][j][p]))
                                {
                                    res[i][j][p] = med;
                                }
                            }
                        }
                    }
                }
            }
            return res;
        }

        private int[][][] CalcSignificance(IList<double[][]> profiles, int size, double fdr, int nrand)
        {
            // Windows advance by about a tenth of their size, with a minimum of 1. Sizes below 15
            // step by 1, and size 23 steps by round(2.3) = 2.
            int step = Math.Max(1, (int) Math.Round(size/10d));
            double[][][] pvals = new double[profiles.Count][][];
            int[][][] starts = new int[profiles.Count][][];
            for (int i = 0; i < pvals.Length; i++)
            {
                pvals[i] = new double[profiles[i].Length][];
                starts[i] = new int[profiles[i].Length][];
                for (int j = 0; j < pvals[i].Length; j++)
                {
                    CalcPvals(profiles[i][j], out pvals[i][j], out starts[i][j], size, step);
                }
            }
            // For the null distribution, each randomization shuffles every column's values across
            // chromosomes while keeping chromosome lengths. The window p-values of all shuffled
            // profiles are pooled.
            List<double> randpvals = new List<double>();
            for (int i = 0; i < nrand; i++)
            {
                IEnumerable<double[][]> rand = RandomizeProfiles(profiles);
                foreach (double[] p in rand.SelectMany(t1 => t1))
                {
                    double[] tpvals;
                    int[] tstarts;
                    CalcPvals(p, out tpvals, out tstarts, size, step);
                    randpvals.AddRange(tpvals);
                }
                // The size is checked only after a full randomization, so the pool can exceed
                // 3,000,000 values and fewer than nrand randomizations may be used.
                if (randpvals.Count > 3000000)
                {
                    break;
                }
            }
            // Observed p-values are appended after the random ones, so every index from npts
            // upward marks an observed entry in isObs.
            int npts = randpvals.Count;
            foreach (double[] p in pvals.SelectMany(t1 => t1))
            {
                randpvals.AddRange(p);
            }
            int nobs = randpvals.Count - npts;
            bool[] isObs = new bool[randpvals.Count];
            for (int i = 0; i < isObs.Length; i++)
            {
                isObs[i] = i >= npts;
            }
            // isObs is permuted into the same order as the pooled p-values, so the walk below sees
            // observed and random labels in that order.
            int[] ord = ArrayUtils.Order(randpvals.ToArray());
            isObs = ArrayUtils.SubArray(isObs, ord);
            int thres = -1;
            double observedCount = 0;
            double randomCount = 0;
            // The test randomCount/observedCount < npts/nobs*fdr equals
            // (randomCount/npts)/(observedCount/nobs) < fdr. It compares the random fraction with
            // the observed fraction reached so far, and thres becomes the last position that
            // passes. For example, npts 1000, nobs 100 and fdr 0.02 give a bound of 0.2, that is,
            // under one random value per five observed. While observedCount is 0 the ratio is
            // infinite, so it never passes.
            for (int i = 0; i < isObs.Length; i++)
            {
                if (isObs[i])
                {
                    observedCount++;
                }
                else
                {
                    randomCount++;
                }
                if (randomCount/observedCount < npts / (double) nobs * fdr)
                {
                    thres = i;
                }
            }
            // With no passing position, the first sorted value becomes the cutoff. Because the
            // test below is strict, a window then counts only if its p is below that value.
            if (thres == -1)
            {
                thres = 0;
            }
            double thresholdOnProfile = randpvals[ord[thres]];
            int[][][] sig = new int[profiles.Count][][];
            for (int i = 0; i < pvals.Length; i++)
            {
                sig[i] = new int[profiles[i].Length][];
                for (int j = 0; j < pvals[i].Length; j++)
                {
                    List<int> list = new List<int>();
                    for (int k = 0; k < pvals[i][j].Length; k++)
                    {
                        // Only windows strictly below the pooled cutoff count, and the result
                        // lists their start offsets per column and chromosome.
                        if (pvals[i][j][k] < thresholdOnProfile)
                        {
                            list.Add(starts[i][j][k]);
                        }
                    }
                    sig[i][j] = list.ToArray();
                }
            }
            return sig;
        }

        private void CalcPvals(IList<double> profile, out double[] pvals, out int[] starts, int size, int step)
        {
            List<double> ppvals = new List<double>();
            List<int> sstarts = new List<int>();
            // The loop stops before any window would end exactly at the profile's end. With 10
            // points, size 3 and step 1, starts run from 0 to 6, so the last point is never
            // covered. Profiles of size points or fewer yield no windows.
            for (int start = 0; start + size < profile.Count; start += step)
            {
                double[] subProfile = ArrayUtils.SubArray(profile, start, start + size);
                double t;
                double df;
                double p;
                double mean;
                // Each window gets a one-sample test against a mean of 0, and only p is kept.
                test.Test(subProfile, 0, out t, out p, out df, out mean);
                // The cast rounds p to single precision before it is stored, for both observed and
                // shuffled profiles, so comparisons between them happen at that precision.
                ppvals.Add((float) p);
                sstarts.Add(start);
            }
            pvals = ppvals.ToArray();
            starts = sstarts.ToArray();
        }

        private static IEnumerable<int> GetSizes(int minLen, int maxLen, double lenStep)
        {
            List<int> list = new List<int>();
            // Sizes grow by the factor lenStep with rounding, but by at least 1, so the loop
            // always advances. Starting from 3 with factor sqrt(2), this gives 3, 4, 6, 8, 11, 16
            // and 23.
            for (int size = minLen; size <= maxLen; size = Math.Max((int) Math.Round(size*lenStep), size + 1))
            {
                list.Add(size);
            }
            return list.ToArray();
        }

        private static IEnumerable<double[][]> RandomizeProfiles(IList<double[][]> profiles)
        {
            double[][][] ret = new double[profiles.Count][][];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = ShuffleProfiles(profiles[i]);
            }
            return ret;
        }

        private static double[][] ShuffleProfiles(IList<double[]> profiles)
        {
            // The chromosome profiles are treated as one concatenated vector, and starts holds
            // each chromosome's offset into it. For example, lengths {3, 2} give starts {0, 3} and
            // a total of 5.
            int[] lengths = GetLengths(profiles);
            int total = (int) ArrayUtils.Sum(lengths);
            int[] starts = new int[lengths.Length];
            starts[0] = 0;
            for (int i = 1; i < starts.Length; i++)
            {
                starts[i] = starts[i - 1] + lengths[i - 1];
            }
            // A random permutation of flat indices is mapped back to chromosome and position, then
            // cut into the original lengths. Each chromosome keeps its size but draws values from
            // the whole column.
            int[] perm = random.NextPermutation(total);
            int[] chromos, pos;
            PermToChrPos(perm, starts, out chromos, out pos);
            int[][] newChromos = Split(chromos, starts, lengths);
            int[][] newPos = Split(pos, starts, lengths);
            double[][] result = new double[newChromos.Length][];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = new double[newChromos[i].Length];
                for (int j = 0; j < result[i].Length; j++)
                {
                    result[i][j] = profiles[newChromos[i][j]][newPos[i][j]];
                }
            }
            return result;
        }

        public static T[][] Split<T>(T[] vec, int[] starts, int[] lens)
        {
            // Cuts vec into one consecutive slice per chromosome, where slice i covers starts[i]
            // up to starts[i]+lens[i].
            T[][] result = new T[starts.Length][];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = ArrayUtils.SubArray(vec, starts[i], starts[i] + lens[i]);
            }
            return result;
        }

        private static void PermToChrPos(IList<int> perm, int[] starts, out int[] chromo, out int[] pos)
        {
            chromo = new int[perm.Count];
            pos = new int[perm.Count];
            for (int i = 0; i < perm.Count; i++)
            {
                PermToChrPos(perm[i], starts, out chromo[i], out pos[i]);
            }
        }

        private static void PermToChrPos(int perm, int[] starts, out int chromo, out int pos)
        {
            // With starts {0, 3}, flat index 4 gives chromosome 1 and position 1. pos is a valid
            // offset only when FloorIndex returns the last start not above perm.
            chromo = ArrayUtils.FloorIndex(starts, perm);
            pos = perm - starts[chromo];
        }

        private static int[] GetLengths(IList<double[]> profiles)
        {
            int[] result = new int[profiles.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = profiles[i].Length;
            }
            return result;
        }

        private static double[][][] CalcProfiles(MatrixIndexer matrix, IList<int[]> indices, out int[][][] avPos)
        {
            // Profiles are built per expression column, and indices already holds each
            // chromosome's rows sorted by position.
            int nesets = matrix.ColumnCount;
            int nchromo = indices.Count;
            double[][][] profiles = new double[nesets][][];
            avPos = new int[nesets][][];
            for (int i = 0; i < nesets; i++)
            {
                profiles[i] = new double[nchromo][];
                avPos[i] = new int[nchromo][];
            }

            for (int i = 0; i < nesets; i++)
            {
                for (int j = 0; j < nchromo; j++)
                {
                    List<double> f = new List<double>();
                    List<int> list = new List<int>();
                    int[] chromoInds = indices[j];
                    foreach (int m in chromoInds)
                    {
                        double ratio = matrix.Get(m, i);
                        // NaN values are dropped, so profile lengths for the same chromosome can
                        // differ between columns. list records which row each kept value came
                        // from.
                        if (!double.IsNaN(ratio))
                        {
                            f.Add(ratio);
                            list.Add(m);
                        }
                    }
                    profiles[i][j] = f.ToArray();
                    avPos[i][j] = list.ToArray();
                }
            }
            return profiles;
        }

        /// <summary>
        /// Integer names come first in numeric order, then the rest alphabetically. For example,
        /// {"X","10","2"} becomes {"2","10","X"}.
        /// </summary>
        internal static string[] SortChromosomes(ICollection<string> chromo)
        {
            List<string> foundChromosome = new List<string>();
            List<string> open = new List<string>();
            foreach (string s in chromo)
            {
                int x;
                // Only whether Parser.TryInt succeeds matters: x is discarded, and the integer
                // sort below parses the names again.
                bool ok = Parser.TryInt(s, out x);
                if (ok)
                {
                    foundChromosome.Add(s);
                }
                else
                {
                    open.Add(s);
                }
            }
            foundChromosome.Sort((a, b) => int.Parse(a).CompareTo(int.Parse(b)));
            open.Sort();
            // The input comes from a set in ProcessData, so no name appears twice and the two
            // groups fill res exactly.
            string[] res = new string[chromo.Count];
            for (int i = 0; i < foundChromosome.Count; i++)
            {
                res[i] = "" + foundChromosome[i];
            }
            for (int i = 0; i < open.Count; i++)
            {   
                res[i + foundChromosome.Count] = open[i];
            }
            return res;
        }

        internal static int[][] CalcIndices(string[] allChromo, string[][] chromo, double[] pos)
        {
            int n = allChromo.Length;
            List<int>[] indices = new List<int>[n];
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = new List<int>();
            }
            for (int i = 0; i < chromo.Length; i++)
            {
                // Rows emptied in ProcessData are skipped here. IndexOf finds chr because
                // allChromo was built from these same names.
                if (chromo[i].Length == 1)
                {
                    string chr = chromo[i][0];
                    int ind = ArrayUtils.IndexOf(allChromo, chr);
                    indices[ind].Add(i);
                }
            }
            int[][] I = new int[n][];
            for (int i = 0; i < indices.Length; i++)
            {
                I[i] = indices[i].ToArray();
                // Each chromosome's row numbers are reordered by position, so its profile runs
                // along the chromosome.
                double[] temp = ArrayUtils.SubArray(pos, I[i]);
                int[] order = ArrayUtils.Order(temp);
                I[i] = ArrayUtils.SubArray(I[i], order);
            }
            return I;
        }

        public Parameters GetParameters(IMatrixData mdata, ref string errorString)
        {
            List<string> numericNames = mdata.NumericColumnNames;
            List<string> catNames = mdata.CategoryColumnNames;
            // Columns named Chromosome and Position are preselected when present, and otherwise
            // the first column of each kind is used.
            int m = ArrayUtils.IndexOf(catNames, "Chromosome");
            if (m < 0)
            {
                m = 0;
            }
            int n = ArrayUtils.IndexOf(numericNames, "Position");
            if (n < 0)
            {
                n = 0;
            }
            // The FDR bound and the randomization count are passed on to CalcSignificance, which
            // may stop randomizing early once its random pool is large.
            return new Parameters(new SingleChoiceParam("Chromosome column", m) { Values = catNames },
                new SingleChoiceParam("Position column", n) { Values = numericNames },
                new DoubleParam("FDR", 0.02),
                new IntParam("Number of randomizations", 100));
        }
    }
}
