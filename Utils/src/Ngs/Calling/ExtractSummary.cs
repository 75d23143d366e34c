namespace Utils.Ngs.Calling
{
	/// <summary>
	/// Per BAM file: the mapped alignments seen (a pair counting once) and those accepted.
	/// </summary>
	public class ExtractSummary
	{
		public string File { get; set; }
		public long AllReads { get; set; }
		public long AcceptedReads { get; set; }
	}
}
