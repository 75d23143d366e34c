using System.Collections.Concurrent;
using System.Collections.Generic;
using PerseusApi.Generic;
using PerseusCmdLib.Api;
using PerseusLibS.Api;
namespace PerseusCmdLib.Impl
{
    /// <summary>
    /// This class implements methods to read and write analysis results.
    /// </summary>
    public class AnalysisRepository : ConcurrentDictionary<IData2, List<IAnalysisResult>>, IAnalysisRepository
    {
    }
}
