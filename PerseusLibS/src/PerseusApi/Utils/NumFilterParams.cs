using System;
using BaseLibS.Param;

namespace PerseusApi.Utils
{
    /// <summary>
    /// A row filter over a set of numeric columns: the least number of valid (not NaN) values a row
    /// must have in them; 0 keeps every row.
    /// </summary>
    [Serializable]
    public class NumFilterParams : Parameter<int>
    {
        public NumFilterParams(string name, string[] columnNames) : base(name)
        {
            ColumnNames = columnNames ?? new string[0];
        }

        private NumFilterParams() : this(null, null) { }

        public string[] ColumnNames { get; }

        /// <summary>
        /// Whether a row with these values in the columns passes.
        /// </summary>
        public bool Passes(double[] values)
        {
            int valid = 0;
            foreach (double x in values)
            {
                if (!double.IsNaN(x)) valid++;
            }
            return valid >= Value;
        }
    }
}
