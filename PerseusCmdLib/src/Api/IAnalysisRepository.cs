using System.Collections.Generic;
using PerseusApi.Generic;
using PerseusLibS.Api;
namespace PerseusCmdLib.Api
{
    /// <summary>
    /// This interface provides read access to the analysis results of each data object.
    /// </summary>
    public interface IAnalysisRepository : IReadOnlyDictionary<IData2, List<IAnalysisResult>>
    {
    }
}
