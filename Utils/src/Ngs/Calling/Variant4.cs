using System.Text;

namespace Utils.Ngs.Calling
{
	/// <summary>
	/// A variant as listed under a transcript.
	/// </summary>
	public class Variant4
	{
		public StringBuilder VariantId { get; }
		public VariantType VarType { get; }
		public Variant1 Annotation { get; }

		public Variant4(StringBuilder variantId, VariantType varType, Variant1 annotation)
		{
			VariantId = variantId;
			VarType = varType;
			Annotation = annotation;
		}

		public override string ToString() => VariantId + ":" + VarType + ":" + Annotation;
	}
}
