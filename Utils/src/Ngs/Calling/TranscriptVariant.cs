/*
 * Pairs a variant's id and type with its annotation in one transcript; ToString joins the three
 * with ':'.
 */
using System.Text;

namespace Utils.Ngs.Calling
{
	/// <summary>
	/// A variant as listed under a transcript.
	/// </summary>
	public class TranscriptVariant
	{
		/// <summary>
		/// The builder is stored, not copied, so later appends to it show up in ToString.
		/// </summary>
		public StringBuilder VariantId { get; }
		public VariantType VarType { get; }
		public TranscriptAnnotation Annotation { get; }

		public TranscriptVariant(StringBuilder variantId, VariantType varType, TranscriptAnnotation annotation)
		{
			VariantId = variantId;
			VarType = varType;
			Annotation = annotation;
		}

		public override string ToString() => VariantId + ":" + VarType + ":" + Annotation;
	}
}
