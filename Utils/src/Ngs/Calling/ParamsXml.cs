using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Utils.Ngs.Calling
{
	/// <summary>
	/// The parameter files: one element per field inside the root element, an array as one
	/// &lt;Item&gt; child per value.
	/// </summary>
	internal static class ParamsXml
	{
		public static XElement Read(XmlReader reader) => XElement.Load(reader);

		public static string Text(XElement root, string name) => root.Element(name)?.Value;

		public static int Int(XElement root, string name) => int.Parse(Text(root, name), CultureInfo.InvariantCulture);

		public static double Double(XElement root, string name) =>
			double.Parse(Text(root, name), CultureInfo.InvariantCulture);

		public static string[] Items(XElement root, string name) =>
			root.Element(name).Elements("Item").Select(e => e.Value).ToArray();
	}
}
