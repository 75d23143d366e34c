using System.Collections.Generic;
using BaseLibS.Util;

namespace PerseusApi.Generic
{
    public partial class ProcessInfo
    {
        /// <summary>
        /// The thread distributors a plug-in runs.
        /// </summary>
        public readonly List<ThreadDistributor> threadDistributors = new List<ThreadDistributor>();
    }
}
