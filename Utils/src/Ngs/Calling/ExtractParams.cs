/*
 * Fills the extraction parameters from XML: the file lists come from Item children, and the
 * numbers and texts from elements named after the properties.
 */
using System.Xml;
using System.Xml.Linq;

namespace Utils.Ngs.Calling
{
	public class ExtractParams
	{
		public string[] FilesIn { get; set; }
		public string[] FilesOut { get; set; }
		public int Threads { get; set; }
		public byte MinBaseQuality { get; set; }
		public byte MinAlignmentQuality { get; set; }
		public bool ParseAsSingleEndReads { get; set; }
		public string SummaryOut { get; set; }

		public void ReadXml(XmlReader reader)
		{
			XElement x = ParamsXml.Read(reader);
			FilesIn = ParamsXml.Items(x, nameof(FilesIn));
			FilesOut = ParamsXml.Items(x, nameof(FilesOut));
			Threads = ParamsXml.Int(x, nameof(Threads));
			MinBaseQuality = (byte) ParamsXml.Int(x, nameof(MinBaseQuality));
			MinAlignmentQuality = (byte) ParamsXml.Int(x, nameof(MinAlignmentQuality));
			// Only the exact text "true" sets this; "True" or a missing element gives false.
			ParseAsSingleEndReads = ParamsXml.Text(x, nameof(ParseAsSingleEndReads)) == "true";
			SummaryOut = ParamsXml.Text(x, nameof(SummaryOut));
		}
	}
}
