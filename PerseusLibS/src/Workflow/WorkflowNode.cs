using System;
using System.Collections.Generic;
using BaseLibS.Param;
using PerseusApi.Generic;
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
