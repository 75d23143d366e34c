/*
 * An ordered list of parameters that answers lookups by name and writes itself, followed by its
 * titled groups, as one Parameters XML element that ReadXml turns back into a set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace BaseLibS.Param
{
    /// <summary>
    /// An ordered set of parameters, looked up by exact name.
    /// </summary>
    [Serializable]
    public partial class Parameters
    {
        private readonly List<Parameter> parameters;

        public Parameters() : this(new Parameter[0]) { }

        public Parameters(params Parameter[] parameters) : this((IList<Parameter>)parameters) { }

        public Parameters(IList<Parameter> parameters)
        {
            // Copies the list, so later changes to the caller's array do not reach this set.
            this.parameters = new List<Parameter>(parameters);
        }

        public int Count => parameters.Count;

        public Parameter[] ToArray() => parameters.ToArray();

        public void AddParameter(Parameter parameter) => parameters.Add(parameter);

        public Parameter GetParam(string name)
        {
            // With duplicate names the first one in order is returned; a missing name throws
            // ArgumentException.
            Parameter p = parameters.FirstOrDefault(x => x.Name == name);
            if (p == null)
            {
                throw new ArgumentException($"Parameter '{name}' does not exist.");
            }
            return p;
        }

        /// <summary>
        /// The cast throws InvalidCastException when the parameter's value type is not T.
        /// </summary>
        public Parameter<T> GetParam<T>(string name) => (Parameter<T>)GetParam(name);

        public ParameterWithSubParams<T> GetParamWithSubParams<T>(string name) => (ParameterWithSubParams<T>)GetParam(name);

        public Parameter[] GetDropTargets() => parameters.Where(p => p.IsDropTarget).ToArray();

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Parameters");
            foreach (Parameter p in parameters)
            {
                p.WriteXml(writer);
            }
            // Groups follow the set's own parameters, matching ReadXml, which reads the direct
            // Parameter children first and the Group elements after them.
            WriteGroups(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the Parameters element below <paramref name="parent"/> (with its groups); none gives
        /// an empty set.
        /// </summary>
        public static Parameters ReadXml(XElement parent)
        {
            // Reads the child named Parameters, so callers pass the element that contains it, such
            // as a Choice element.
            XElement element = parent.Element("Parameters");
            return element == null ? new Parameters() :
                ReadGroups(element, new Parameters(element.Elements("Parameter").Select(Parameter.ReadXml).ToArray()));
        }
    }
}
