using System.Collections.Generic;

namespace PerseusPluginLib.Utils
{
    public static partial class PerseusPluginUtils
    {
        /// <summary>
        /// The main columns whose entry in <paramref name="groupingRow"/> contains the group, ascending.
        /// </summary>
        public static int[] GetMainColIndices(IList<string[]> groupingRow, string groupName) =>
            GetMainColIndices(groupingRow, new[] { groupName })[0];
    }
}
