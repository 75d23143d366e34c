using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PluginNetwork.Lib.NdArray.Slice;

namespace PluginNetwork.Lib.NdArray
{
    /// <summary>
    /// A strided n-dimensional view over a shared buffer: the element at index tuple idx is
    /// Data[Offset + Σ idx[k]·Stride[k]]. Transpose, Squeeze and slicing give views over the same
    /// buffer.
    /// </summary>
    public class NdArray<T> : IEnumerable<T>
    {
        public T[] Data { get; }
        public int[] Shape { get; }
        public int[] Stride { get; }
        public int Offset { get; }

        public NdArray(T[] data) : this(data, new[] { data.Length })
        {
        }

        /// <summary>
        /// Row-major: the last axis is contiguous.
        /// </summary>
        public NdArray(T[] data, int[] shape) : this(data, shape, RowMajorStride(shape), 0)
        {
        }

        public NdArray(T[] data, int[] shape, int[] stride, int offset)
        {
            Data = data;
            Shape = shape;
            Stride = stride;
            Offset = offset;
        }

        public int Dim => Shape.Length;

        public int Count => Shape.Aggregate(1, (a, b) => a * b);

        /// <summary>
        /// Row-major and contiguous from Data[0], so that Data can be handed to native code as it is.
        /// </summary>
        public bool IsDense => Offset == 0 && Stride.SequenceEqual(RowMajorStride(Shape));

        public int GetRawIndex(params int[] idx)
        {
            int raw = Offset;
            for (int k = 0; k < idx.Length; k++)
            {
                raw += idx[k] * Stride[k];
            }
            return raw;
        }

        public T this[params int[] idx] => Data[GetRawIndex(idx)];

        /// <summary>
        /// A view with one selector per axis.
        /// </summary>
        public NdArray<T> this[params ISlice[] slices]
        {
            get
            {
                int[] shape = new int[Dim];
                int[] stride = new int[Dim];
                int offset = Offset;
                for (int k = 0; k < Dim; k++)
                {
                    (int start, int count, int step) = slices[k].Resolve(Shape[k]);
                    offset += start * Stride[k];
                    shape[k] = count;
                    stride[k] = step * Stride[k];
                }
                return new NdArray<T>(Data, shape, stride, offset);
            }
        }

        /// <summary>
        /// The view without the axes of extent 1.
        /// </summary>
        public NdArray<T> Squeeze()
        {
            int[] axes = Enumerable.Range(0, Dim).Where(k => Shape[k] != 1).ToArray();
            return new NdArray<T>(Data, axes.Select(k => Shape[k]).ToArray(), axes.Select(k => Stride[k]).ToArray(), Offset);
        }

        public NdArray<T> Transpose() => new NdArray<T>(Data, Shape.Reverse().ToArray(), Stride.Reverse().ToArray(), Offset);

        public IEnumerator<T> GetEnumerator() => new RowMajorEnumerator<T>(this);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        protected static int[] RowMajorStride(int[] shape)
        {
            int[] stride = new int[shape.Length];
            int step = 1;
            for (int k = shape.Length - 1; k >= 0; k--)
            {
                stride[k] = step;
                step *= shape[k];
            }
            return stride;
        }
    }
}
