using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace BaseLibS.Param
{
    /// <summary>
    /// Titled groups of parameters after the constructor's own (group 0). In XML a group is a
    /// Group element with a heading attribute, holding its Parameter elements.
    /// </summary>
    public partial class Parameters
    {
        private readonly List<string> groupHeadings = new List<string>();
        private readonly List<Parameters> groups = new List<Parameters>();

        /// <summary>
        /// The headings in group order: null for group 0, then those of the added groups.
        /// </summary>
        public string[] GetAllGroupHeadings() => new string[] { null }.Concat(groupHeadings).ToArray();

        public Parameters GetSubGroupAt(int i) => i == 0 ? new Parameters(parameters) : groups[i - 1];

        public void AddParameterGroup(IList<Parameter> group, string heading, bool collapsed)
        {
            groupHeadings.Add(heading);
            groups.Add(new Parameters(group));
        }

        private void WriteGroups(XmlWriter writer)
        {
            for (int i = 0; i < groups.Count; i++)
            {
                writer.WriteStartElement("Group");
                writer.WriteAttributeString("heading", groupHeadings[i]);
                foreach (Parameter p in groups[i].parameters)
                {
                    p.WriteXml(writer);
                }
                writer.WriteEndElement();
            }
        }

        private static Parameters ReadGroups(XElement element, Parameters parameters)
        {
            foreach (XElement group in element.Elements("Group"))
            {
                parameters.AddParameterGroup(group.Elements("Parameter").Select(Parameter.ReadXml).ToArray(),
                    (string)group.Attribute("heading"), false);
            }
            return parameters;
        }
    }
}
