using System;
using System.Linq;

namespace PluginNetwork.Lib.NdArray
{
    /// <summary>
    /// An NdArray of doubles with element-wise arithmetic. A right operand of lower dimension is
    /// broadcast along the leading axes, as in numpy: a matrix minus a vector subtracts the vector
    /// from every row.
    /// </summary>
    public class NdArrayDouble : NdArray<double>
    {
        public NdArrayDouble(double[] data) : base(data)
        {
        }

        public NdArrayDouble(double[] data, int[] shape) : base(data, shape)
        {
        }

        public NdArrayDouble(double[] data, int[] shape, int[] stride, int offset) : base(data, shape, stride, offset)
        {
        }

        public new NdArrayDouble Transpose() => base.Transpose().AsNdArrayDouble();

        /// <summary>
        /// The view of the elements [i, i] of a 2-D array.
        /// </summary>
        public NdArrayDouble Diagonal() =>
            new NdArrayDouble(Data, new[] { Shape.Min() }, new[] { Stride[0] + Stride[1] }, Offset);

        public static NdArrayDouble operator -(NdArrayDouble a, NdArrayDouble b) => Elementwise(a, b, (x, y) => x - y);

        public static NdArrayDouble operator /(NdArrayDouble a, NdArrayDouble b) => Elementwise(a, b, (x, y) => x / y);

        public static NdArrayDouble operator -(NdArrayDouble a, double b) => Util.Map(a, x => x - b).AsNdArrayDouble();

        public static NdArrayDouble operator *(double b, NdArrayDouble a) => Util.Map(a, x => b * x).AsNdArrayDouble();

        private static NdArrayDouble Elementwise(NdArrayDouble a, NdArrayDouble b, Func<double, double, double> f) =>
            new NdArrayDouble(RowMajorIndexEnumerator.GetPerm(a.Shape)
                .Select(idx => f(a[idx], b[idx.Skip(a.Dim - b.Dim).ToArray()])).ToArray(), a.Shape.ToArray());
    }
}
