/*
 * Declares the contract for plug-in steps that load, change, convert, analyse and write text
 * documents. Each step interface pairs a generic role from the generic layer with
 * IDocumentActivity, so a step can be found by both its role and its data type. A step first
 * builds its parameter set for the given inputs through GetParameters; for uploads this comes from
 * IUpload. The same parameters then come back to ProcessData, AnalyzeData or Export together with
 * the run's ProcessInfo.
 */
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusLibS.Api;

namespace PerseusApi.Document
{
    /// <summary>
    /// A text document produced by a plug-in.
    /// </summary>
    public interface IDocumentData : IData2, IDataWithAnnotationRows
    {
    }

    public interface IDocumentActivity : IActivity
    {
    }

    public interface IDocumentUpload : IUpload, IDocumentActivity
    {
        /// <summary>
        /// The caller hands in the document and the step fills it in place; supplData is passed by
        /// ref, so the step may replace the array with its extra outputs.
        /// </summary>
        void LoadData(IDocumentData data, Parameters param, ref IData[] supplData, ProcessInfo processInfo);
    }

    public interface IDocumentProcessing : IProcessing, IDocumentActivity
    {
        Parameters GetParameters(IDocumentData data, ref string errString);
        /// <summary>
        /// Changes data in place and returns nothing, unlike the merge and multi-input steps below,
        /// which return their result.
        /// </summary>
        void ProcessData(IDocumentData data, Parameters param, ref IData[] supplData, ProcessInfo processInfo);
    }

    public interface IDocumentFromMatrix : IFromMatrix, IDocumentActivity
    {
        Parameters GetParameters(IMatrixData mdata, ref string errString);
        /// <summary>
        /// The caller creates outData, and the step writes its result into it instead of returning
        /// one.
        /// </summary>
        void ProcessData(IMatrixData inData, IDocumentData outData, Parameters param, ref IData[] supplData,
            ProcessInfo processInfo);
    }

    public interface IDocumentToMatrix : IToMatrix, IDocumentActivity
    {
        Parameters GetParameters(IDocumentData data, ref string errString);
        void ProcessData(IDocumentData inData, IMatrixData outData, Parameters param, ref IData[] supplData,
            ProcessInfo processInfo);
    }

    public interface IDocumentMergeWithMatrix : IMergeWithMatrix, IDocumentActivity
    {
        Parameters GetParameters(IDocumentData data, IMatrixData mdata, ref string errString);
        /// <summary>
        /// Returns the merged document rather than changing data.
        /// </summary>
        IDocumentData ProcessData(IDocumentData data, IMatrixData mdata, Parameters param, ref IData[] supplData,
            ProcessInfo processInfo);
    }

    public interface IDocumentAnalysis : IAnalysis, IDocumentActivity
    {
        Parameters GetParameters(IDocumentData data, ref string errString);
        IAnalysisResult AnalyzeData(IDocumentData data, Parameters param, ProcessInfo processInfo);
    }

    public interface IDocumentMultiProcessing : IMultiProcessing, IDocumentActivity
    {
        Parameters GetParameters(IDocumentData[] inputData, ref string errString);
        IDocumentData ProcessData(IDocumentData[] inputData, Parameters param, ref IData[] supplData,
            ProcessInfo processInfo);
    }

    public interface IDocumentExport : IExport, IDocumentActivity
    {
        Parameters GetParameters(IDocumentData data, ref string errString);
        void Export(Parameters parameters, IDocumentData data, ProcessInfo processInfo);
    }
}
