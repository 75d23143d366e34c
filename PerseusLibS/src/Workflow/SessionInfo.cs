using System;
using System.Collections.Generic;
using PerseusApi.Generic;
using PerseusLibS.Api;

namespace PerseusLibS.Workflow
{
    /// <summary>
    /// The contents of a session file: the id counter, the data with their analysis results, and
    /// the workflow.
    /// </summary>
    [Serializable]
    public class SessionInfo
    {
        public int Serial { get; set; }
        public DataInfo[] DataInfos { get; set; }
        public WorkflowData WorkflowData { get; set; }
    }

    /// <summary>
    /// One saved data object and its analysis results. <see cref="serial"/> is the global counter
    /// from which every new data object takes its id.
    /// </summary>
    [Serializable]
    public class DataInfo
    {
        public static int serial;

        public DataInfo(IData2 data, List<IAnalysisResult> results)
        {
            Data = data;
            Results = results;
        }

        public IData2 Data { get; }
        public IList<IAnalysisResult> Results { get; }
    }
}
