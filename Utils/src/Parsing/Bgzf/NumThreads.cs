namespace Utils.Parsing.Bgzf
{
	/// <summary>
	/// The number of threads a stream or a job may use.
	/// </summary>
	public class NumThreads
	{
		public int N { get; }

		public NumThreads(int n)
		{
			N = n;
		}
	}
}
