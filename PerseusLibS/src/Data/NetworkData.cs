/*
 * Keeps a list of networks alongside an annotation table whose rows describe them, with the
 * network names kept in a string column called Name. Parameter requests are passed to network
 * plug-ins, and other plug-in types get an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Network;

namespace PerseusLibS.Data
{
    /// <summary>
    /// A collection of networks; its annotation columns describe one network per row.
    /// </summary>
    [Serializable]
    public class NetworkData : DataWithAnnotationColumns, INetworkData
    {
        /// <summary>
        /// Row i of the Name column holds the name of network i, as long as networks are added only
        /// through AddNetworks.
        /// </summary>
        private readonly List<INetworkInfo> networks = new List<INetworkInfo>();

        public override DataType2 DataType2 => DataType2.Network;

        /// <summary>
        /// Each network also gets a row, its name, in the "Name" column.
        /// </summary>
        public void AddNetworks(params INetworkInfo[] infos)
        {
            networks.AddRange(infos);
            // The Name column starts empty on first use.
            if (!StringColumnNames.Contains("Name")) AddStringColumn("Name", "", new string[0]);
            // IndexOf finds the first column named Name.
            int col = StringColumnNames.IndexOf("Name");
            // Appends one name per new network, in order: two networks held plus one added gives
            // three names. Other columns are not lengthened, so their lengths can fall behind.
            StringColumns[col] = StringColumns[col].Concat(infos.Select(n => n.Name)).ToArray();
        }

        /// <summary>
        /// Enumerates networks in the order they were added.
        /// </summary>
        public IEnumerator<INetworkInfo> GetEnumerator() => networks.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Casts without a check; a non-network analysis throws InvalidCastException.
        /// </summary>
        public override IAnalysisResult AnalysisAction(IAnalysis analysis, Parameters parameters, ProcessInfo processInfo) =>
            ((INetworkAnalysis)analysis).AnalyzeData(this, parameters, processInfo);

        public override Parameters GetAnalysisParameters(IAnalysis analysis, ref string err) =>
            analysis is INetworkAnalysis a ? a.GetParameters(this, ref err) : Unsupported(analysis, ref err);

        public override Parameters GetProcessingParameters(IProcessing processing, ref string err) =>
            processing is INetworkProcessing p ? p.GetParameters(this, ref err) : Unsupported(processing, ref err);

        public override Parameters GetExportParameters(IExport export, ref string err) =>
            export is INetworkExport e ? e.GetParameters(this, ref err) : Unsupported(export, ref err);

        public override Parameters GetToMatrixParameters(IToMatrix processing, ref string err) =>
            processing is INetworkToMatrix p ? p.GetParameters(this, ref err) : Unsupported(processing, ref err);

        public override Parameters GetFromMatrixParameters(IMatrixData mdata, IFromMatrix processing, ref string err) =>
            processing is INetworkFromMatrix p ? p.GetParameters(mdata, ref err) : Unsupported(processing, ref err);

        public override Parameters GetMergeWithMatrixParameters(IMatrixData mdata, IMergeWithMatrix processing, ref string err) =>
            processing is INetworkMergeWithMatrix p ? p.GetParameters(this, mdata, ref err) : Unsupported(processing, ref err);

        /// <summary>
        /// ConvertAll casts each input, so any input that is not network data throws
        /// InvalidCastException.
        /// </summary>
        public override Parameters GetMultiProcessingParameters(InternalData[] inputs, IMultiProcessing processing, ref string err) =>
            processing is INetworkMultiProcessing p ? p.GetParameters(Array.ConvertAll(inputs, x => (INetworkData)x), ref err) :
                Unsupported(processing, ref err);
    }
}
