namespace PluginBase.Biclust {
	/// <summary>
	/// What a cell that no bicluster covers costs. The order is that of "Not covered penalty".
	/// </summary>
	public enum NotCoveredPenalty {
		/// <summary>
		/// The square of its value.
		/// </summary>
		DistanceToZero,
		/// <summary>
		/// The square of its value where that is positive, else nothing.
		/// </summary>
		PositiveDistanceToZero,
		/// <summary>
		/// The not covered factor times the mean square of all values.
		/// </summary>
		Constant
	}
}
