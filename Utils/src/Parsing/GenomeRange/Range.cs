namespace Utils.Parsing.GenomeRange
{
	/// <summary>
	/// A 0-based, half-open genomic range [Start, End).
	/// </summary>
	public abstract class Range
	{
		public uint Start { get; protected set; }
		public uint End { get; protected set; }
		public uint Length => End - Start;

		/// <summary>
		/// A key unique for (Start, End) that sorts by Start, then End.
		/// </summary>
		public long GetLong => ((long) Start << 32) | End;
	}
}
