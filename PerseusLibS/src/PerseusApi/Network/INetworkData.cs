/*
 * Declares network data and the plug-in steps that load, change, convert, analyse and write it. An
 * INetworkData is itself an annotation-column table, and enumerating it yields its networks. Each
 * INetworkInfo bundles one graph with a node table and an edge table. Step interfaces pair a
 * generic role with INetworkActivity. Single-input processing changes its input in place.
 * Conversions write into an output object the caller creates. Merges and multi-input steps return
 * a new network collection.
 */
using System.Collections.Generic;
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusLibS.Api;

namespace PerseusApi.Network
{
    /// <summary>
    /// A collection of networks, with one annotation row per network.
    /// </summary>
    public interface INetworkData : IData2, IDataWithAnnotationColumns, IEnumerable<INetworkInfo>
    {
        /// <summary>
        /// Adds networks, each with one row in the annotation columns.
        /// </summary>
        void AddNetworks(params INetworkInfo[] networks);
    }

    /// <summary>
    /// One network: its name, its graph and its node and edge tables; NodeIndex gives each node's
    /// row in the node table.
    /// </summary>
    public interface INetworkInfo
    {
        string Name { get; }
        IGraph Graph { get; }
        IDataWithAnnotationColumns NodeTable { get; }
        /// <summary>
        /// The keys are the nodes of Graph and each value is a row index into NodeTable, so a
        /// node's attributes are read with NodeTable's column accessors at that row.
        /// </summary>
        IDictionary<INode, int> NodeIndex { get; }
        IDataWithAnnotationColumns EdgeTable { get; }
    }

    public interface INetworkUpload : IUpload, INetworkActivity
    {
        /// <summary>
        /// Fills the caller's ndata in place; supplData is passed by ref, so the step may replace
        /// the array with its extra outputs.
        /// </summary>
        void LoadData(INetworkData ndata, Parameters param, ref IData[] supplData, ProcessInfo processInfo);
    }

    public interface INetworkToMatrix : IToMatrix, INetworkActivity
    {
        Parameters GetParameters(INetworkData ndata, ref string errString);
        /// <summary>
        /// The caller creates outData, and the step writes the matrix into it.
        /// </summary>
        void ProcessData(INetworkData inData, IMatrixData outData, Parameters param, ref IData[] supplData,
            ProcessInfo processInfo);
    }

    public interface INetworkAnalysis : IAnalysis, INetworkActivity
    {
        Parameters GetParameters(INetworkData ndata, ref string errString);
        IAnalysisResult AnalyzeData(INetworkData ndata, Parameters param, ProcessInfo processInfo);
    }

    public interface INetworkExport : IExport, INetworkActivity
    {
        Parameters GetParameters(INetworkData ndata, ref string errString);
        void Export(Parameters parameters, INetworkData ndata, ProcessInfo processInfo);
    }

    /// <summary>
    /// An empty marker inherited by each network step interface in this file.
    /// </summary>
    public interface INetworkActivity : IActivity
    {
    }

    public interface INetworkProcessing : IProcessing, INetworkActivity
    {
        Parameters GetParameters(INetworkData ndata, ref string errString);
        /// <summary>
        /// Changes ndata in place and returns nothing.
        /// </summary>
        void ProcessData(INetworkData ndata, Parameters param, ref IData[] supplData, ProcessInfo processInfo);
    }

    public interface INetworkFromMatrix : IFromMatrix, INetworkActivity
    {
        Parameters GetParameters(IMatrixData mdata, ref string errString);
        /// <summary>
        /// The network is built into the caller's outData from inData.
        /// </summary>
        void ProcessData(IMatrixData inData, INetworkData outData, Parameters param, ref IData[] supplData,
            ProcessInfo processInfo);
    }

    public interface INetworkMergeWithMatrix : IMergeWithMatrix, INetworkActivity
    {
        Parameters GetParameters(INetworkData ndata, IMatrixData mdata, ref string errString);
        /// <summary>
        /// Returns the merged collection rather than changing ndata.
        /// </summary>
        INetworkData ProcessData(INetworkData ndata, IMatrixData mdata, Parameters param, ref IData[] supplData,
            ProcessInfo processInfo);
    }

    public interface INetworkMultiProcessing : IMultiProcessing, INetworkActivity
    {
        Parameters GetParameters(INetworkData[] inputData, ref string errString);
        /// <summary>
        /// Combines several inputs into one returned collection.
        /// </summary>
        INetworkData ProcessData(INetworkData[] inputData, Parameters param, ref IData[] supplData,
            ProcessInfo processInfo);
    }
}
