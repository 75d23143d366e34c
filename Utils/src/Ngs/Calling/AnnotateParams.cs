/*
 * Fills the annotation parameters from an XML element with one child per property, named after
 * that property. A missing text element gives null, while a missing numeric element makes parsing
 * throw.
 */
using System.Xml;
using System.Xml.Linq;

namespace Utils.Ngs.Calling
{
	public class AnnotateParams
	{
		public string GenomeFasta { get; set; }
		public string TmpFolder { get; set; }
		public string GenomeAnnotation { get; set; }
		public string File { get; set; }
		public string ProteinsOut { get; set; }
		public string VariantsOut { get; set; }
		public string TranscriptsOut { get; set; }
		public int MinTotalDepth { get; set; }
		public int MinAltDepth { get; set; }
		public double MinAltFrequency { get; set; }

		public void ReadXml(XmlReader reader)
		{
			XElement x = ParamsXml.Read(reader);
			GenomeFasta = ParamsXml.Text(x, nameof(GenomeFasta));
			TmpFolder = ParamsXml.Text(x, nameof(TmpFolder));
			GenomeAnnotation = ParamsXml.Text(x, nameof(GenomeAnnotation));
			File = ParamsXml.Text(x, nameof(File));
			ProteinsOut = ParamsXml.Text(x, nameof(ProteinsOut));
			VariantsOut = ParamsXml.Text(x, nameof(VariantsOut));
			TranscriptsOut = ParamsXml.Text(x, nameof(TranscriptsOut));
			MinTotalDepth = ParamsXml.Int(x, nameof(MinTotalDepth));
			MinAltDepth = ParamsXml.Int(x, nameof(MinAltDepth));
			// Parsed with the invariant culture, so a value such as 0.25 uses a dot whatever the
			// machine's locale.
			MinAltFrequency = ParamsXml.Double(x, nameof(MinAltFrequency));
		}
	}
}
