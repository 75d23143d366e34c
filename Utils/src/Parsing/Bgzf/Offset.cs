namespace Utils.Parsing.Bgzf
{
	/// <summary>
	/// A BGZF virtual offset: the file address of a compressed block shifted left by 16, ored with
	/// the offset inside the uncompressed block.
	/// </summary>
	public struct Offset
	{
		public long Compact { get; }

		public Offset(long compact)
		{
			Compact = compact;
		}
	}
}
