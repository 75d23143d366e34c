using System;
using System.Linq;

namespace PluginNetwork.Lib.NdArray
{
    public static class Util
    {
        /// <summary>
        /// A new dense array of the same shape holding f of each element.
        /// </summary>
        public static NdArray<TOut> Map<T, TOut>(NdArray<T> array, Func<T, TOut> f) =>
            new NdArray<TOut>(array.Select(f).ToArray(), array.Shape.ToArray());

        public static NdArray<double> Ones(int n) => new NdArray<double>(Enumerable.Repeat(1.0, n).ToArray());

        /// <summary>
        /// The same view, typed for arithmetic.
        /// </summary>
        public static NdArrayDouble AsNdArrayDouble(this NdArray<double> array) =>
            new NdArrayDouble(array.Data, array.Shape, array.Stride, array.Offset);
    }
}
