using System;
using System.Collections.Generic;
using System.Linq;
using BaseLibS.Graph;
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusLibS.Api;
using PerseusLibS.Data;

namespace PerseusLibS.Workflow
{
    /// <summary>
    /// A node of the workflow graph. Nodes are compared by reference: their ids change while they
    /// are set members and dictionary keys.
    /// </summary>
    [Serializable]
    public abstract class WorkflowNode
    {
        public string Name { get; set; }
        public DataType2 DataType { get; set; }

        /// <summary>
        /// The top-left corner of the node in the drawn graph, set by the layout.
        /// </summary>
        public int X { get; set; }
        public int Y { get; set; }

        public virtual Color2 FillColor { get; set; } = Color2.FromArgb(230, 230, 230);
        public virtual Color2 LineColor { get; set; } = Color2.Black;
    }

    /// <summary>
    /// One data object: its id and type in the data repository, and the analyses run on it as
    /// plug-in names with their parameters (lists of equal length).
    /// </summary>
    [Serializable]
    public class DataNode : WorkflowNode
    {
        public int id;
        public List<string> analysisNames = new List<string>();
        public List<Parameters> analysisParameters = new List<Parameters>();
        public List<TimeSpan> analysisTimeSpans = new List<TimeSpan>();

        /// <summary>
        /// The shown part: 0 (or below) the data itself, k the result of analysis k - 1.
        /// </summary>
        public int selectedComponent;
        public string altName = "";
        public string description = "";

        /// <summary>
        /// The data nodes made from the result of each analysis, by analysis index.
        /// </summary>
        private readonly Dictionary<int, List<DataNode>> analysisOutputs = new Dictionary<int, List<DataNode>>();
        private Color2? fillColor;

        /// <summary>
        /// A disabled node (one read from a workflow file) has no data behind it.
        /// </summary>
        public bool IsDisabled { get; private set; }

        public void Disable() => IsDisabled = true;

        /// <summary>
        /// The colour of the data type until one is set.
        /// </summary>
        public override Color2 FillColor
        {
            get => fillColor ?? PerseusConstants.GetFillColor(DataType);
            set => fillColor = value;
        }

        public string GetDisplayName(bool useAlternativeNames) =>
            useAlternativeNames && !string.IsNullOrEmpty(altName) ? altName : Name;

        public IEnumerable<DataNode> AnalysisResults(int resultIndex) =>
            analysisOutputs.TryGetValue(resultIndex, out List<DataNode> list) ? list.ToArray() : new DataNode[0];

        internal void AddAnalysisResult(int resultIndex, DataNode node)
        {
            if (!analysisOutputs.ContainsKey(resultIndex))
            {
                analysisOutputs[resultIndex] = new List<DataNode>();
            }
            analysisOutputs[resultIndex].Add(node);
        }

        /// <summary>
        /// Forgets a removed node as an output of the analyses.
        /// </summary>
        internal void ForgetAnalysisResult(DataNode node)
        {
            foreach (List<DataNode> list in analysisOutputs.Values)
            {
                list.Remove(node);
            }
        }

        /// <summary>
        /// Forgets the outputs of analysis <paramref name="index"/>; later analyses move down by one.
        /// </summary>
        internal void RemoveAnalysis(int index)
        {
            analysisNames.RemoveAt(index);
            analysisParameters.RemoveAt(index);
            analysisTimeSpans.RemoveAt(index);
            Dictionary<int, List<DataNode>> moved = analysisOutputs.Where(kv => kv.Key != index)
                .ToDictionary(kv => kv.Key > index ? kv.Key - 1 : kv.Key, kv => kv.Value);
            analysisOutputs.Clear();
            foreach (KeyValuePair<int, List<DataNode>> kv in moved)
            {
                analysisOutputs.Add(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// Points the node at new data of the same kind: its id, name and texts.
        /// </summary>
        public void SetData(IData2 data)
        {
            id = data.Id;
            Name = data.Name;
            altName = data.AltName ?? "";
            description = data.Description ?? "";
        }
    }

    /// <summary>
    /// The output of a visualization, with the parameters it was made with.
    /// </summary>
    [Serializable]
    public class VisualizationDataNode : DataNode
    {
        public Parameters parameters = new Parameters();
        public TimeSpan timeSpan;
    }

    /// <summary>
    /// One plug-in step; <see cref="WorkflowNode.Name"/> is the plug-in's name.
    /// </summary>
    [Serializable]
    public abstract class ActivityNode : WorkflowNode
    {
        public Parameters parameters = new Parameters();

        /// <summary>
        /// The status of the latest run.
        /// </summary>
        [NonSerialized]
        public ProcessInfo processInfo;

        /// <summary>
        /// How long the latest run took.
        /// </summary>
        public TimeSpan timeSpan;

        /// <summary>
        /// Whether the plug-in is running now, and the error of the latest run.
        /// </summary>
        [NonSerialized]
        public bool running;
        public string error;

        /// <summary>
        /// The kind of step: the class name without "Node", e.g. "Processing".
        /// </summary>
        public string TypeName => GetType().Name.Substring(0, GetType().Name.Length - "Node".Length);

        public override Color2 FillColor
        {
            get => running ? Color2.Orange : !string.IsNullOrEmpty(error) ? Color2.Red : base.FillColor;
            set => base.FillColor = value;
        }
    }

    [Serializable]
    public class LoadNode : ActivityNode
    {
    }

    [Serializable]
    public class ExportNode : ActivityNode
    {
    }

    [Serializable]
    public class ProcessingNode : ActivityNode
    {
    }

    [Serializable]
    public class FromMatrixNode : ActivityNode
    {
    }

    [Serializable]
    public class MultiProcessingNode : ActivityNode
    {
    }

    [Serializable]
    public class MergeWithMatrixNode : ActivityNode
    {
    }

    [Serializable]
    public class ToMatrixNode : ActivityNode
    {
    }

    [Serializable]
    public class VisualizationNode : ActivityNode
    {
    }

    /// <summary>
    /// A connection; <see cref="index"/> orders the inputs of an activity, or its outputs by slot.
    /// </summary>
    [Serializable]
    public class WorkflowEdge
    {
        public WorkflowEdge(WorkflowNode from, WorkflowNode to, int index)
        {
            this.from = from;
            this.to = to;
            this.index = index;
        }

        public readonly WorkflowNode from;
        public readonly WorkflowNode to;
        public readonly int index;
    }

    public interface IWorkflow : IEnumerable<WorkflowNode>
    {
        IEnumerable<WorkflowEdge> Edges { get; }
    }
}
