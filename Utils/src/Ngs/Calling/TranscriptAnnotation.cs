namespace Utils.Ngs.Calling
{
	/// <summary>
	/// The class of a variant in one transcript and its amino-acid change, if any.
	/// </summary>
	public class TranscriptAnnotation
	{
		public VariantClass VarClass { get; }
		public AaChange AaChange { get; }

		public TranscriptAnnotation(VariantClass varClass, AaChange aaChange = null)
		{
			VarClass = varClass;
			AaChange = aaChange;
		}

		public override string ToString() => VarClass + (AaChange == null ? "" : ":" + AaChange);
	}
}
