/*
 * Gives a cell-by-cell view of a dense matrix whatever its storage. Derived classes supply only
 * the size, Get and the two Set methods. Every row, column, copy, extract and check here is built
 * from Get, so it behaves the same on the double and the float backing. DoubleMatrixIndexer reads
 * and writes the array it was given directly, while FloatMatrixIndexer narrows each written value
 * to float. BoolMatrixIndexer is a separate flag matrix and does not derive from the base.
 */
using System;

namespace BaseLibS.Num.Matrix
{
    /// <summary>
    /// A rectangular matrix of numbers, read and written cell by cell.
    /// </summary>
    [Serializable]
    public abstract class MatrixIndexer
    {
        public abstract int RowCount { get; }
        public abstract int ColumnCount { get; }
        public abstract double Get(int i, int j);
        public abstract void Set(int i, int j, double value);

        /// <summary>
        /// Replaces the whole matrix; its size may change.
        /// </summary>
        public abstract void Set(double[,] values);

        /// <summary>
        /// Goes through Set(double[,]), so the result is all zeros of the new shape in either
        /// backing; a FloatMatrixIndexer turns the zero array into a new float array.
        /// </summary>
        public void Init(int rowCount, int columnCount) => Set(new double[rowCount, columnCount]);

        public double this[int i, int j]
        {
            get => Get(i, j);
            set => Set(i, j, value);
        }

        public double[] GetRow(int i)
        {
            double[] row = new double[ColumnCount];
            for (int j = 0; j < row.Length; j++) row[j] = Get(i, j);
            return row;
        }

        public double[] GetColumn(int j)
        {
            double[] column = new double[RowCount];
            for (int i = 0; i < column.Length; i++) column[i] = Get(i, j);
            return column;
        }

        public double[,] ToArray2D()
        {
            double[,] result = new double[RowCount, ColumnCount];
            for (int i = 0; i < RowCount; i++)
                for (int j = 0; j < ColumnCount; j++)
                    result[i, j] = Get(i, j);
            return result;
        }

        /// <summary>
        /// A copy with the rows <paramref name="rows"/> and columns <paramref name="columns"/>, in that order.
        /// </summary>
        public double[,] Extract(int[] rows, int[] columns)
        {
            // Indices may come in any order and may repeat: rows {2, 0} with columns {1} give a
            // 2x1 copy holding cell (2,1) and then cell (0,1). An index outside the matrix fails
            // inside Get.
            double[,] result = new double[rows.Length, columns.Length];
            for (int i = 0; i < rows.Length; i++)
                for (int j = 0; j < columns.Length; j++)
                    result[i, j] = Get(rows[i], columns[j]);
            return result;
        }

        /// <summary>
        /// The result is a DoubleMatrixIndexer over a new array even when this matrix stores
        /// floats, so later writes to it do not reach this matrix.
        /// </summary>
        public MatrixIndexer ExtractColumns(int[] columns) => new DoubleMatrixIndexer(Extract(ArrayUtils.ConsecutiveInts(RowCount), columns));

        public MatrixIndexer ExtractRows(int[] rows) => new DoubleMatrixIndexer(Extract(rows, ArrayUtils.ConsecutiveInts(ColumnCount)));

        /// <summary>
        /// True when some row (or column, by <paramref name="access"/>) holds no finite value.
        /// </summary>
        public bool HasNanOrInf(MatrixAccess access)
        {
            // n counts the items checked and m their length, so one loop serves both directions;
            // for Columns the Get call swaps i and j.
            int n = access == MatrixAccess.Rows ? RowCount : ColumnCount;
            int m = access == MatrixAccess.Rows ? ColumnCount : RowCount;
            for (int i = 0; i < n; i++)
            {
                bool valid = false;
                // The inner loop stops at the first finite value, so a row [NaN, 2] passes while
                // [NaN, ∞] makes the result true. A matrix with at least one item of length zero
                // returns true, and one with no items returns false.
                for (int j = 0; j < m && !valid; j++)
                {
                    double v = access == MatrixAccess.Rows ? Get(i, j) : Get(j, i);
                    valid = !double.IsNaN(v) && !double.IsInfinity(v);
                }
                if (!valid) return true;
            }
            return false;
        }
    }

    [Serializable]
    public class DoubleMatrixIndexer : MatrixIndexer
    {
        private double[,] values;

        public DoubleMatrixIndexer() : this(new double[0, 0]) { }

        public DoubleMatrixIndexer(double[,] values)
        {
            // The array is stored, not copied, so Set writes into the caller's array and the
            // caller's later changes show through here.
            this.values = values;
        }

        public override int RowCount => values.GetLength(0);
        public override int ColumnCount => values.GetLength(1);
        public override double Get(int i, int j) => values[i, j];
        public override void Set(int i, int j, double value) => values[i, j] = value;
        /// <summary>
        /// Only the reference is replaced, which is how the size can change.
        /// </summary>
        public override void Set(double[,] newValues) => values = newValues;
    }

    [Serializable]
    public class FloatMatrixIndexer : MatrixIndexer
    {
        private float[,] values;

        public FloatMatrixIndexer(float[,] values)
        {
            this.values = values;
        }

        public override int RowCount => values.GetLength(0);
        public override int ColumnCount => values.GetLength(1);
        public override double Get(int i, int j) => values[i, j];
        /// <summary>
        /// The value is cast to float, so reading it back can differ from what was written.
        /// </summary>
        public override void Set(int i, int j, double value) => values[i, j] = (float)value;

        public override void Set(double[,] newValues)
        {
            values = new float[newValues.GetLength(0), newValues.GetLength(1)];
            for (int i = 0; i < values.GetLength(0); i++)
                for (int j = 0; j < values.GetLength(1); j++)
                    values[i, j] = (float)newValues[i, j];
        }
    }

    /// <summary>
    /// A matrix of flags of the same shape as a value matrix, such as the imputed cells.
    /// </summary>
    [Serializable]
    public class BoolMatrixIndexer
    {
        /// <summary>
        /// Starts as a 0x0 array, so RowCount and ColumnCount are 0 until Set or Init is called.
        /// </summary>
        private bool[,] values = new bool[0, 0];

        public int RowCount => values.GetLength(0);
        public int ColumnCount => values.GetLength(1);

        public bool this[int i, int j]
        {
            get => values[i, j];
            set => values[i, j] = value;
        }

        public void Set(bool[,] newValues) => values = newValues;

        public void Init(int rowCount, int columnCount) => values = new bool[rowCount, columnCount];

        /// <summary>
        /// Follows the same index rules as MatrixIndexer.Extract but reads the flags directly.
        /// </summary>
        public bool[,] Extract(int[] rows, int[] columns)
        {
            bool[,] result = new bool[rows.Length, columns.Length];
            for (int i = 0; i < rows.Length; i++)
                for (int j = 0; j < columns.Length; j++)
                    result[i, j] = values[rows[i], columns[j]];
            return result;
        }
    }
}
