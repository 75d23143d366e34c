using System;
using System.Linq;
using PerseusApi.Matrix;

namespace PerseusPluginLib.Utils
{
    /// <summary>
    /// Labels for the rows of a matrix: the label columns are its string columns and then its
    /// category columns (several categories joined by ';').
    /// </summary>
    [Serializable]
    public class RowNameInfo : INameInfo
    {
        private readonly IMatrixData mdata;

        public RowNameInfo(IMatrixData mdata)
        {
            this.mdata = mdata;
        }

        public int NameColumnIndex { get; set; }

        public string[] GetRowNames()
        {
            int i = NameColumnIndex;
            if (i < mdata.StringColumnCount) return i < 0 ? new string[mdata.RowCount] : mdata.StringColumns[i].ToArray();
            i -= mdata.StringColumnCount;
            if (i >= mdata.CategoryColumnCount) return new string[mdata.RowCount];
            return mdata.GetCategoryColumnAt(i).Select(c => string.Join(";", c)).ToArray();
        }
    }
}
