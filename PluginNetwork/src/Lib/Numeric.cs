/*
 * Wraps native OpenBLAS and LAPACKE routines and builds NdArray numerics on them: absolute sums,
 * sums, matrix–vector and matrix–matrix products, vector copy, scaling and axpy, column
 * statistics, a product of a matrix with its transpose, and SVD. Each wrapper reads the array's
 * shape and strides, works out from the strides whether a 2-D array is row- or column-major and
 * what its leading dimension is, pins Data with fixed at the origin element that GetRawIndex
 * gives, and passes pointer, counts and strides to the native call. The statistics methods sit on
 * top: Mean uses MatrixDotVector and ScaleByFactor, Var and Covariance use Mean and Dot, and
 * Correlation and Scale reuse those.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using PluginNetwork.Lib.NdArray;
using PluginNetwork.Lib.NdArray.Slice;

namespace PluginNetwork.Lib
{
    public static class Numeric
    {
        #region CBLAS enums

        /// <summary>
        /// Integer codes passed as the order, transpose, triangle, diagonal and side arguments of
        /// the CBLAS calls below.
        /// </summary>
        public enum CBLAS_ORDER
        {
            CblasRowMajor = 101,
            CblasColMajor = 102
        }

        public enum CBLAS_TRANSPOSE
        {
            CblasNoTrans = 111,
            CblasTrans = 112,
            CblasConjTrans = 113
        }
        public enum CBLAS_UPLO
        {
            CblasUpper=121,
            CblasLower=122
        }

        public enum CBLAS_DIAG
        {
            CblasNonUnit = 131,
            CblasUnit=132
        }
        public enum CBLAS_SIDE
        {
            CblasLeft=141,
            CblasRight=142
        }

        #endregion

        #region LAPACKE enums

        /// <summary>
        /// Layout code for LAPACKE calls, with the same numbers as the CBLAS order codes.
        /// </summary>
        public enum LAPACKE_ORDER
        {
            LAPACK_ROW_MAJOR = 101,
            LAPACK_COL_MAJOR = 102,
        }

        #endregion

        private const string LibopenblasDll = "libopenblas.dll";

        /// <summary>
        /// Returns the sum of the absolute values of N elements taken INCX apart.
        /// </summary>
        [DllImport(LibopenblasDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe double cblas_dasum(
            int N,
            double[] DX,
            int INCX);
        [DllImport(LibopenblasDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe double cblas_dasum(
            int N,
            double* DX,
            int INCX);
        [DllImport(LibopenblasDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe double cblas_ddot(
            int N,
            double* X,
            int INCX,
            double* Y,
            int INCY);

        [DllImport(LibopenblasDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void cblas_dgemv(CBLAS_ORDER Order,
            CBLAS_TRANSPOSE TransA, int M, int N,
            double alpha, double* A, int lda, double* X, int incX,
            double beta, double* Y, int incY);
        [DllImport(LibopenblasDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void cblas_dgemm(CBLAS_ORDER Order, CBLAS_TRANSPOSE TransA,
            CBLAS_TRANSPOSE TransB, int M, int N,
            int K, double alpha, double* A,
            int lda, double* B, int ldb,
            double beta, double* C, int ldc);
        [DllImport(LibopenblasDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void cblas_dcopy(
            int N,
            double* X,
            int incX,
            double[] Y,
            int incY);

        [DllImport(LibopenblasDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void cblas_dscal(
            int N,
            double alpha,
            double* X,
            int INCX);

        /// <summary>
        /// Sets how many threads later OpenBLAS calls may use.
        /// </summary>
        [DllImport(LibopenblasDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void openblas_set_num_threads(int num_threads);

        [DllImport(LibopenblasDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void cblas_daxpy(
            int N,
            double alpha,
            double* X,
            int incX,
            double* Y,
            int incY);

        [DllImport(LibopenblasDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void cblas_dsyrk(
            CBLAS_ORDER Order,
            CBLAS_UPLO Uplo,
            CBLAS_TRANSPOSE TransA,
            int N,
            int K,
            double alpha,
            double* A,
            int lda,
            double beta,
            double* C,
            int ldc);

        [DllImport(LibopenblasDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int LAPACKE_dgesvd (
            LAPACKE_ORDER order, 
            char jobU, 
            char jobVt, 
            int m, 
            int n,
            double* a, 
            int lda, 
            double[] s, 
            double[] u, 
            int ldu,
            double[] vt, 
            int ldvt,
            double[] superb);

        /// <summary>
        /// Needs a 2-D array. For each row it pins the row's first element and lets dasum step over
        /// shape1 elements by the column stride; the row [-1, 2, -3] gives 6. The result holds one
        /// value per row.
        /// </summary>
        public static unsafe NdArray<double> RowAbsoluteSum(
            this NdArray<double> array)
        {
            double[] sum = new double[array.Shape[0]];
            int shape0 = array.Shape[0];
            int shape1 = array.Shape[1];
            int stride1 = array.Stride[1];
            for (int i=0; i<shape0; i++)
            {
                fixed (double* x = &array.Data[array.GetRawIndex(i, 0)])
                {
                    sum[i] = Numeric.cblas_dasum(shape1, x, stride1);
                }
            }
            return new NdArray<double>(sum);
        }

        /// <summary>
        /// Same as RowAbsoluteSum with the axes swapped: each column starts at element (0,i) and
        /// steps by the row stride, giving one value per column.
        /// </summary>
        public static unsafe NdArray<double> ColAbsoluteSum(
            this NdArray<double> array)
        {
            double[] sum = new double[array.Shape[1]];
            int shape1 = array.Shape[1];
            int shape0 = array.Shape[0];
            int stride0 = array.Stride[0];
            for (int i = 0; i < shape1; i++)
            {
                fixed (double* x = &array.Data[array.GetRawIndex(0, i)])
                {
                    sum[i] = Numeric.cblas_dasum(shape0, x, stride0);
                }
            }
            return new NdArray<double>(sum);
        }

        
        /// <summary>
        /// Treats the array as 1-D and wraps the single absolute sum in a one-element array.
        /// </summary>
        public static unsafe NdArray<double> AbsoluteSum(
            this NdArray<double> array)
        {
            int n = array.Shape[0];
            int stride = array.Stride[0];
            fixed (double* x = &array.Data[array.GetRawIndex(0)])
            {
               
                double tmp = Numeric.cblas_dasum(n, x, stride);
                return new NdArray<double>(new[] { tmp });
            }
        }
        #region SUM

        /// <summary>
        /// Returns the total of all elements as a one-element array.
        /// </summary>
        public static NdArray<double> Sum(this NdArray<double> array)
        {
            if (array.IsDense)
            {
                double sum = 0.0;
                for (int i = 0; i < array.Count; i++)
                {
                    // A dense array keeps its Count elements in one run starting at Offset, so a
                    // flat loop reads each exactly once.
                    sum += array.Data[i + array.Offset];
                }
                return new NdArray<double>(new[] { sum});
            }
            else
                return new NdArray<double>(new[] { array.Cast<double>().Sum() });
        }
        #endregion

        #region MATRIX-VECTOR

        
        /// <summary>
        /// Maps a flag to the CBLAS transpose code; Dot uses it to pass a column-major operand as
        /// the transpose of a row-major one.
        /// </summary>
        public static CBLAS_TRANSPOSE Transpose(bool trans)
        {
            return trans
                ? CBLAS_TRANSPOSE.CblasTrans
                : CBLAS_TRANSPOSE.CblasNoTrans;
        }
        /// <summary>
        /// Computes Y = alpha·A·X + beta·Y with dgemv. A must be 2-D with A.Shape[1] equal to X's
        /// length and A.Shape[0] equal to Y's length. Y is written in place and returned; with the
        /// default beta of 1 a passed Y is accumulated into.
        /// </summary>
        public static unsafe NdArrayDouble MatrixDotVector(NdArray<double> A, NdArray<double> X, NdArrayDouble Y = null,
            double alpha = 1.0, double beta = 1.0)
        {

            // A fresh Y is all zeros, so beta has no effect and the result is alpha·A·X.
            if (Y == null)
            {
                Y = new NdArrayDouble(new double[A.Shape[0]]);
            }

            if (!(A.Dim == 2 && X.Dim == 1 &&
                  Y.Dim == 1))
            {
                throw new ArgumentException(
                    $"Dimension mismatch A[{A.Dim}] x[{X.Dim}] + y[{Y.Dim}]");
            }

            if (!(A.Shape[1] == X.Shape[0] &&
                  A.Shape[0] == Y.Shape[0]))
            {
                throw new ArgumentException(
                    $"Shape mismatch A[{A.Shape[0]},{A.Shape[1]}] x[{X.Shape[0]}] + y[{Y.Shape[0]}]"
                    );
            }

            // A smaller stride on axis 0 means the elements of a column sit closer together, so
            // the matrix is passed as column-major. Its leading dimension is then the larger
            // stride, but at least the extent it steps over (an axis of extent 1 has any stride).
            bool columnMajor = A.Stride[0] < A.Stride[1];
            int M = A.Shape[0];
            int N = A.Shape[1];
            int lda = columnMajor
                ? Math.Max(A.Stride[1], M)
                : Math.Max(A.Stride[0], N);
            int incx = X.Stride[0];
            int incy = Y.Stride[0];

            CBLAS_ORDER order = columnMajor
                ? CBLAS_ORDER.CblasColMajor
                : CBLAS_ORDER.CblasRowMajor;

            // Pins the three backing arrays so the native call sees fixed addresses; each pointer
            // starts at the element for index 0.
            fixed (double* a = &A.Data[A.GetRawIndex(0, 0)],
                    x = &X.Data[X.GetRawIndex(0)],
                    y = &Y.Data[Y.GetRawIndex(0)])
            {

                    // A always goes in untransposed; its layout is conveyed through order and lda,
                    // and the stride of each vector through its increment.
                    cblas_dgemv(order, CBLAS_TRANSPOSE.CblasNoTrans, M, N, alpha,
                        a, lda, x, incx, beta, y, incy);
                }
                return Y;
            }


        #endregion

        #region MATRIX-MATRIX

        /// <summary>
        /// Blas standard dot operator for 1 and 2 dimensions.
        /// The dimensions must align as with standard matrix multiplication.
        /// </summary>
        /// <param name="x">NdArray of dimensions 1 or 2</param>
        /// <param name="y">NdArray of dimensions 1 or 2</param>
        public static unsafe NdArrayDouble Dot(NdArray<double> x, NdArray<double> y = null)
        {
            // Without y the array is multiplied with itself, so a vector gives its squared length.
            if (y == null)
            {
                y = x;
            }

            // Two vectors give their dot product as a one-element array; the length comes from x
            // alone.
            if (x.Dim == 1 && y.Dim == 1)
            {
                int n = x.Shape[0];

                fixed (double* x_ = &x.Data[x.GetRawIndex(0)],
                    y_ = &y.Data[y.GetRawIndex(0)])
                {
                    return new NdArrayDouble(new[] { Numeric.cblas_ddot(n, x_, x.Stride[0], y_, y.Stride[0]) });
                }
            }
            else if (x.Dim == 2 && y.Dim == 1)
            {
                return MatrixDotVector(x, y);
            }
            else if (x.Dim == 1 && y.Dim == 2)
            {
                // A vector times a matrix equals the matrix's transpose times the vector, which
                // reuses MatrixDotVector.
                var yT = y.Transpose();
                return MatrixDotVector(yT, x);
            }
            else if (x.Dim == 2 && y.Dim == 2)
            {
                // dispatch
                bool xColumnMajor = x.Stride[0] < x.Stride[1];
                // Each operand's layout is read from its strides; a column-major operand is passed
                // to row-major dgemm as transposed. A 3x4 row-major array with strides (4,1) gives
                // leading dimension 4, and a column-major one with strides (1,3) gives 3.
                bool yColumnMajor = y.Stride[0] < y.Stride[1];
                int xRows = x.Shape[0];
                int yColumns = y.Shape[1];
                int xColumns = x.Shape[1];
                int xLeadingDimension = xColumnMajor ? Math.Max(x.Stride[1], xRows) : Math.Max(x.Stride[0], xColumns);
                // For y the row count is taken as xColumns, since the inner dimensions must match.
                int yLeadingDimension = yColumnMajor ? Math.Max(y.Stride[1], xColumns) : Math.Max(y.Stride[0], yColumns);
                int outLeadingDimension = yColumns;

                // The output is a new dense xRows x yColumns row-major buffer, so its leading
                // dimension is yColumns.
                double[] outArray = new double[yColumns*xRows];

                fixed (double* x_ = &x.Data[x.GetRawIndex(0, 0)],
                    y_ = &y.Data[y.GetRawIndex(0, 0)],
                    out_ = &outArray[0])
                {
                    // With alpha 1 and beta 1 on the zero-filled buffer the call stores exactly
                    // x·y.
                    Numeric.cblas_dgemm(CBLAS_ORDER.CblasRowMajor,
                        Transpose(xColumnMajor),
                        Transpose(yColumnMajor),
                        xRows, yColumns, xColumns,
                        1, x_, xLeadingDimension,
                        y_, yLeadingDimension,
                        1, out_, outLeadingDimension);
                }

                // Wraps the buffer with row-major strides {yColumns, 1} and offset 0.
                return new NdArrayDouble(outArray,
                    new[] {xRows, yColumns},
                    new[] {yColumns, 1},
                    0);
            }
            else
                throw new NotImplementedException();
        }


        #endregion

        #region Vector Math
        /// <summary>
        /// Accepts only 1-D input. dcopy gathers the strided elements into a contiguous array with
        /// step 1, so strided input [a,_,b,_,c] with stride 2 becomes [a,b,c].
        /// </summary>
        public static unsafe NdArrayDouble Copy(NdArray<double> x)
        {
            if (x.Dim != 1)
            {
                throw new NotImplementedException($"Copy not implemented for dim = {x.Dim}");
            }
            int n = x.Shape[0];
            double[] res = new double[n];
            fixed (double* x_ = &x.Data[x.GetRawIndex(0)])
            {
                Numeric.cblas_dcopy(x.Shape[0], x_, x.Stride[0],
                    res, 1);
                return new NdArrayDouble(res);
            }
        }

        /// <summary>
        /// Returns alpha times x as a new 1-D array and leaves x unchanged.
        /// </summary>
        public static unsafe NdArrayDouble ScaleByFactor(NdArray<double> x, double alpha)
        {
            if (x.Dim != 1)
            {
                throw new NotImplementedException(
                    $"ScaleByFactor not implemented for dim = {x.Dim}");
            }
            // The copy is dense, so dscal can scale it in place with its own stride.
            NdArrayDouble res = Copy(x);
            fixed (double* x_ = &res.Data[res.GetRawIndex(0)])
            {

                Numeric.cblas_dscal(res.Shape[0],alpha,
                    x_,res.Stride[0]);
                return res;
            }

        }


        #endregion


        #region Statistics

        /// <summary>
        /// normalize
        /// </summary>
        public static NdArrayDouble Scale(
            this NdArrayDouble x)
        {
            // Subtracts the mean and divides by the square root of the variance, both taken along
            // the first axis, giving a standardised copy.
            return (x - x.Mean())/Util.Map(x.Var(),Math.Sqrt).AsNdArrayDouble();
        }
        /// <summary>
        /// calculate mean along first axis
        /// </summary>
        public static NdArrayDouble Mean(
            this NdArray<double> x)
        {
            if (x.Dim > 2)
            {
                throw new NotImplementedException($"Mean not implemented for dimension {x.Dim}");
            }

            // A 1-D array uses its total; for an n×p matrix the transpose times a ones vector of
            // length n gives the p column totals, so [[1,2],[3,4]] gives [4,6].
            int n = x.Shape[0];
            NdArray<double> res = x.Dim == 1
                ? x.Sum()
                // sum along axis 0 => 1xn
                : MatrixDotVector(x.Transpose(), Util.Ones(n));
            // Dividing the totals by the row count gives the means; for the example above, [2,3].
            return ScaleByFactor(res, 1.0 / n);
        }
        /// <summary>
        /// calculate variance along first axis.
        /// </summary>
        public static NdArrayDouble Var(
            this NdArrayDouble x)
        {
            if (x.Dim == 1)
            {
                // Divides by Count - 1, the sample variance; a single element divides by zero.
                int dim = x.Count - 1;
                NdArrayDouble diff = x - x.Mean()[0];
                // For [1,2,3]: mean 2, differences [-1,0,1], dot product 2, divided by 2 gives 1.
                return 1.0 / dim * Dot(diff, diff);
            }
            else if (x.Dim == 2)
            {
                // A matrix gets one variance per column: each column i is sliced out as an n×1
                // view, squeezed to 1-D and passed to the 1-D case.
                int n = x.Shape[1];
                var var = new double[n];
                for (int i = 0; i < n; i++)
                {
                    NdArrayDouble x_i = x[new Everything(), new Slice(i, i + 1, 1)].Squeeze().AsNdArrayDouble();
                    var[i] = x_i.Var()[0];
                }

                return new NdArrayDouble(var);
            }
            else
                throw new ArgumentException($"Variance not supported for array with dimension x:{x.Dim}");
        }
        /// <summary>
        /// Calculate covariance between two vectors
        /// </summary>
        /// <param name="x">one dimensional NdArray</param>
        /// <param name="y">one dimensional NdArray</param>
        public static double Covariance(
            NdArrayDouble x,
            NdArrayDouble y)
        {
            if (!(x.Dim == 1 & y.Dim == 1))
            {
                throw new ArgumentException(
                    $"Covariance not supported for arrays with dimensions x:{x.Dim} and y:{y.Dim}");
            }

            // Sample covariance with divisor Count - 1; x = [1,2,3] and y = [2,4,6] give
            // differences [-1,0,1] and [-2,0,2], dot product 4, divided by 2 gives 2.
            int dim = x.Count - 1;
            NdArrayDouble xDiff = x - x.Mean()[0];
            NdArrayDouble yDiff = y - y.Mean()[0];
            return 1.0/dim*Dot(xDiff, yDiff)[0];

        }
        /// <summary>
        /// Internal empericalDaxpy function
        //performs the operation 
        //y += alpha * x
        // 
        /// also known as linear method
        /// <param name="alpha"></param>
        ///  the overlap coefficient
        /// <param name="x"></param>
        ///  Column matrix size N x 1
        /// <param name="y"></param>
        ///  Column matrix size N x 1
        /// </summary>
        public static unsafe void Linear(double alpha, NdArray<double> x, NdArray<double> y)
        {
            // Computes y += alpha·x with daxpy, writing into y's backing data; both arrays must be
            // at most 1-D and of equal length.
            if (x.Dim > 1 || y.Dim > 1)
            {
                throw new ArgumentException($"Linear not supported for dimensions {x.Dim}, {y.Dim}");
            }
            int n = x.Shape[0];
            if (y.Shape[0] != n)
            {
                throw new ArgumentException(
                    $"Size doesn't match {x.Shape}, {y.Shape}");
            }

            int incX = x.Stride[0];
            int incY = y.Stride[0];
            fixed (double* x_ = &x.Data[x.GetRawIndex(0)],
                    y_ = &y.Data[y.GetRawIndex(0)])
            {
                Numeric.cblas_daxpy(n, alpha, x_, incX, y_, incY);
            }
        }



        /// <summary>
        /// Subtracts the column means, then multiplies the transposed differences by the
        /// differences and divides by rows - 1, giving the p×p sample covariance of the columns.
        /// </summary>
        public static NdArrayDouble Covariance(NdArrayDouble x)
        {

            NdArrayDouble mean = x.Mean();
            NdArrayDouble diff = x - mean;
            NdArrayDouble diffCross = Dot(diff.Transpose(), diff);
            int dim = diff.Shape[0];
            return 1.0 / (dim - 1.0) * diffCross;
        }


        /// <summary>
        /// Calculates the correlation of x
        /// </summary>
        /// <param name="x">Array of dimension 2</param>
        public static NdArrayDouble Correlation(NdArrayDouble x)
        {
            // Correlation is the covariance divided by the square roots of its diagonal along both
            // axes.
            NdArrayDouble cov = Covariance(x);
            NdArrayDouble diagCov = cov.Diagonal();
            NdArrayDouble sqrtDiagCov = Util.Map(diagCov, Math.Sqrt).AsNdArrayDouble();
            // Dividing by the vector scales one index, transposing and dividing again scales the
            // other, so entry (i,j) becomes cov(i,j)/(s_i·s_j).
            return (cov / sqrtDiagCov).Transpose() / sqrtDiagCov;
        }

        #endregion

        #region SVD


        /// <summary>
        /// Requires a square 2-D array and returns the matrix times its transpose as a new dense
        /// row-major array of the same shape.
        /// </summary>
        public static unsafe NdArray<double> SymmetricPower(NdArray<double> A)
        {
            if (A.Dim != 2 || A.Shape.Distinct().Count() > 1)
            {
                throw new ArgumentException("A is not symmetric dim-2 matrix");
            }
            double[] ret = new double[A.Count];
            bool columnMajor = A.Stride[0] < A.Stride[1];
            int rows = A.Shape[0];
            int columns = A.Shape[1];
            int lda = columnMajor ? A.Stride[1] : A.Stride[0];
            CBLAS_ORDER order = columnMajor
                ? CBLAS_ORDER.CblasColMajor
                : CBLAS_ORDER.CblasRowMajor;
            fixed (double* a = &A.Data[A.GetRawIndex(0, 0)],
            out_ = &ret[0])
            {
                // dsyrk with alpha 1 and beta 0 overwrites the output with A·Aᵀ. The triangle is
                // chosen per layout so that, read row-major, the lower part is always the one
                // filled.
                Numeric.cblas_dsyrk(order, columnMajor ? CBLAS_UPLO.CblasUpper : CBLAS_UPLO.CblasLower,
                                CBLAS_TRANSPOSE.CblasNoTrans,
                                columns, rows, 1, a, lda, 0, out_, columns);
            }
            // dsyrk (from also transposed code) is symmetric in output
            for (int i = 0; i < columns; i++)
            {
                // dsyrk fills only the lower triangle in row-major terms (the upper one for a
                // column-major input). This copies each value at [j,i] into [i,j] for j > i, so the
                // result is the full symmetric matrix.
                for (int j = i + 1; j < columns; j++)
                {
                    ret[i * columns + j] = ret[j * columns + i];
                }
            }

            return new NdArray<double>(ret, A.Shape);
        }

        /// <summary>
        /// Result of Svd: singular values D, left singular vectors U as columns and right singular
        /// vectors Vt as rows.
        /// </summary>
        public class SVD
        
        {
            public NdArrayDouble D { get; }
            public NdArrayDouble Vt { get; }
            public NdArrayDouble U { get; }
            public SVD(NdArrayDouble d, NdArrayDouble u, NdArrayDouble vt)
            {
                D = d;
                Vt = vt;
                U = u;
            }
        }

        public static SVD Svd(NdArrayDouble a)
        {
            // A row-major copy of the elements is handed to LAPACK, which overwrites it, so a is
            // kept.
            if (!a.IsDense)
            {
                throw new ArgumentException("Only implemented for dense NdArray");
            }
            // a.ToArray() produces the row-major element array that the low-level overload hands
            // to LAPACK.
            Svd(a.ToArray(), a.Shape[0], a.Shape[1],
                out double[] d, out double[] u, out double[] vt);
            // U gets shape rows × min(rows, columns) and Vt gets shape min(rows, columns) ×
            // columns.
            return new SVD(new NdArrayDouble(d),
                new NdArrayDouble(u,new[]{a.Shape[0], Math.Min(a.Shape[0],a.Shape[1])},
                new[]{a.Shape[0],1},0),
                new NdArrayDouble(vt,new[]{Math.Min(a.Shape[0],a.Shape[1]), a.Shape[1]}
                 ));
        }

        /// <summary>
        /// Compute the singular value decomposition of the n-by-p matrix A. The
        /// singular values are stored in the array d, the left and right singular vectors
        /// are columns and rows of the n-by-min(n,p) and min(n,p)-by-p matrix u,vt.
        /// </summary>
        /// <param name="a">array of dimension rows x columns, stored row-wise. </param>
        public static unsafe void Svd(double[] a, int rows, int columns,
            out double[] d, out double[] u, out double[] vt)
        {
            // row-wise
            int m = rows;
            int n = columns;

            d = new double[n];
            u = new double[m * m];
            vt = new double[n * n];
            // LAPACKE_dgesvd requires a workspace of min(m,n) - 1 elements for its superdiagonal
            // output.
            double[] super = new double[Math.Min(m, n) - 1];
            fixed (double* a_ = &a[0])
            {
                // Job code 'S' asks for only the first min(m,n) columns of U and rows of Vt; a is
                // overwritten by the routine.
                int info = LAPACKE_dgesvd(LAPACKE_ORDER.LAPACK_ROW_MAJOR,
                    'S',
                    'S',
                    m, n,
                    a_, n, d, u, m, vt, n,
                    super);
                // A positive info means the underlying iteration did not converge, which is raised
                // as an exception.
                if (info > 0)
                {
                    throw new System.Exception("SVD failed to converge");
                }
            }
        }
        #endregion
    }
}
