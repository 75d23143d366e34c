/*
 * Writes every summary as an ExtractSummary element with File, AllReads and AcceptedReads children
 * inside one root element, formatting the counts with the invariant culture.
 */
using System.Globalization;
using System.Xml;

namespace Utils.Ngs.Calling
{
	public class ExtractSummaries
	{
		public ExtractSummary[] Summaries { get; set; }

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(nameof(ExtractSummaries));
			foreach (ExtractSummary s in Summaries)
			{
				writer.WriteStartElement(nameof(ExtractSummary));
				writer.WriteElementString(nameof(s.File), s.File);
				writer.WriteElementString(nameof(s.AllReads), s.AllReads.ToString(CultureInfo.InvariantCulture));
				writer.WriteElementString(nameof(s.AcceptedReads), s.AcceptedReads.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
	}
}
