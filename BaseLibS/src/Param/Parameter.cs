/*
 * Base of all parameters, plus a typed layer that turns a value into workflow text and back.
 * Parameter holds the name and help text and defines virtual hooks for drag-and-drop, controls,
 * choice items and sub-parameter sets, whose defaults do nothing. Parameter<T> maps Value to
 * ValueText in invariant culture. WriteXml writes one element with the name, class name and value
 * text, plus Item and Choice children. ReadXml finds the class by that name, creates it, and sets
 * the name, value, items and sub-sets in that order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace BaseLibS.Param
{
    /// <summary>
    /// One named value of a plug-in's parameter set.
    /// </summary>
    [Serializable]
    public abstract class Parameter
    {
        protected Parameter(string name)
        {
            Name = name;
        }

        public string Name { get; protected set; }
        public string Help { get; set; }

        /// <summary>
        /// The value as text for display; a choice gives the text of the selected item.
        /// </summary>
        public abstract string StringValue { get; }

        /// <summary>
        /// By default the parameter form builds the control, so CreateControl returns null and the
        /// two sync methods do nothing.
        /// </summary>
        public virtual ParamType Type => ParamType.Standard;
        public virtual bool IsDropTarget => false;
        public virtual void Drop(string file) { }
        public virtual object CreateControl() => null;
        public virtual void SetValueFromControl() { }
        public virtual void UpdateControlFromValue() { }

        /// <summary>
        /// The value as it is written in a workflow file.
        /// </summary>
        public abstract string ValueText { get; set; }

        /// <summary>
        /// Sub-parameter sets by choice index, for parameters that have them.
        /// </summary>
        public virtual IList<Parameters> SubParameterSets => new Parameters[0];

        public virtual void SetSubParameterSet(int index, Parameters parameters) { }

        /// <summary>
        /// The item texts of a choice, written to workflow files with the value so that a plug-in
        /// can read the text of the chosen item.
        /// </summary>
        public virtual IList<string> Items
        {
            // Empty by default with a setter that ignores its input, so ReadXml can assign Items
            // to every kind.
            get => new string[0];
            set { }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Parameter");
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("kind", GetType().Name);
            writer.WriteAttributeString("value", ValueText);
            foreach (string item in Items)
            {
                writer.WriteElementString("Item", item);
            }
            // Null sets are skipped, but each of the others carries its own index attribute, so
            // the reader puts each set back by index rather than by position.
            for (int i = 0; i < SubParameterSets.Count; i++)
            {
                if (SubParameterSets[i] == null) continue;
                writer.WriteStartElement("Choice");
                writer.WriteAttributeString("index", i.ToString(CultureInfo.InvariantCulture));
                SubParameterSets[i].WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads one Parameter element: the kind names the parameter class, found among the
        /// loaded assemblies.
        /// </summary>
        public static Parameter ReadXml(XElement element)
        {
            string kind = (string)element.Attribute("kind");
            // Matches the simple class name across all loaded types; the first non-abstract
            // Parameter subtype with that name wins.
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == kind && typeof(Parameter).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null)
            {
                throw new XmlException($"Unknown parameter kind '{kind}'.");
            }
            // Passing true lets the private parameterless constructors of the kinds be used.
            Parameter p = (Parameter)Activator.CreateInstance(type, true);
            p.Name = (string)element.Attribute("name");
            // A missing value attribute is read as an empty string, not null.
            p.ValueText = (string)element.Attribute("value") ?? "";
            p.Items = element.Elements("Item").Select(e => e.Value).ToArray();
            foreach (XElement choice in element.Elements("Choice"))
            {
                p.SetSubParameterSet((int)choice.Attribute("index"),
                    Parameters.ReadXml(choice));
            }
            return p;
        }
    }

    [Serializable]
    public abstract class Parameter<T> : Parameter
    {
        protected Parameter(string name) : base(name) { }

        public T Value { get; set; }

        public override string StringValue => ValueText;

        public override string ValueText
        {
            get => ToText(Value);
            set => Value = (T)FromText(typeof(T), value);
        }

        private static string ToText(object value)
        {
            switch (value)
            {
                case null: return "";
                // The "R" format writes a double so that parsing it back gives the same value.
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case bool b: return b ? "true" : "false";
                // Each bin is written by the int[] case, so bins {{0, 2}, {1}} become "0;2|1".
                case int[][] bins: return string.Join("|", bins.Select(ToText));
                case int[] ints: return string.Join(";", ints.Select(i => i.ToString(CultureInfo.InvariantCulture)));
                case string[] strings: return string.Join("|", strings);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static object FromText(Type type, string text)
        {
            if (type == typeof(int[][]))
            {
                // Empty text means no bins; otherwise each '|' part is parsed as an index list,
                // and an empty part becomes an empty bin.
                return text.Length == 0 ? new int[0][] : text.Split('|').Select(s => (int[])FromText(typeof(int[]), s)).ToArray();
            }
            if (type == typeof(int[]))
            {
                // Empty entries are dropped and each number is trimmed, so "1; 3;" gives {1, 3}.
                return text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => int.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
            }
            if (type == typeof(string[]))
            {
                return text.Split('|');
            }
            // Scalars such as int, double, bool and string go through Convert.ChangeType, which
            // reads back the "true"/"false" and "R" texts written by ToText.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    [Serializable]
    public abstract class ParameterWithSubParams<T> : Parameter<T>
    {
        protected ParameterWithSubParams(string name) : base(name) { }

        public int ParamNameWidth { get; set; }
        public int TotalWidth { get; set; }

        /// <summary>
        /// Returns the sub-parameter set that belongs to the current Value.
        /// </summary>
        public abstract Parameters GetSubParameters();
    }
}
