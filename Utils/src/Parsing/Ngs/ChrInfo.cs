namespace Utils.Parsing.Ngs
{
	/// <summary>
	/// One chromosome of a position file: the virtual offset of its first record and the number
	/// of records.
	/// </summary>
	public class ChrInfo
	{
		public string ChrName { get; }
		public long Offset { get; set; }
		public int Count { get; set; }

		public ChrInfo(string chrName, long offset, int count)
		{
			ChrName = chrName;
			Offset = offset;
			Count = count;
		}
	}
}
