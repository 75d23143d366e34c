/*
 * Declares the sequence data object and the plug-in interfaces that act on it, one per kind of
 * activity. Each pairs a GetParameters call, which reports problems through errString, with the
 * call that does the work. Processing results go either into an output object the caller passes in
 * or back as a return value, and extra outputs go through the ref supplData array.
 */
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusApi.Matrix;

namespace PerseusLibS.Api.SequenceApi
{
    /// <summary>
    /// A set of sequences: one main column per sequence, with annotation rows.
    /// </summary>
    public interface ISequenceData : IData2, IDataWithAnnotationRows
    {
        /// <summary>
        /// The sequences, one a main column.
        /// </summary>
        string[] Sequences { get; set; }
    }

    /// <summary>
    /// Marker shared by every sequence plug-in interface below; it adds no members.
    /// </summary>
    public interface ISequenceActivity : IActivity
    {
    }

    public interface ISequenceUpload : IUpload, ISequenceActivity
    {
        void LoadData(ISequenceData data, Parameters param, ref IData[] supplData, ProcessInfo processInfo);
    }

    public interface ISequenceProcessing : IProcessing, ISequenceActivity
    {
        Parameters GetParameters(ISequenceData data, ref string errString);
        void ProcessData(ISequenceData data, Parameters param, ref IData[] supplData, ProcessInfo processInfo);
    }

    /// <summary>
    /// Reads a matrix and writes into the sequence object passed as outData; parameters are asked
    /// for from the matrix alone.
    /// </summary>
    public interface ISequenceFromMatrix : IFromMatrix, ISequenceActivity
    {
        Parameters GetParameters(IMatrixData mdata, ref string errString);
        void ProcessData(IMatrixData inData, ISequenceData outData, Parameters param, ref IData[] supplData,
            ProcessInfo processInfo);
    }

    public interface ISequenceToMatrix : IToMatrix, ISequenceActivity
    {
        Parameters GetParameters(ISequenceData data, ref string errString);
        void ProcessData(ISequenceData inData, IMatrixData outData, Parameters param, ref IData[] supplData,
            ProcessInfo processInfo);
    }

    /// <summary>
    /// Returns the result as a new value, as ISequenceMultiProcessing does, rather than filling an
    /// object it is given.
    /// </summary>
    public interface ISequenceMergeWithMatrix : IMergeWithMatrix, ISequenceActivity
    {
        Parameters GetParameters(ISequenceData data, IMatrixData mdata, ref string errString);
        ISequenceData ProcessData(ISequenceData data, IMatrixData mdata, Parameters param, ref IData[] supplData,
            ProcessInfo processInfo);
    }

    public interface ISequenceAnalysis : IAnalysis, ISequenceActivity
    {
        Parameters GetParameters(ISequenceData data, ref string errString);
        IAnalysisResult AnalyzeData(ISequenceData data, Parameters param, ProcessInfo processInfo);
    }

    public interface ISequenceMultiProcessing : IMultiProcessing, ISequenceActivity
    {
        Parameters GetParameters(ISequenceData[] inputData, ref string errString);
        ISequenceData ProcessData(ISequenceData[] inputData, Parameters param, ref IData[] supplData,
            ProcessInfo processInfo);
    }

    /// <summary>
    /// Export takes the parameters first and the data second, the opposite order to ProcessData.
    /// </summary>
    public interface ISequenceExport : IExport, ISequenceActivity
    {
        Parameters GetParameters(ISequenceData data, ref string errString);
        void Export(Parameters parameters, ISequenceData data, ProcessInfo processInfo);
    }
}
