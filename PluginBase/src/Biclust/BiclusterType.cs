namespace PluginBase.Biclust {
	/// <summary>
	/// Which column sets a bicluster may take. The order is that of "Clustering mode".
	/// </summary>
	public enum BiclusterType {
		/// <summary>
		/// Any non-empty set of column groups.
		/// </summary>
		Unrestricted,
		/// <summary>
		/// A run of consecutive column groups.
		/// </summary>
		TimeSeries,
		/// <summary>
		/// A run of consecutive column groups that may wrap from the last to the first.
		/// </summary>
		TimeSeriesPeriodic,
		/// <summary>
		/// All columns.
		/// </summary>
		CompleteRows
	}
}
