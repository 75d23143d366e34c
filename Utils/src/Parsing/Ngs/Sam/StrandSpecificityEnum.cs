namespace Utils.Parsing.Ngs.Sam
{
	/// <summary>
	/// How the library keeps the strand: not at all, read 1 on the transcript's strand, or read 1
	/// on the opposite strand.
	/// </summary>
	public enum StrandSpecificityEnum
	{
		NotStranded,
		StrandedForward,
		StrandedReverse
	}
}
