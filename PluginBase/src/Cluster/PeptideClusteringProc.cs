/*
 * Clusters peptide sequences from a chosen string column and adds a category column naming each
 * row's cluster. Sequences are cut at the first semicolon and grouped by length, because the
 * one-hot encoding in ClusterPeptides needs equal lengths within a group. Each length group is
 * clustered separately with k-means. Its cluster indices are then shifted past those of earlier
 * groups, so ids stay distinct across groups. Names are zero-padded to a common width and carry
 * the length when more than one length occurs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BaseLibS.Mol;
using BaseLibS.Num;
using BaseLibS.Num.Cluster;
using BaseLibS.Num.Matrix;
using BaseLibS.Graph;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;

namespace PluginBase.Cluster{
    public class PeptideClusteringProc : IMatrixProcessing {
        public bool HasButton => false;
        public Bitmap2 DisplayImage => null;
        public string Description => "";
        public string Name => "Peptide clustering";
        public bool IsActive => !Utils.BuildType.publicVersion;
        public string Heading => "Clustering";
        public string HelpOutput => null;
        public string[] HelpSupplTables => new string[0];
        public int NumSupplTables => 0;
        public float DisplayRank => 9;
        public string[] HelpDocuments => new string[0];
        public int NumDocuments => 0;
        public string Url => "http://docs.example/doku.php?id=perseus:internal:activities:MatrixProcessing:Clustering:PeptideClusteringProc";
        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        public Parameters GetParameters(IMatrixData mdata, ref string errString) {
            string[] colnames = mdata.StringColumnNames.ToArray();
	        int sequInd = 0;
	        for (int i = 0; i < colnames.Length; i++) {
		        // Preselects the first string column whose name contains "sequence" in any case,
		        // else column 0.
		        if (!colnames[i].ToLower().Contains("sequence")) continue;
		        sequInd = i;
		        break;
	        }
	        Parameters p = new Parameters(
		        new SingleChoiceParam("Peptide sequences", sequInd) { Values = colnames },
		        new IntParam("Number of clusters", 5)
	        );
            return p;
        }

        public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables, ref IDocumentData[] documents, ProcessInfo processInfo) {
	        int seqInd = param.GetParam<int>("Peptide sequences").Value;
	        int nclusters = param.GetParam<int>("Number of clusters").Value;
	        string[] seqs = mdata.StringColumns[seqInd];
	        int[][] inds;
	        int[] lens;
	        string[][] sortedseqs = SortByLength(CutSemicolon(seqs), out inds, out lens);
	        int ngroups = 0;
	        int[] groupids = new int[seqs.Length];
	        int[] grouplens = new int[seqs.Length];
	        bool severalLengths = lens.Length > 1;
	        for (int i = 0; i < sortedseqs.Length; i++) {
		        string[] seqGroup = sortedseqs[i];
		        int[] inds2 = inds[i];
		        int[] ids = ClusterPeptides(seqGroup, nclusters, processInfo);
		        // The group's cluster count is taken from its largest returned index, so the next
		        // group's ids start right after it.
		        int nclust2 = ArrayUtils.Max(ids) +1;
		        for (int j = 0; j < inds2.Length; j++) {
			        // inds2 maps each position in the sorted group back to its original row, so
			        // results are written in input order.
			        groupids[inds2[j]] = ids[j] + ngroups;
			        grouplens[inds2[j]] = lens[i];
                }
                ngroups += nclust2;
	        }
	        string[][] names = new string[groupids.Length][];
	        // ndigits is the floor of log10 of the largest one-based id. For example, ids up to 11
	        // give log10(12) = 1.08, so ndigits is 1.
	        int ndigits = (int)Math.Log10(ArrayUtils.Max(groupids) + 1);
	        for (int i = 0; i < names.Length; i++) {
		        // Ids are shown one-based. With ndigits 1, id 4 becomes "Cluster05" and id 11
		        // becomes "Cluster12".
		        string clustName = "Cluster" + FillUp(groupids[i] + 1, ndigits);
		        if (severalLengths) {
			        clustName += " (len=" + grouplens[i] + ")";
		        }
		        names[i] = new[] { clustName };
	        }
	        mdata.AddCategoryColumn("Cluster", "Cluster", names);
        }

        private static string[] CutSemicolon(IList<string> seq) {
	        string[] rtrn = new string[seq.Count];
	        for (int i = 0; i < rtrn.Length; i++) {
		        rtrn[i] = seq[i].Contains(";") ? seq[i].Substring(0, seq[i].IndexOf(';')) : seq[i];
	        }
	        return rtrn;
        }

        private static string FillUp(int i, int ndigits) {
	        // Prepends ndigits minus floor(log10(i)) zeros, so FillUp(5, 1) gives "05" and
	        // FillUp(12, 1) gives "12". Callers pass one-based ids, so i is at least 1.
	        int ncurr = (int) Math.Log10(i);
	        StringBuilder sb = new StringBuilder();
	        for (int j = 0; j < ndigits - ncurr; j++) {
		        sb.Append("0");
	        }
	        return sb.ToString()+i;
        }

        private static int[] ClusterPeptides(IList<string> seqs, int nclusters, ProcessInfo pInfo) {
            // Every sequence in a group has the length of the first, as SortByLength groups them
            // by length, and this length fixes the feature width.
            int len1 = seqs[0].Length;
            int nseqs = seqs.Count;
            string aas = AminoAcids.SingleLetterAas;
            var indmap = ArrayUtils.InverseMap(aas.ToCharArray());
            int naa = aas.Length;
            // Each row is a one-hot vector with a block of naa columns per position. The amino
            // acid at alphabet index k in position j sets column naa*j+k, and characters outside
            // the alphabet leave their block all zero.
            float[,] discr = new float[nseqs, naa * len1];
            for (int i = 0; i < nseqs; i++) {
                string seq = seqs[i];
                for (int j = 0; j < len1; j++) {
                    char aa = seq[j];
                    if (!indmap.ContainsKey(aa)) {
                        // ignore symbol
                    } else {
                        int ind = indmap[aa];
                        discr[i, naa * j + ind] = 1;
                    }
                }
            }
            int maxIter = Int32.MaxValue;
            // Runs one k-means pass with no iteration cap and discards the centers.
            KmeansClustering.GenerateClusters(new FloatMatrixIndexer(discr), nclusters, maxIter, 1, pInfo.Progress, out _, out var assignment);
            return assignment;
        }


        private static string[][] SortByLength(IList<string> sequences, out int[][] inds, out int[] lens) {
	        Dictionary<int, List<int>> sorting = new Dictionary<int, List<int>>();
	        for (int i = 0; i < sequences.Count; i++) {
		        string seq = sequences[i];
		        int len = seq.Length;
		        if (!sorting.ContainsKey(len)) {
			        sorting.Add(len, new List<int>());
		        }
		        sorting[len].Add(i);
	        }
	        // Lengths are sorted ascending, so groups, and therefore cluster ids, follow
	        // increasing length. Row indices inside a group stay in input order.
	        int[] keys = sorting.Keys.ToArray();
	        Array.Sort(keys);
	        inds = new int[keys.Length][];
	        string[][] rtrn = new string[keys.Length][];
	        for (int i = 0; i < keys.Length; i++) {
		        inds[i] = sorting[keys[i]].ToArray();
		        rtrn[i] = sequences.SubArray(inds[i]);
	        }
	        lens = keys;
	        return rtrn;
        }
    }
}
