using System;
using PerseusLibS.Data;
using PerseusLibS.Data.Matrix;
using PerseusLibS.Data.Sequence;

namespace PerseusLibS
{
    /// <summary>
    /// Creates a new empty data object of a type given as <see cref="DataType2"/>.
    /// </summary>
    public static class PerseusFactoryOld
    {
        public static InternalData Create(DataType2 type)
        {
            switch (type)
            {
                case DataType2.Matrix: return new MatrixData();
                case DataType2.Network: return new NetworkData();
                case DataType2.Sequence: return new SequenceData();
                case DataType2.Document: return new DocumentData();
                default: throw new NotSupportedException($"No data object of type {type}.");
            }
        }
    }
}
