using System.Collections.Generic;
using System.Linq;

namespace BaseLibS.Num
{
    public static partial class NumUtils
    {
        /// <summary>
        /// The groups of indices that carry the same identifier, one group per distinct identifier
        /// in the order of its first appearance. An identifier is the whole entry (';' does not
        /// split it); empty entries form a group too.
        /// </summary>
        public static int[][] CalcCollapse(IList<string> ids) =>
            Enumerable.Range(0, ids.Count).GroupBy(i => ids[i]).Select(g => g.ToArray()).ToArray();
    }
}
