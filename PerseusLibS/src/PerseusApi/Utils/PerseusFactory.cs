/*
 * Hands out data objects behind their interfaces, so plug-ins can create matrices, documents,
 * networks and annotation tables without naming the concrete classes; every call returns a new
 * instance.
 */
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Network;
using PerseusLibS.Data;
using PerseusLibS.Data.Matrix;

namespace PerseusApi.Utils
{
    /// <summary>
    /// Creates new empty data objects, each with a fresh id.
    /// </summary>
    public static class PerseusFactory
    {
        public static IMatrixData CreateMatrixData() => new MatrixData();

        public static IDocumentData CreateDocumentData() => new DocumentData();

        public static INetworkData CreateNetworkData() => new NetworkData();

        public static IDataWithAnnotationColumns CreateDataWithAnnotationColumns() => new DataWithAnnotationColumns();
    }
}
