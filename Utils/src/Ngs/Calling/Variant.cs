using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Utils.Ngs.Calling
{
	/// <summary>
	/// A called variant: one line of the variants file. The id is completed ("r" and a number) when
	/// the line is written; transcripts listing the variant share the same StringBuilder.
	/// </summary>
	public class Variant
	{
		public StringBuilder Id { get; }
		public string Chr { get; }
		public int Pos { get; }
		public string Ref { get; }
		public string Alt { get; }
		public VariantType VarType { get; }
		public List<VariantAnnotation> Annotations { get; }
		public ushort[] RefDepths { get; }
		public ushort[] AltDepths { get; }

		public Variant(StringBuilder id, string chr, int pos, string @ref, string alt, VariantType varType,
			List<VariantAnnotation> annotations, ushort[] refDepths, ushort[] altDepths)
		{
			Id = id;
			Chr = chr;
			Pos = pos;
			Ref = @ref;
			Alt = alt;
			VarType = varType;
			Annotations = annotations;
			RefDepths = refDepths;
			AltDepths = altDepths;
		}

		public static string ToHeader(string[] sampleNames) =>
			"Id\tChromosome\tPosition\tRef\tAlt\tType\tAnnotation" +
			string.Concat(sampleNames.Select(s => "\t" + s + " ref depth\t" + s + " alt depth"));

		/// <summary>
		/// Tab-separated as in the header; annotations are separated by ';'.
		/// </summary>
		public override string ToString() =>
			Id + "\t" + Chr + "\t" + Pos + "\t" + Ref + "\t" + Alt + "\t" + VarType + "\t" + string.Join(";", Annotations) +
			string.Concat(RefDepths.Select((d, i) => "\t" + d + "\t" + AltDepths[i]));
	}
}
