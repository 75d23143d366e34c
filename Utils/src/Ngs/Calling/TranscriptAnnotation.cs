namespace Utils.Ngs.Calling
{
	/// <summary>
	/// The class of a variant in one transcript and its amino-acid change, if any.
	/// </summary>
	public class TranscriptAnnotation
	{
		public VariantClass VarClass { get; }
		public AaChange Variant { get; }

		public TranscriptAnnotation(VariantClass varClass, AaChange aaChange = null)
		{
			VarClass = varClass;
			Variant = aaChange;
		}

		public override string ToString() => VarClass + (Variant == null ? "" : ":" + Variant);
	}
}
