using System;
using System.Linq;
using PerseusApi.Matrix;

namespace PerseusPluginLib.Utils
{
    /// <summary>
    /// Labels for the main columns of a matrix: label column 0 is the column names, the others
    /// are its category rows (several categories joined by ';').
    /// </summary>
    [Serializable]
    public class ColumnNameInfo : INameInfo
    {
        private readonly IMatrixData mdata;

        public ColumnNameInfo(IMatrixData mdata)
        {
            this.mdata = mdata;
        }

        public int NameColumnIndex { get; set; }

        public string[] GetRowNames()
        {
            if (NameColumnIndex <= 0) return mdata.ColumnNames.ToArray();
            return mdata.GetCategoryRowAt(NameColumnIndex - 1).Select(c => string.Join(";", c)).ToArray();
        }
    }
}
