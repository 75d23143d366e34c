/*
 * Walks every index tuple of an array shape in row-major order, with the last axis changing
 * fastest, and maps those tuples to element values. RowMajorIndexEnumerator draws tuples from a
 * lazy sequence built by GetPerm, and RowMajorEnumerator<T> wraps it to read the array at each
 * tuple, so both advance together and Reset restarts from the first tuple.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PluginNetwork.Lib.NdArray
{


    /// <summary>
    /// Enumerator over all index tuples of a shape.
    /// Iterates from zeros to max **row-wise**.
    /// </summary>
    public class RowMajorIndexEnumerator : IEnumerator<int[]>
    {
        /// <summary>
        /// Array that holds index permutations
        /// </summary>
        private IEnumerator<int[]> _idxs;

        /// <summary>
        /// Kept so Reset can rebuild the tuple sequence.
        /// </summary>
        private readonly int[] _shape;

        /// <summary>
        /// constructor for the index enumerator
        /// </summary>
        /// <param name="shape">shape to iterate over</param>
        public RowMajorIndexEnumerator(int[] shape)
        {
            this._shape = shape;
            this._idxs = GetPerm(shape).GetEnumerator();
        }

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            return _idxs.MoveNext();
        }

        public void Reset()
        {
            // Builds a fresh sequence from the stored shape instead of resetting the inner LINQ
            // enumerator.
            _idxs = GetPerm(_shape).GetEnumerator();
        }

        public int[] Current => _idxs.Current;
        object IEnumerator.Current => Current;

        /// <summary>
        /// Takes the tuples of every axis but the last and extends each by every value 0..last-1;
        /// shape [2,3] gives [0,0],[0,1],[0,2],[1,0],[1,1],[1,2], and an axis of extent 0 gives no
        /// tuples.
        /// </summary>
        public static IEnumerable<int[]> GetPerm(IList<int> n)
        {
            if (n.Count == 1) return Enumerable.Range(0, n.Last()).Select(x => new[] { x });
            else
                return GetPerm(n.Reverse().Skip(1).Reverse().ToList())
                    .SelectMany(t => Enumerable.Range(0, n.Last()), (t, t1) => t.Concat(new[] { t1 }).ToArray());
        }
    }

    public class RowMajorEnumerator<T> : IEnumerator<T>
    {
        private readonly NdArray<T> _array;

        private RowMajorIndexEnumerator _idxs;

        public RowMajorEnumerator(NdArray<T> array)
        {
            _array = array;
            _idxs = new RowMajorIndexEnumerator(array.Shape);
        }

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            return _idxs.MoveNext();
        }

        public void Reset()
        {
            _idxs.Reset();
        }

        object IEnumerator.Current => Current;

        /// <summary>
        /// Indexes the array on every read, so it is only meaningful after MoveNext has returned
        /// true.
        /// </summary>
        public T Current => _array[_idxs.Current];
    }
}
