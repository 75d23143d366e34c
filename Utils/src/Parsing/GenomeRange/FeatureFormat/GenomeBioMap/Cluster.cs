namespace Utils.Parsing.GenomeRange.FeatureFormat.GenomeBioMap
{
	/// <summary>
	/// Overlapping genes [From, To) of a chromosome's sorted gene arrays; IndexRightMax is the one
	/// that ends last.
	/// </summary>
	public class Cluster
	{
		public int From { get; }
		public int To { get; }
		public int IndexRightMax { get; }

		public Cluster(int from, int to, int indexRightMax)
		{
			From = from;
			To = to;
			IndexRightMax = indexRightMax;
		}
	}
}
