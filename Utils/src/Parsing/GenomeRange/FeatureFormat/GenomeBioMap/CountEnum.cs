namespace Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap
{
	/// <summary>
	/// What Add2Gene counts: the gene's score, or the nodes and edges of its splice graph.
	/// </summary>
	public enum CountEnum
	{
		Gene,
		SpliceGraph
	}
}
