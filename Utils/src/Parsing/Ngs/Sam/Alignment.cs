namespace Utils.Parsing.Ngs.Sam
{
	/// <summary>
	/// A single read (SeqR null) or a mate pair, SeqL being the leftmost mate.
	/// </summary>
	public class Alignment<T> where T : class
	{
		public T SeqL { get; }
		public T SeqR { get; set; }
		public bool IsPairedEnd => SeqR != null;

		public Alignment(T seqL)
		{
			SeqL = seqL;
		}
	}
}
