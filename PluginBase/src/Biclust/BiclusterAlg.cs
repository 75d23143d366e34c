using System;
using System.Collections.Generic;
using BaseLibS.Num;
using BaseLibS.Num.Matrix;

namespace PluginBase.Biclust {
	/// <summary>
	/// Biclustering by simulated annealing. A bicluster is a set of rows and a set of column
	/// groups (allowed sets: see BiclusterType) whose cells lie near one level. A covered cell
	/// costs its squared distance to the mean of the bicluster's cells, once for each bicluster
	/// covering it; a cell that no bicluster covers costs the not-covered penalty (the distance
	/// to a level of zero). NaN cells cost nothing.
	/// </summary>
	public static class BiclusterAlg {
		/// <summary>
		/// Fills rows[k] and columns[k] (sorted indices) for k below nclusters. colGroups null means
		/// one group of all columns. The temperature starts at tstart and is multiplied by
		/// coolingFactor after each of coolingSteps steps of nsweeps sweeps; t ends at the last
		/// temperature. A sweep proposes, for each bicluster, to add or remove each row and each
		/// column group once. update, if given, gets the clusters after each step; stop, if
		/// given and true, ends the search after a step.
		/// </summary>
		public static void Cluster(MatrixIndexer data, int[][] colGroups, int nclusters, int[][] rows, int[][] columns,
			BiclusterType type, double tstart, int nsweeps, double coolingFactor, int coolingSteps, NotCoveredPenalty penalty,
			double notCoveredFactor, Action<string> status, Action<int> progress, Action<int[][], int[][]> update,
			Func<bool> stop, ref double t) {
			int n = data.RowCount;
			int m = data.ColumnCount;
			if (colGroups == null || type == BiclusterType.CompleteRows) {
				colGroups = new[] {ArrayUtils.ConsecutiveInts(m)};
			}
			double[,] pen = Penalties(data, penalty, notCoveredFactor);
			int[,] cover = new int[n, m];
			Bicluster[] clusters = new Bicluster[nclusters];
			for (int k = 0; k < nclusters; k++) {
				clusters[k] = new Bicluster(data, colGroups, pen, cover);
			}
			Random2 random = new Random2(7);
			t = tstart;
			for (int step = 0; step < coolingSteps; step++) {
				status?.Invoke("Cooling step " + (step + 1) + " of " + coolingSteps);
				for (int sweep = 0; sweep < nsweeps; sweep++) {
					foreach (Bicluster c in clusters) {
						foreach (int i in random.NextPermutation(n)) {
							Metropolis(c.RowDelta(i), t, random, () => c.ToggleRow(i));
						}
						if (type == BiclusterType.CompleteRows) {
							continue;
						}
						foreach (int g in random.NextPermutation(colGroups.Length)) {
							if (c.CanToggleGroup(g, type)) {
								Metropolis(c.GroupDelta(g), t, random, () => c.ToggleGroup(g));
							}
						}
					}
				}
				t *= coolingFactor;
				progress?.Invoke((step + 1) * 100 / coolingSteps);
				if (update != null) {
					Fill(clusters, rows, columns);
					update(rows, columns);
				}
				if (stop != null && stop()) {
					break;
				}
			}
			Fill(clusters, rows, columns);
		}

		private static void Metropolis(double delta, double t, Random random, Action accept) {
			if (delta <= 0 || random.NextDouble() < Math.Exp(-delta / t)) {
				accept();
			}
		}

		private static void Fill(Bicluster[] clusters, int[][] rows, int[][] columns) {
			for (int k = 0; k < clusters.Length; k++) {
				rows[k] = clusters[k].Rows();
				columns[k] = clusters[k].Columns();
			}
		}

		/// <summary>
		/// The cost of each cell when no bicluster covers it.
		/// </summary>
		private static double[,] Penalties(MatrixIndexer data, NotCoveredPenalty penalty, double notCoveredFactor) {
			double[,] pen = new double[data.RowCount, data.ColumnCount];
			double sum = 0;
			int count = 0;
			for (int i = 0; i < data.RowCount; i++) {
				for (int j = 0; j < data.ColumnCount; j++) {
					double v = data.Get(i, j);
					if (double.IsNaN(v)) {
						continue;
					}
					sum += v * v;
					count++;
					pen[i, j] = penalty == NotCoveredPenalty.PositiveDistanceToZero && v < 0 ? 0 : v * v;
				}
			}
			if (penalty == NotCoveredPenalty.Constant) {
				double c = count > 0 ? notCoveredFactor * sum / count : 0;
				for (int i = 0; i < data.RowCount; i++) {
					for (int j = 0; j < data.ColumnCount; j++) {
						pen[i, j] = double.IsNaN(data.Get(i, j)) ? 0 : c;
					}
				}
			}
			return pen;
		}

		/// <summary>
		/// One bicluster with the sum, the sum of squares and the count of the valid values it
		/// covers, so that each proposed change is priced from the cells it touches.
		/// </summary>
		private class Bicluster {
			private readonly MatrixIndexer data;
			private readonly int[][] colGroups;
			private readonly double[,] pen;
			private readonly int[,] cover;
			private readonly bool[] inRow;
			private readonly bool[] inGroup;
			private double sum, sumSq;
			private int count;

			public Bicluster(MatrixIndexer data, int[][] colGroups, double[,] pen, int[,] cover) {
				this.data = data;
				this.colGroups = colGroups;
				this.pen = pen;
				this.cover = cover;
				inRow = new bool[data.RowCount];
				inGroup = new bool[colGroups.Length];
				for (int g = 0; g < inGroup.Length; g++) {
					inGroup[g] = true;
				}
			}

			/// <summary>
			/// The squared distances of the covered values to their mean.
			/// </summary>
			private static double Residual(double s, double q, int c) {
				return c > 0 ? q - s * s / c : 0;
			}

			/// <summary>
			/// The change in cost when the cells (rowInds x colInds) are added (sign 1) or
			/// removed (sign -1); with the new sums in s, q and c.
			/// </summary>
			private double Delta(IEnumerable<int> rowInds, IList<int> colInds, int sign, out double s, out double q, out int c) {
				s = sum;
				q = sumSq;
				c = count;
				double delta = 0;
				foreach (int i in rowInds) {
					foreach (int j in colInds) {
						double v = data.Get(i, j);
						if (double.IsNaN(v)) {
							continue;
						}
						s += sign * v;
						q += sign * v * v;
						c += sign;
						if (sign > 0 && cover[i, j] == 0) {
							delta -= pen[i, j];
						} else if (sign < 0 && cover[i, j] == 1) {
							delta += pen[i, j];
						}
					}
				}
				return delta + Residual(s, q, c) - Residual(sum, sumSq, count);
			}

			private void Apply(IEnumerable<int> rowInds, IList<int> colInds, int sign) {
				Delta(rowInds, colInds, sign, out sum, out sumSq, out count);
				foreach (int i in rowInds) {
					foreach (int j in colInds) {
						cover[i, j] += sign;
					}
				}
			}

			public double RowDelta(int i) {
				return Delta(new[] {i}, Columns(), inRow[i] ? -1 : 1, out _, out _, out _);
			}

			public void ToggleRow(int i) {
				int sign = inRow[i] ? -1 : 1;
				Apply(new[] {i}, Columns(), sign);
				inRow[i] = !inRow[i];
			}

			public double GroupDelta(int g) {
				return Delta(Rows(), colGroups[g], inGroup[g] ? -1 : 1, out _, out _, out _);
			}

			public void ToggleGroup(int g) {
				int sign = inGroup[g] ? -1 : 1;
				Apply(Rows(), colGroups[g], sign);
				inGroup[g] = !inGroup[g];
			}

			/// <summary>
			/// A change may not leave the bicluster without columns; in the time series modes the
			/// groups must stay one run (one that may wrap around in the periodic mode).
			/// </summary>
			public bool CanToggleGroup(int g, BiclusterType type) {
				bool[] after = (bool[]) inGroup.Clone();
				after[g] = !after[g];
				int ng = after.Length;
				int starts = 0, members = 0;
				for (int h = 0; h < ng; h++) {
					if (!after[h]) {
						continue;
					}
					members++;
					bool previous = h > 0 ? after[h - 1] : type == BiclusterType.TimeSeriesPeriodic && after[ng - 1];
					if (!previous) {
						starts++;
					}
				}
				if (members == 0) {
					return false;
				}
				return type == BiclusterType.Unrestricted || starts == 1 || members == ng;
			}

			public int[] Rows() {
				List<int> result = new List<int>();
				for (int i = 0; i < inRow.Length; i++) {
					if (inRow[i]) {
						result.Add(i);
					}
				}
				return result.ToArray();
			}

			public int[] Columns() {
				List<int> result = new List<int>();
				for (int g = 0; g < inGroup.Length; g++) {
					if (inGroup[g]) {
						result.AddRange(colGroups[g]);
					}
				}
				result.Sort();
				return result.ToArray();
			}
		}
	}
}
