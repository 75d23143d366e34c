/*
 * Holds a workflow graph as two thread-safe sets, one of nodes and one of edges, plus a drawing
 * width and height. Enumerating it yields the nodes. ComputationUnits groups each activity with
 * its data inputs and outputs, and orders the groups so that producers come before consumers.
 * ReadXml and WriteXml map the graph to and from XML: each node gets a key, edges refer to nodes
 * by key, and a node's element name is its class name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using BaseLibS.Data;
using BaseLibS.Param;
using PerseusLibS.Data;

namespace PerseusLibS.Workflow
{
    /// <summary>
    /// The workflow graph. It is written to and read from workflow files by XmlSerializer in the
    /// format the README describes.
    /// </summary>
    [Serializable]
    [XmlRoot("WorkflowData")]
    public class WorkflowData : IWorkflow, IXmlSerializable
    {
        /// <summary>
        /// The constructor stores the sets it is given as they are, so the caller and this object
        /// share them.
        /// </summary>
        private ThreadSafeHashSet<WorkflowEdge> edges;
        private ThreadSafeHashSet<WorkflowNode> nodes;

        /// <summary>
        /// The 100 by 100 default matches the fallback ReadXml uses when the width or height
        /// attribute is absent.
        /// </summary>
        public WorkflowData() : this(new ThreadSafeHashSet<WorkflowEdge>(), new ThreadSafeHashSet<WorkflowNode>(), 100, 100)
        {
        }

        public WorkflowData(ThreadSafeHashSet<WorkflowEdge> edges, ThreadSafeHashSet<WorkflowNode> nodes, int width, int height)
        {
            this.edges = edges;
            this.nodes = nodes;
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public IEnumerable<WorkflowEdge> Edges => edges;

        public IEnumerator<WorkflowNode> GetEnumerator() => nodes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// One unit per activity node: its input data nodes, the activity and its output data
        /// nodes, each side ordered by edge index. A unit comes after the units that produce its
        /// inputs.
        /// </summary>
        public IEnumerable<(DataNode[] inputs, ActivityNode activity, DataNode[] outputs)> ComputationUnits()
        {
            WorkflowEdge[] allEdges = edges.ToArray();
            // Keeps only the data-node ends of the selected edges, ordered by edge index, so an
            // edge joining two activities never appears in a unit.
            DataNode[] Linked(Func<WorkflowEdge, bool> select, Func<WorkflowEdge, WorkflowNode> end) =>
                allEdges.Where(select).OrderBy(e => e.index).Select(end).OfType<DataNode>().ToArray();
            List<(DataNode[] inputs, ActivityNode activity, DataNode[] outputs)> pending = nodes.OfType<ActivityNode>()
                .Select(a => (Linked(e => e.to == a, e => e.from), a, Linked(e => e.from == a, e => e.to))).ToList();
            // Only data nodes that some activity outputs are waited on. A data node with no
            // producer counts as available from the start.
            HashSet<DataNode> unproduced = new HashSet<DataNode>(pending.SelectMany(u => u.outputs));
            // This is a lazy iterator: units are yielded one at a time, and the cycle exception
            // comes only after the units before it have been returned.
            while (pending.Count > 0)
            {
                // Example: A outputs d1 and B reads d1. B waits while d1 is unproduced, so A comes
                // first; once d1 is removed from the set, B is ready.
                var ready = pending.FirstOrDefault(u => !u.inputs.Any(unproduced.Contains));
                // FirstOrDefault on a tuple gives a default whose activity is null, so no ready
                // unit while some remain means the remaining units wait on each other.
                if (ready.activity == null)
                {
                    throw new InvalidOperationException("The workflow contains a cycle.");
                }
                pending.Remove(ready);
                unproduced.ExceptWith(ready.outputs);
                yield return ready;
            }
        }

        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            // Reads the whole element at once, which consumes it from the reader.
            XElement root = (XElement)XNode.ReadFrom(reader);
            Width = (int?)root.Attribute("width") ?? 100;
            Height = (int?)root.Attribute("height") ?? 100;
            Dictionary<string, WorkflowNode> byKey = new Dictionary<string, WorkflowNode>();
            foreach (XElement element in root.Element("Nodes")?.Elements() ?? new XElement[0])
            {
                // The node's class is found by matching the element name to a concrete
                // WorkflowNode subclass in the same assembly, and Activator needs that class to
                // have a parameterless constructor.
                Type type = typeof(WorkflowNode).Assembly.GetTypes()
                    .FirstOrDefault(t => t.Name == element.Name.LocalName && typeof(WorkflowNode).IsAssignableFrom(t) && !t.IsAbstract);
                if (type == null)
                {
                    throw new XmlException($"Unknown node kind '{element.Name.LocalName}'.");
                }
                WorkflowNode node = (WorkflowNode)Activator.CreateInstance(type);
                node.Name = (string)element.Attribute("Name");
                // A missing DataType becomes Matrix; an unknown name makes Enum.Parse throw.
                node.DataType = (DataType2)Enum.Parse(typeof(DataType2), (string)element.Attribute("DataType") ?? "Matrix");
                if (node is ActivityNode activity)
                {
                    activity.parameters = Parameters.ReadXml(element);
                }
                if (node is DataNode data)
                {
                    foreach (XElement analysis in element.Elements("Analysis"))
                    {
                        data.analysisNames.Add((string)analysis.Attribute("Name"));
                        data.analysisParameters.Add(Parameters.ReadXml(analysis));
                        // Time spans are not written to the file, so each one restarts at zero,
                        // which keeps the three analysis lists the same length.
                        data.analysisTimeSpans.Add(TimeSpan.Zero);
                    }
                }
                // A duplicate key makes Dictionary.Add throw.
                byKey.Add((string)element.Attribute("key"), node);
                nodes.Add(node);
            }
            foreach (XElement edge in root.Element("Edges")?.Elements("Edge") ?? new XElement[0])
            {
                // Both endpoints must be keys read above, or the lookup throws; a missing index
                // becomes 0.
                edges.Add(new WorkflowEdge(byKey[(string)edge.Attribute("from")], byKey[(string)edge.Attribute("to")],
                    (int?)edge.Attribute("index") ?? 0));
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // The attributes land on the wrapper element that the serializer has already opened.
            // Invariant culture keeps the numbers readable by ReadXml on any locale.
            writer.WriteAttributeString("width", Width.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("height", Height.ToString(CultureInfo.InvariantCulture));
            Dictionary<WorkflowNode, string> keys = new Dictionary<WorkflowNode, string>();
            writer.WriteStartElement("Nodes");
            foreach (WorkflowNode node in nodes)
            {
                // Keys run n0, n1 and so on in set enumeration order, and are only meaningful
                // within one file.
                keys[node] = "n" + keys.Count.ToString(CultureInfo.InvariantCulture);
                writer.WriteStartElement(node.GetType().Name);
                writer.WriteAttributeString("key", keys[node]);
                writer.WriteAttributeString("Name", node.Name);
                writer.WriteAttributeString("DataType", node.DataType.ToString());
                (node as ActivityNode)?.parameters.WriteXml(writer);
                if (node is DataNode data)
                {
                    for (int i = 0; i < data.analysisNames.Count; i++)
                    {
                        writer.WriteStartElement("Analysis");
                        writer.WriteAttributeString("Name", data.analysisNames[i]);
                        data.analysisParameters[i].WriteXml(writer);
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteStartElement("Edges");
            foreach (WorkflowEdge edge in edges)
            {
                writer.WriteStartElement("Edge");
                // Every edge endpoint must be in the node set, or this lookup throws.
                writer.WriteAttributeString("from", keys[edge.from]);
                writer.WriteAttributeString("to", keys[edge.to]);
                writer.WriteAttributeString("index", edge.index.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
