namespace Utils.Ngs.Calling
{
	/// <summary>
	/// The class of a variant in one transcript and its amino-acid change, if any.
	/// </summary>
	public class Variant1
	{
		public VariantClass VarClass { get; }
		public Variant2 Variant { get; }

		public Variant1(VariantClass varClass, Variant2 aaChange = null)
		{
			VarClass = varClass;
			Variant = aaChange;
		}

		public override string ToString() => VarClass + (Variant == null ? "" : ":" + Variant);
	}
}
