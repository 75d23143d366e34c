/*
 * Reads the file list from Item children and the thread count from its element.
 */
using System.Xml;
using System.Xml.Linq;

namespace Utils.Ngs.Calling
{
	public class MergeParams
	{
		public string[] Files { get; set; }
		public int Threads { get; set; }

		public void ReadXml(XmlReader reader)
		{
			XElement x = ParamsXml.Read(reader);
			Files = ParamsXml.Items(x, nameof(Files));
			Threads = ParamsXml.Int(x, nameof(Threads));
		}
	}
}
