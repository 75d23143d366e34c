using System;
using BaseLibS.Graph;
using BaseLibS.Param;

namespace PerseusApi.Generic
{
    /// <summary>
    /// A plug-in step. <see cref="Name"/> is the key by which workflows and the window find it.
    /// </summary>
    public interface IActivity
    {
        string Name { get; }
        string Description { get; }
        bool HasButton { get; }
        Bitmap2 DisplayImage { get; }
        bool IsActive { get; }
        float DisplayRank { get; }
        string Url { get; }

        /// <summary>
        /// The most threads the step can use with these parameters; int.MaxValue means no cap.
        /// </summary>
        int GetMaxThreads(Parameters parameters);
    }

    public interface IActivityWithHeading : IActivity
    {
        /// <summary>
        /// The sub-menu of the ribbon section that lists the step.
        /// </summary>
        string Heading { get; }
    }

    /// <summary>
    /// Members of the steps that produce data from data.
    /// </summary>
    public interface IDataProducer : IActivityWithHeading
    {
        string HelpOutput { get; }
        string[] HelpSupplTables { get; }
        int NumSupplTables { get; }
        string[] HelpDocuments { get; }
        int NumDocuments { get; }
    }

    public interface IUpload : IActivity
    {
        int NumSupplTables { get; }
        int NumDocuments { get; }
        Parameters GetParameters(ref string errString);
    }

    public interface IExport : IActivity
    {
    }

    public interface IProcessing : IDataProducer
    {
    }

    public interface IFromMatrix : IDataProducer
    {
    }

    public interface IToMatrix : IDataProducer
    {
    }

    public interface IMergeWithMatrix : IDataProducer
    {
    }

    public interface IMultiProcessing : IDataProducer
    {
    }

    public interface IAnalysis : IActivityWithHeading
    {
    }

    /// <summary>
    /// The outcome of an analysis, shown by the window in a tab.
    /// </summary>
    public interface IAnalysisResult
    {
        string Heading { get; }

        /// <summary>
        /// The view of the result (a Windows Forms control), or null.
        /// </summary>
        object CreateUiElement(Action<string> updateStatus, Action<IData> newData);
    }
}
