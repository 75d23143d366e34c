namespace Utils.Ngs.Calling
{
	/// <summary>
	/// One annotation of a variant: its class and the transcript hit, if any.
	/// </summary>
	public class Variant5
	{
		public VariantClass VarClass { get; }
		public Variant0 Hit { get; }

		public Variant5(VariantClass varClass, Variant0 hit = null)
		{
			VarClass = varClass;
			Hit = hit;
		}

		public override string ToString() => VarClass + (Hit == null ? "" : ":" + Hit);
	}
}
