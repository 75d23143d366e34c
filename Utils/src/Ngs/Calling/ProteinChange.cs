namespace Utils.Ngs.Calling
{
	/// <summary>
	/// A protein and its amino-acid change (null if none).
	/// </summary>
	public class ProteinChange
	{
		public string ProteinId { get; }
		public AaChange Change { get; }

		public ProteinChange(string proteinId, AaChange change)
		{
			ProteinId = proteinId;
			Change = change;
		}

		public override string ToString() => ProteinId + (Change == null ? "" : ":" + Change);
	}
}
