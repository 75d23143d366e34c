using System;
using System.IO;
using System.Threading;
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusLibS.Api;
using PerseusLibS.Workflow;

namespace PerseusLibS.Data
{
    /// <summary>
    /// The common base of all data objects: metadata, a fresh id from <see cref="DataInfo.serial"/>
    /// and the dispatch of plug-in calls to the interface of the data's own type.
    /// </summary>
    [Serializable]
    public abstract class InternalData : IData2
    {
        protected InternalData()
        {
            Id = NextId();
            CreationDate = DateTime.Now;
            User = Environment.UserName;
        }

        private static int NextId() => Interlocked.Increment(ref DataInfo.serial);

        public int Id { get; private set; }
        public abstract DataType2 DataType2 { get; }
        public string Name { get; set; } = "";
        public string AltName { get; set; } = "";
        public string Description { get; set; } = "";
        public string Origin { get; set; } = "";
        public string User { get; }
        public DateTime CreationDate { get; }

        /// <summary>
        /// A deep copy with a new id.
        /// </summary>
        public object Clone()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                global::Utils.Serialization.BinaryFormatterFactory.Formatter.Serialize(stream, this);
                stream.Position = 0;
                InternalData copy = (InternalData)global::Utils.Serialization.BinaryFormatterFactory.Formatter.Deserialize(stream);
                copy.Id = NextId();
                return copy;
            }
        }

        public virtual IAnalysisResult AnalysisAction(IAnalysis analysis, Parameters parameters, ProcessInfo processInfo) =>
            throw Unsupported(analysis);

        public virtual Parameters GetAnalysisParameters(IAnalysis analysis, ref string err) => Unsupported(analysis, ref err);

        public virtual Parameters GetProcessingParameters(IProcessing processing, ref string err) => Unsupported(processing, ref err);

        public virtual Parameters GetExportParameters(IExport export, ref string err) => Unsupported(export, ref err);

        public virtual Parameters GetMultiProcessingParameters(InternalData[] inputs, IMultiProcessing processing, ref string err) =>
            Unsupported(processing, ref err);

        public virtual Parameters GetToMatrixParameters(IToMatrix processing, ref string err) => Unsupported(processing, ref err);

        /// <summary>
        /// Asked of the new, empty output: the parameters for making it from the matrix.
        /// </summary>
        public virtual Parameters GetFromMatrixParameters(PerseusApi.Matrix.IMatrixData mdata, IFromMatrix processing, ref string err) =>
            Unsupported(processing, ref err);

        /// <summary>
        /// Asked of the first input, with the matrix as the second.
        /// </summary>
        public virtual Parameters GetMergeWithMatrixParameters(PerseusApi.Matrix.IMatrixData mdata, IMergeWithMatrix processing, ref string err) =>
            Unsupported(processing, ref err);

        protected Exception Unsupported(IActivity activity) =>
            new NotSupportedException($"{activity.Name} cannot be run on {DataType2} data.");

        protected Parameters Unsupported(IActivity activity, ref string err)
        {
            err = Unsupported(activity).Message;
            return null;
        }
    }
}
