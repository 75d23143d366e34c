namespace Utils.Ngs.Calling
{
	/// <summary>
	/// One annotation of a variant: its class and the transcript hit, if any.
	/// </summary>
	public class VariantAnnotation
	{
		public VariantClass VarClass { get; }
		public TranscriptHit Hit { get; }

		public VariantAnnotation(VariantClass varClass, TranscriptHit hit = null)
		{
			VarClass = varClass;
			Hit = hit;
		}

		public override string ToString() => VarClass + (Hit == null ? "" : ":" + Hit);
	}
}
