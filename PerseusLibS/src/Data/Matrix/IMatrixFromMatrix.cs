using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;

namespace PerseusLibS.Data.Matrix
{
    /// <summary>
    /// Makes a new matrix (given empty) from a matrix.
    /// </summary>
    public interface IMatrixFromMatrix : IFromMatrix, IMatrixActivity
    {
        Parameters GetParameters(IMatrixData mdata, ref string errString);
        void ProcessData(IMatrixData inData, IMatrixData outData, Parameters param, ref IMatrixData[] supplTables,
            ref IDocumentData[] documents, ProcessInfo processInfo);
    }

    /// <summary>
    /// Makes a new matrix (given empty) from a matrix.
    /// </summary>
    public interface IMatrixToMatrix : IToMatrix, IMatrixActivity
    {
        Parameters GetParameters(IMatrixData mdata, ref string errString);
        void ProcessData(IMatrixData inData, IMatrixData outData, Parameters param, ref IMatrixData[] supplTables,
            ref IDocumentData[] documents, ProcessInfo processInfo);
    }

    /// <summary>
    /// Merges a second matrix into a matrix.
    /// </summary>
    public interface IMatrixMergeWithMatrix : IMergeWithMatrix, IMatrixActivity
    {
        Parameters GetParameters(IMatrixData mdata, IMatrixData mdata2, ref string errString);
        IMatrixData ProcessData(IMatrixData mdata, IMatrixData mdata2, Parameters param, ref IMatrixData[] supplTables,
            ref IDocumentData[] documents, ProcessInfo processInfo);
    }
}
