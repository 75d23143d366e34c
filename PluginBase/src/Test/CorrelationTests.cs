/*
 * Computes, for each main-data row, an association between its values and one chosen numeric
 * annotation row across columns, and appends the results as new columns to the same matrix.
 * ProcessData reads back the options built by GetParameters and resolves the column sets with
 * GetColInds: all valid columns, a selection, or one set per category. It then picks formula
 * objects by index or by name. The Correlation branch writes a coefficient column and a p-value
 * column per set, then a significance category column, plus q-values in the two FDR modes. The
 * Distance branch writes only linear regression coefficients.
 */
using BaseLibS.Graph;
using BaseLibS.Num;
using BaseLibS.Num.Test;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusPluginLib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Utils.Num.Corr;
using BaseLib.Graphic;

namespace PluginBase.Test {
	/// <summary>
	/// Holds no per-instance state: all computation runs in static methods, and the only shared
	/// state is the generator r2, used by ComputePermutations.
	/// </summary>
	public class CorrelationTests : IMatrixProcessing {
		public static readonly Random2 r2 = new Random2(7);
		public string Name {get { return "Correlation tests"; }}
		public string Heading {get { return "Tests"; }}
		/// <summary>
		/// The activity is hidden whenever Utils.BuildType.publicVersion is true.
		/// </summary>
		public bool IsActive { get { return !Utils.BuildType.publicVersion; } }
		public float DisplayRank { get { return 10; } }
		public bool HasButton { get { return true; } }
		public Bitmap2 DisplayImage { get { return Properties.Resources.trendline_Image.ToBitmap2(); } }
		public string Description { get { return "Correlation between annotation and main data rows are computed. Note that technicala replicates have to be averaged before correlations are computed"; } }

		public string Url { get { return "http://docs.example/doku.php?id=perseus:internal:activities:MatrixProcessing:Tests:CorrelationTests"; } }

		public string HelpOutput { get { return "Three numerical columns are added, one containing the p-value, another one"
					+ " containing the corrected p-value and one containing the correlation coefficient. In addition there is a"
					+ " categorical column added in which it is indicated by a '+' when the row is significant with respect to the"
					+ " specified criteria."; } }
		public string[] HelpSupplTables { get { return new string[0]; } }
		public int NumSupplTables { get { return 0; } }
		public string[] HelpDocuments { get { return new string[0]; } }
		public int NumDocuments { get { return 0; } }

		/// <summary>
		/// One thread is requested regardless of the parameters.
		/// </summary>
		public int GetMaxThreads(Parameters parameters) {
			return 1;
		}

		/// <summary>
		/// Returns null with an error message when there is no numeric annotation row to choose
		/// from. ProcessData fetches every parameter back by its title string, so titles here and
		/// there must stay identical.
		/// </summary>
		public Parameters GetParameters(IMatrixData mdata, ref string errorString) {
			if (mdata.NumericRowCount == 0) { errorString = "No numeric row is loaded."; return null; }
			return new Parameters(new Parameter[] {
				new SingleChoiceParam("Numerical row"){Values = mdata.NumericRowNames, Help = "The numerical row against which we test for correlation."},
				GetColumnModeParam(mdata), GetFormulaParams(mdata), new StringParam("Suffix"){Help = "This suffix will be attached to newly generated columns. That way columns from multiple runs of the test can be distinguished more easily."}
			}); }

		/// <summary>
		/// The two entries of Values pair by index with the two sub-parameter sets. ProcessData
		/// treats index 0 as the correlation branch, which alone has truncation and -Log10 options.
		/// The correlation Type strings double as keys in GetCorrelationPValMethod.
		/// </summary>
		private static SingleChoiceWithSubParams GetFormulaParams(IMatrixData mdata) {
			Parameters correlationParam= new Parameters(new Parameter[]{new SingleChoiceParam("Type"){Values = new List<string>() { "Pearson correlation", "Spearman rank correlation", "Log2(Absence-presence enrichment factor)" }, Value =0, Help="Which measure of correlation should be calculated?"},
				GetTruncationParam(mdata, true, true), new BoolParam ("-Log10"){Value=true,Help="Indicate here whether the p-value or -Log10 of the p-value should be reported in the output matrix." } });

			Parameters associationParam= new Parameters(new Parameter[]{new SingleChoiceParam("Type"){Values = new List<string>() { "Linear regression" }, Value =0, Help="Which measure of correlation should be calculated?"}
			});
			var lp = new Parameters[] { correlationParam, associationParam };
			SingleChoiceWithSubParams scp = new SingleChoiceWithSubParams("Type of association");
			scp.Values = new string[] { "Correlation", "Distance" };
			scp.SubParams = lp;
			return scp;
        }


		/// <summary>
		/// The three modes pair by index with their sub-parameters and with the cases 0, 1 and 2 in
		/// GetColInds. The first mode needs no extra input, so it gets an empty Parameters.
		/// </summary>
		private static SingleChoiceWithSubParams GetColumnModeParam (IMatrixData mdata) {
			var lp = new Parameters[] { new Parameters(),
					new Parameters(new MultiChoiceParam ("Columns", ArrayUtils.ConsecutiveInts(mdata.ColumnCount)) { Values = mdata.ColumnNames }),
					new Parameters(new SingleChoiceParam ("Grouping") { Values = mdata.CategoryRowNames })};
			SingleChoiceWithSubParams scp = new SingleChoiceWithSubParams("Column mode");
			scp.Values = new string[] {"Use all columns", "Use selected columns", "Separate calculations within groups" };
			scp.SubParams= lp;
			return scp;
		}

		/// <summary>
		/// Builds the truncation choice with one sub-parameter set per mode. The permutation set
		/// can be extended with a randomization count and a grouping to preserve, depending on the
		/// two flags.
		/// </summary>
		internal static SingleChoiceWithSubParams GetTruncationParam(IMatrixData mdata, bool hasRandomizations, bool hasPreserveSubgroups) {
			var pLp = new Parameters(new Parameter[]{new DoubleParam("Threshold p-value", 0.05){Help="Rows with a test result below this value are reported as significant. "
					+ "Depending on the choice made above this threshold value is applied to the p-value "
					+ "or to the Benjamini Hochberg or permutation-based FDR."} });
			var bLp = new Parameters(new Parameter[]{new DoubleParam("FDR", 0.05){Help="Rows with a test result below this value are reported as significant. "
					+ "Depending on the choice made above this threshold value is applied to the p-value "
					+ "or to the Benjamini Hochberg or permutation-based FDR."} });
			var pLpWithRand = new List<Parameter>(new Parameter[]{new DoubleParam("FDR", 0.05){Help="Rows with a test result below this value are reported as significant. "
					+ "Depending on the choice made above this threshold value is applied to the p-value "
					+ "or to the Benjamini Hochberg or permutation-based FDR."} });
			if (hasRandomizations) { pLpWithRand.Add(new IntParam("Number of randomizations", 250)); }
			// "<None>" is prepended so that choice index 0 means no grouping; ProcessData
			// subtracts one to get the category row index.
			if (hasPreserveSubgroups) { pLpWithRand.Add(new SingleChoiceParam("Preserve grouping in randomizations")
				{ Values = ArrayUtils.Concat(new string[]{"<None>"}, mdata.CategoryRowNames)}); }
			// The default is cast from TestTruncation, and ProcessData maps the chosen index back
			// as 0 to Pvalue, 1 to Bh and 2 to PermutationFdr, so the order of Values and
			// SubParams must match that mapping.
			var a = new SingleChoiceWithSubParams("Use for truncation") { Value = (int) TestTruncation.PermutationFdr,
				Values = new[] {"P-value", "Benjamini-Hochberg FDR", "Permutation-based FDR"},
				SubParams = new[] { pLp, bLp, new Parameters(pLpWithRand) },
				Help="Choose here whether the truncation should be based on the p-values,"
				+"if the Benjamini Hochberg correction for multiple hypothesis testing should be applied, or if a permutation-based FDR is"
				+" calculated."
			};
			return a;
		}

		public void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables, ref IDocumentData[] documents, ProcessInfo processInfo) {
			int numRowInd = param.GetParam<int>("Numerical row").Value;
			double[] numRow = mdata.NumericRows[numRowInd];
			string[] uniqueGroupNames;
			// Columns whose annotation value is NaN or infinite are already dropped here.
			// uniqueGroupNames receives one name per column set, used later as a column-name
			// suffix.
			int[][] colInds = GetColInds(param.GetParamWithSubParams<int>("Column mode"), mdata, numRow, out uniqueGroupNames);
			string suffix = param.GetParam<string>("Suffix").Value;
			int typeOfCorrelation = param.GetParamWithSubParams<int>("Type of association").Value;
			bool calculateCorrelation = (typeOfCorrelation == 0);
			var typeOfCorrelationParam = param.GetParamWithSubParams<int>("Type of association");
			// The formula table is indexed by the association choice and by the position of the
			// chosen Type, so the Type lists must stay in the same order as the arrays in
			// GetFormula.
			var type = GetFormula(typeOfCorrelation,typeOfCorrelationParam.GetSubParameters().GetParam<int>("Type").Value);
			if (calculateCorrelation) {
				var pValMethod = GetCorrelationPValMethod(typeOfCorrelationParam.GetSubParameters().GetParam("Type").StringValue);
				bool toLog = typeOfCorrelationParam.GetSubParameters().GetParam<bool>("-Log10").Value;
				var truncationParam = typeOfCorrelationParam.GetSubParameters().GetParamWithSubParams<int>("Use for truncation");
				int num = truncationParam.Value;
				TestTruncation truncation = num == 0 ? TestTruncation.Pvalue : (num == 1 ? TestTruncation.Bh : TestTruncation.PermutationFdr);
				// The permutation mode reads the same "FDR" title as the Benjamini-Hochberg mode,
				// so only the p-value mode uses the other threshold.
				double threshold = (truncation == TestTruncation.Pvalue) ? truncationParam.GetSubParameters().GetParam<double>("Threshold p-value").Value : truncationParam.GetSubParameters().GetParam<double>("FDR").Value;
				// nrand and preserve keep these defaults unless the permutation mode is chosen.
				int nrand = -1;
				int[][] preserve = null;
				if (num == 2) {
					Parameters pp = truncationParam.GetSubParameters();
					nrand = pp.GetParam<int>("Number of randomizations").Value;
					int grInd = pp.GetParam<int>("Preserve grouping in randomizations").Value - 1;
					if (grInd >= 0) {
						string[][] catRow = mdata.GetCategoryRowAt(grInd);
						// Each column may carry several categories. The groups are turned into
						// column index lists, and duplicates in their concatenation mean some
						// column belongs to two groups, for example a column tagged {"A","B"}.
						// Such a grouping is rejected before any column is added.
						string[] vals = ArrayUtils.UniqueValuesPreserveOrder(ArrayUtils.Concat(catRow));
						int[][] inds = PerseusPluginUtils.GetMainColIndices(catRow, vals);
						int[] a = ArrayUtils.Concat(inds);
						int[] b = ArrayUtils.UniqueValues(a);
						if (a.Length != b.Length) { processInfo.ErrString = "The grouping for randomizations is not unique"; return; }
						preserve = inds;
					}
				}
				ComputeCorrelations(mdata, uniqueGroupNames, type, pValMethod, colInds, numRow, truncation, threshold, toLog, nrand, preserve, suffix);
			} else {
				ComputeAssociations(mdata, uniqueGroupNames, type, colInds, numRow, suffix);
			}
		}

		/// <summary>
		/// Returns one index array per column set. In the first two modes there is a single set
		/// named "", so the name adds no group label.
		/// </summary>
		private static int[][] GetColInds(ParameterWithSubParams<int> scp, IMatrixData mdata, IList<double> numRow, out string[] groupNames) {
			switch (scp.Value) {
				case 0:
					groupNames = new[] {""};
					return new[] { GetValids(ArrayUtils.ConsecutiveInts(mdata.ColumnCount), numRow) };
				case 1:
					groupNames = new[] { "" };
					return new [] { GetValids(scp.GetSubParameters().GetParam<int[]>("Columns").Value, numRow) };
				// In grouping mode a column tagged with several categories lands in several sets,
				// and a category with no valid columns yields an empty set.
				case 2:
					int gNum = scp.GetSubParameters().GetParam<int>("Grouping").Value;
					groupNames = mdata.GetCategoryRowValuesAt(gNum);
					string[][] row = mdata.GetCategoryRowAt(gNum);
					var res = new int[groupNames.Length][];
					for (int i = 0; i < res.Length; i++) {
						res[i] = GetColIndsForGroup(groupNames[i], mdata, numRow, row);
					}
					return res;
				default:
					throw new Exception("Never get here");
			}
		}

		/// <summary>
		/// Keeps the given indices, in order, whose annotation value is finite.
		/// </summary>
		private static int[] GetValids(IEnumerable<int> inds, IList<double> numRow) {
			List<int> list = new List<int>();
			foreach (var ind in inds) {
				double val = numRow[ind];
				if (double.IsNaN(val) || double.IsInfinity(val)) {
					continue;
				}
				list.Add(ind);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Scans all columns in order and keeps those with a finite annotation value whose category
		/// list contains groupName.
		/// </summary>
		private static int[] GetColIndsForGroup(string groupName, IMatrixData mdata, IList<double> numRow, string[][] allGroupNames) {
			var list = new List<int>();
			for (int i = 0; i < mdata.ColumnCount; i++) {
				double val = numRow[i];
				if (double.IsNaN(val) || double.IsInfinity(val)) {
					continue;
				}
				if (allGroupNames[i].Contains(groupName)) {
					list.Add(i);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Mirrors ComputeCorrelations but computes only the coefficient, with no p-value or
		/// significance columns.
		/// </summary>
		private static void ComputeAssociations(IMatrixData mdata, string[] uniqueGroupNames, CorrelationFormula type, int[][] colInds, double[] numRow, string suffix) {
			int numGr = colInds.Length;
			int numRows = mdata.RowCount;
			var coefs = new double[numGr][];
			for (int k = 0; k < numGr; k++) {
				coefs[k] = new double[numRows];
				var colInds1 = colInds[k];
				var numRowValues = GetNumRowValues(colInds1, numRow);
				for (int i = 0; i < numRows; i++) {
					var dataRowValues = GetDataValues(i, colInds1, mdata);
					double[] x, y;
					// The annotation is the first argument and the data row the second, in the
					// order ComputeCorrelations uses.
					CorrelationFormula.CalcIntersect(numRowValues, dataRowValues, out x, out y);
					coefs[k][i] = type.Calculate(numRowValues, dataRowValues, x, y, false);
				}
			}
			for (int k = 0; k < numGr; k++) {
				string suff = uniqueGroupNames[k];
				// One numeric column per set, in the same order as colInds.
				mdata.AddNumericColumn(type.Name+" Regression coefficient "+suff+" "+suffix, "", coefs[k]);
			}
		}

		/// <summary>
		/// First fills coefficient and p-value arrays for every set and row, then adds their
		/// columns. Only after that does it add significance columns for the chosen truncation
		/// mode.
		/// </summary>
		private static void ComputeCorrelations(IMatrixData mdata, string[] uniqueGroupNames, CorrelationFormula type, CorrelationFormula pValMethod, int[][] colInds, double[] numRow, TestTruncation truncation, double threshold, bool toLog, int nrand, int[][] preserve, string suffix) {
			int numGr = colInds.Length;
			int numRows = mdata.RowCount;
			var corrCfs = new double[numGr][];
			var pvalues = new double[numGr][];
			for (int k = 0; k < numGr; k++) {
				corrCfs[k] = new double[numRows];
				pvalues[k] = new double[numRows];
				var colInds1 = colInds[k];
				var numRowValues = GetNumRowValues(colInds1, numRow);
				for (int i = 0; i < numRows; i++) {
					var dataRowValues = GetDataValues(i, colInds1, mdata);
					double[] x, y;
					CorrelationFormula.CalcIntersect(numRowValues, dataRowValues, out x, out y);
					// The coefficient and the p-value come from separate formula objects that
					// receive the same inputs.
					corrCfs[k][i] = type.Calculate(numRowValues, dataRowValues, x, y, false);
					pvalues[k][i] = pValMethod.Calculate(numRowValues, dataRowValues, x, y, false);
				}
			}
			var corrCoefName = type.Name + " Corr.Coef.";
			var pvalName = type.Name + " p-value";
			var significanceColumnName = type.Name + " Significant";
			var fdrColumnName = type.Name + " q-value";
			if (toLog) { pvalName += " (-log10)"; }
			var suff = new string[numGr];
			for (int k = 0; k < numGr; k++) {
				// The group label is added only when there are several sets. With one set and an
				// empty suffix, suff[k] stays null, and string concatenation then leaves the base
				// name unchanged. Example: groups "A" and "B" with suffix "run1" give names ending
				// " A run1" and " B run1".
				if (numGr>1) { string ss = uniqueGroupNames[k];
					suff[k] = " " + ss; }
				if (!suffix.Equals("")) { suff[k] += " " + suffix; }
				mdata.AddNumericColumn(corrCoefName + suff[k], "", corrCfs[k]);
				// The -Log10 option changes only this output column. Every truncation below still
				// compares the raw p-values in pvalues[k] with the threshold.
				mdata.AddNumericColumn(pvalName + suff[k], "", toLog ? ToLog(pvalues[k]) : pvalues[k]);
			}
			switch (truncation) {
				case TestTruncation.Pvalue:
					for (int k = 0; k < numGr; k++) {
						var categories = PerseusPluginUtils.CalcPvalueSignificance(pvalues[k], threshold);
						mdata.AddCategoryColumn(significanceColumnName + suff[k], "", categories);
					}
					break;
				case TestTruncation.Bh:
					for (int k = 0; k < numGr; k++) {
                        double[] a;
                        // Besides the categories, the helper returns q-values through a, which are
                        // stored as an extra numeric column.
                        var categories = PerseusPluginUtils.CalcBenjaminiHochbergFdr(pvalues[k], threshold, out a);
                        mdata.AddCategoryColumn(significanceColumnName + suff[k], "", categories);
                        mdata.AddNumericColumn(fdrColumnName + suff[k], "", a);
					}
					break;
				case TestTruncation.PermutationFdr:
					for (int k = 0; k < numGr; k++) {
						// Recomputes the annotation values for this set, in the same column order
						// that is shuffled inside CalcPermutationBasedFdr.
						var numRowValues = GetNumRowValues(colInds[k], numRow);
						double a;
						double[] fdrsf;
						// The modified p-value threshold returned through a is not used here.
						var b = CalcPermutationBasedFdr(pvalues[k], nrand, mdata, pValMethod, colInds[k], preserve, threshold, out a, numRowValues, out fdrsf);
						mdata.AddCategoryColumn(significanceColumnName + suff[k], "", b);
						mdata.AddNumericColumn(fdrColumnName + suff[k], "", fdrsf);
					}
					break;
				default:
					throw new Exception("Never get here.");
			}
		}

		/// <summary>
		/// Converts p to -log10(p); for example 0.01 becomes 2, and a p-value of 0 becomes positive
		/// infinity.
		/// </summary>
		private static double[] ToLog(double[] x) {
			var res = new double[x.Length];
			for (int i = 0; i < res.Length; i++) {
				res[i] = -Math.Log10(x[i]);
			}
			return res;
		}

		private static void ComputePermutations(int[] inds, int[][] preserve, out int[] indsOut) {
			// The shared generator has a fixed seed of 7, so repeated runs in one process continue
			// the same random stream rather than restarting it.
			// With a preserved grouping, columns are shuffled only among those of the same subgroup
			// (columns in no subgroup among themselves).
			indsOut = new int[inds.Length];
			// Positions are grouped by the index of the first preserve group that contains their
			// column, or -1. Example without grouping: inds {4,7,9} and permutation {2,0,1} give
			// {9,4,7}. Only the data columns move; the annotation values stay in place, which
			// breaks their pairing.
			foreach (var block in Enumerable.Range(0, inds.Length).GroupBy(p => preserve == null ? -1 : Array.FindIndex(preserve, g => g.Contains(inds[p])))) {
				int[] pos = block.ToArray();
				var permutation = r2.NextPermutation(pos.Length);
				for (int i = 0; i < pos.Length; i++) { indsOut[pos[i]] = inds[pos[permutation[i]]]; }
			}
		}

		/// <summary>
		/// Pools the true p-values, tagged with their row index, with p-values from nperm shuffled
		/// runs, tagged -1. Walking the pool in ascending order gives each row an FDR estimate. The
		/// rows with the smallest true p-values, up to the last one within threshold, are marked
		/// "+".
		/// </summary>
		private static string[][] CalcPermutationBasedFdr(IList<double> pvals, int nperm, IMatrixData data, CorrelationFormula pValMethod, int[] colIndsGr, int[][] preserve, double threshold, out double modPvalueThreshold, double[] numRowVals, out double[] fdrs) {
			var pv1 = new List<double>();
			var ind1 = new List<int>();

			for (int i = 0; i < pvals.Count; i++) {
				pv1.Add(pvals[i]);
				ind1.Add(i);
			}
			// Each shuffle recomputes a p-value for every row, so the pool holds pvals.Count +
			// nperm * RowCount values.
			for (int k = 0; k < nperm; k++) {
				int[] colIndsGrPerm;
				ComputePermutations(colIndsGr, preserve, out colIndsGrPerm);
				for (int i = 0; i < data.RowCount; i++) {
					var values = GetValues(i, colIndsGrPerm, data);
					double[] x, y;
					CorrelationFormula.CalcIntersect(numRowVals, values, out x, out y);
					double pval = pValMethod.Calculate(numRowVals, values, x, y, false);
					pv1.Add(pval);
					ind1.Add(-1);
				}
			}
			fdrs = new double[pvals.Count];
			var pvalA = pv1.ToArray();
			var indA = ind1.ToArray();
			var order = ArrayUtils.Order(pvalA);
			double numO = 0;    // Permuted p-values passed so far in ascending order
			double numF = 0;    // Original p-values passed so far in ascending order
			int indOfMax = -1;  // Rank among the original p-values of the last one with FDR<=threshold
			foreach (var ord in order) {
				if (indA[ord] == -1) {
					numO++; continue;
				}
				numF++;
				// Example with nperm 2 and pooled order true, shuffled, true, shuffled, shuffled,
				// true: the FDRs are 0/1/2 = 0, then 1/2/2 = 0.25, then 3/3/2 = 0.5. The result is
				// capped at 1.
				var fdr = Math.Min(1.0, (numO / numF) / nperm);
				fdrs[indA[ord]] = fdr;
				if (fdr <= threshold) {
					// Only the last rank within threshold counts. With a threshold of 0.3 in that
					// example the first two rows pass; an earlier rank with an FDR above the
					// threshold is still marked if a later one falls within it.
					indOfMax = (int) Math.Round(numF - 1);
				}
			}
			var reses = new string[pvals.Count][];
			for (int i = 0; i < reses.Length; i++) {
				reses[i] = new string[0];
			}
			// Ranks the true p-values alone, so the marked rows are the indOfMax + 1 smallest.
			var order2 = ArrayUtils.Order(pvals);
			for (int i = 0; i <= indOfMax; i++) {
				reses[order2[i]] = new string[] { "+" };
			}
			// Gives the smallest p-value when nothing passed and the largest when everything
			// passed. Otherwise it is the midpoint between the last passing value and the next,
			// for example 0.01 and 0.03 give 0.02.
			if (indOfMax == -1) {
				modPvalueThreshold = pvals[order2[0]];
			} else if (indOfMax == pvals.Count - 1) {
				modPvalueThreshold = pvals[order2[pvals.Count - 1]];
			} else {
				modPvalueThreshold = 0.5 * (pvals[order2[indOfMax]] + pvals[order2[indOfMax + 1]]);
			}
			return reses;
		}

		/// <summary>
		/// Reads the row's values at the given columns in the given order, including NaN values.
		/// </summary>
		private static double[] GetValues(int rowIndex, IEnumerable<int> colIndeces, IMatrixData data) {
			var values = new List<double>();
			foreach (int l in colIndeces) {
				double value = data.Values.Get(rowIndex, l);
				values.Add(value);
			}
			return values.ToArray();
		}

		/// <summary>
		/// Same reading as GetValues; its result pairs element by element with GetNumRowValues for
		/// the same indices.
		/// </summary>
		private static double[] GetDataValues(int rowIndex, IEnumerable<int> colIndeces, IMatrixData data) {
			var values = new List<double>();
			foreach (int l in colIndeces) {
				var value = data.Values.Get(rowIndex, l);
				values.Add(value);
			}
			return values.ToArray();
		}

		/// <summary>
		/// Picks the annotation values at the given columns, keeping their order so that element j
		/// matches data element j.
		/// </summary>
		private static double[] GetNumRowValues(IEnumerable<int> colIndeces, double[] numRowValues) {
			var list = new List<double>();
			foreach (int l in colIndeces) {
				double val = numRowValues[l];
				list.Add(val);
			}
			return list.ToArray();
		}

		/// <summary>
		/// The keys must equal the correlation Type strings in GetFormulaParams; any other name
		/// throws KeyNotFoundException.
		/// </summary>
		private static CorrelationFormula GetCorrelationPValMethod(string mname) {
			var map = new Dictionary<string,CorrelationFormula> () {
				{"Pearson correlation", new PearsonPval()},
				{"Spearman rank correlation", new SpearmanPval()},
				{"Log2(Absence-presence enrichment factor)", new AbsencePresencePval()}
			};
			return map[mname];
		}

		/// <summary>
		/// type is the association index and position the index of the chosen Type; new formula
		/// objects are created on each call.
		/// </summary>
		private static CorrelationFormula GetFormula(int type, int position) {
			var corrFormula = new PearsonCorrelation();
			var map = new Dictionary<int,CorrelationFormula[]> () {
				{0, new CorrelationFormula[]{ corrFormula, new SpearmanCorrelation(), new AbsencePresenceEnrichment()}},
				{1, new CorrelationFormula[]{ new LinearRegressionFormula()} }
			};
			return map[type][position];
		}

	}
}
