namespace Utils.Ngs.Calling
{
	/// <summary>
	/// A protein and its amino-acid change (null if none).
	/// </summary>
	public class Variant6
	{
		public string ProteinId { get; }
		public Variant2 Change { get; }

		public Variant6(string proteinId, Variant2 change)
		{
			ProteinId = proteinId;
			Change = change;
		}

		public override string ToString() => ProteinId + (Change == null ? "" : ":" + Change);
	}
}
