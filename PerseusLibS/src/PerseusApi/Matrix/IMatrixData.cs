using BaseLibS.Num.Matrix;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusLibS.Api;

namespace PerseusApi.Matrix
{
    /// <summary>
    /// A matrix of main values with quality and imputation flags, annotation columns per row and
    /// annotation rows per main column.
    /// </summary>
    public interface IMatrixData : IData2, IDataWithAnnotationColumns, IDataWithAnnotationRows
    {
        MatrixIndexer Values { get; set; }
        MatrixIndexer Quality { get; set; }
        BoolMatrixIndexer IsImputed { get; set; }

        /// <summary>
        /// Removes all rows, columns and annotations.
        /// </summary>
        void Clear();

        /// <summary>
        /// Keeps the rows <paramref name="indices"/>, in that order.
        /// </summary>
        void ExtractRows(int[] indices);

        /// <summary>
        /// Keeps the main columns <paramref name="indices"/>, in that order.
        /// </summary>
        void ExtractColumns(int[] indices);

        /// <summary>
        /// Whether <see cref="Quality"/> holds values: then it has a name and a direction.
        /// </summary>
        bool HasQuality { get; }
        string QualityName { get; set; }
        bool QualityBiggerIsBetter { get; set; }
    }

    public interface IMatrixActivity : IActivity
    {
    }

    public interface IMatrixUpload : IUpload, IMatrixActivity
    {
        void LoadData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables, ref IDocumentData[] documents,
            ProcessInfo processInfo);
    }

    public interface IMatrixExport : IExport, IMatrixActivity
    {
        Parameters GetParameters(IMatrixData mdata, ref string errString);
        void Export(Parameters parameters, IMatrixData data, ProcessInfo processInfo);
    }

    public interface IMatrixProcessing : IProcessing, IMatrixActivity
    {
        Parameters GetParameters(IMatrixData mdata, ref string errString);
        void ProcessData(IMatrixData mdata, Parameters param, ref IMatrixData[] supplTables,
            ref IDocumentData[] documents, ProcessInfo processInfo);
    }

    public interface IMatrixMultiProcessing : IMultiProcessing, IMatrixActivity
    {
        Parameters GetParameters(IMatrixData[] inputData, ref string errString);
        IMatrixData ProcessData(IMatrixData[] inputData, Parameters param, ref IMatrixData[] supplTables,
            ref IDocumentData[] documents, ProcessInfo processInfo);
    }

    public interface IMatrixAnalysis : IAnalysis, IMatrixActivity
    {
        Parameters GetParameters(IMatrixData mdata, ref string errString);
        IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param, ProcessInfo processInfo);
    }
}
