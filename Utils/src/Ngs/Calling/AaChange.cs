namespace Utils.Ngs.Calling
{
	/// <summary>
	/// An amino-acid change; AaIndex is 0-based, the text shows it 1-based (E3G).
	/// </summary>
	public class AaChange
	{
		public int AaIndex { get; }
		public string OldAa { get; }
		public string NewAa { get; }

		public AaChange(int aaIndex, string oldAa, string newAa)
		{
			AaIndex = aaIndex;
			OldAa = oldAa;
			NewAa = newAa;
		}

		public override string ToString() => OldAa + (AaIndex + 1) + NewAa;
	}
}
