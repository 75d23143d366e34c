using System;
using PerseusLibS.Api.SequenceApi;

namespace PerseusLibS.Data.Sequence
{
    /// <summary>
    /// Sequences as main columns (named by <see cref="DataWithAnnotationRows.ColumnNames"/>) with
    /// annotation rows.
    /// </summary>
    [Serializable]
    public class SequenceData : DataWithAnnotationRows, ISequenceData
    {
        public override DataType2 DataType2 => DataType2.Sequence;
        public string[] Sequences { get; set; } = new string[0];
    }
}
