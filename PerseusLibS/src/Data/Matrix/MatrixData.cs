/*
 * Holds a matrix of values with parallel quality values and imputation flags, plus the annotation
 * rows and columns it inherits. The Quality and IsImputed getters rebuild themselves whenever
 * their shape no longer matches Values, so the extract methods read them before replacing Values.
 * The Get...Parameters overrides hand matrix plug-ins this object and report an error for any
 * other plug-in type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseLibS.Num.Matrix;
using BaseLibS.Param;
using PerseusApi.Generic;
using PerseusApi.Matrix;

namespace PerseusLibS.Data.Matrix
{
    /// <summary>
    /// The matrix data object: main values with quality and imputation flags, annotation columns
    /// and annotation rows.
    /// </summary>
    [Serializable]
    public class MatrixData : DataWithAnnotationRows, IMatrixData
    {
        private MatrixIndexer quality = new DoubleMatrixIndexer();
        private BoolMatrixIndexer isImputed = new BoolMatrixIndexer();

        public MatrixIndexer Values { get; set; } = new DoubleMatrixIndexer();

        /// <summary>
        /// Follows the shape of <see cref="Values"/>: a change of shape starts it anew.
        /// </summary>
        public MatrixIndexer Quality
        {
            get
            {
                // On a mismatch the old quality values are dropped, not resized: Values 3 × 4 with
                // quality 2 × 4 gives a new 3 × 4 array of zeros.
                if (quality.RowCount != RowCount || quality.ColumnCount != ColumnCount)
                {
                    quality = new DoubleMatrixIndexer(new double[RowCount, ColumnCount]);
                }
                return quality;
            }
            set => quality = value;
        }

        /// <summary>
        /// Follows the shape of <see cref="Values"/>: a change of shape starts it anew.
        /// </summary>
        public BoolMatrixIndexer IsImputed
        {
            get
            {
                if (isImputed.RowCount != RowCount || isImputed.ColumnCount != ColumnCount)
                {
                    // Unlike Quality, resizes the existing flag object in place.
                    isImputed.Init(RowCount, ColumnCount);
                }
                return isImputed;
            }
            set => isImputed = value;
        }

        /// <summary>
        /// The shape is read from Values, not from the column names or annotation lists, so those
        /// can disagree with it.
        /// </summary>
        public override int RowCount => Values.RowCount;
        public override int ColumnCount => Values.ColumnCount;

        /// <summary>
        /// Empties everything, with new list objects, so that lists read before stay as they were.
        /// </summary>
        public void Clear()
        {
            // Quality and IsImputed are not cleared here; their getters rebuild them once their
            // shape differs from the new Values.
            Values = new DoubleMatrixIndexer();
            ColumnNames = new List<string>();
            ColumnDescriptions = new List<string>();
            ClearAnnotationRows();
            SetAnnotationColumns(new List<string>(), new List<string>(), new List<string[]>(), new List<string>(),
                new List<string>(), new List<string[][]>(), new List<string>(), new List<string>(),
                new List<double[]>(), new List<string>(), new List<string>(), new List<double[][]>());
        }

        public void ExtractRows(int[] indices)
        {
            // Flags and quality are extracted first, while their shape still matches Values; read
            // after Values changes, the getters would discard them.
            int[] columns = Enumerable.Range(0, ColumnCount).ToArray();
            bool[,] imputed = IsImputed.Extract(indices, columns);
            double[,] q = Quality.Extract(indices, columns);
            Values = new DoubleMatrixIndexer(Values.Extract(indices, columns));
            Quality = new DoubleMatrixIndexer(q);
            // The IsImputed getter resizes the flags to the new shape before Set stores the
            // extracted ones.
            IsImputed.Set(imputed);
            // Annotation columns run along rows, so they are subset with the same indices.
            ExtractAnnotationRows(indices);
        }

        public void ExtractColumns(int[] indices)
        {
            int[] rows = Enumerable.Range(0, RowCount).ToArray();
            bool[,] imputed = IsImputed.Extract(rows, indices);
            double[,] q = Quality.Extract(rows, indices);
            Values = new DoubleMatrixIndexer(Values.Extract(rows, indices));
            Quality = new DoubleMatrixIndexer(q);
            IsImputed.Set(imputed);
            // Column names, descriptions and every kind of annotation row follow the chosen
            // columns; annotation row names and annotation columns stay.
            ColumnNames = indices.Select(i => ColumnNames[i]).ToList();
            ColumnDescriptions = indices.Select(i => ColumnDescriptions[i]).ToList();
            CategoryRows = CategoryRows.Select(r => indices.Select(i => r[i]).ToArray()).ToList();
            NumericRows = NumericRows.Select(r => indices.Select(i => r[i]).ToArray()).ToList();
            StringRows = StringRows.Select(r => indices.Select(i => r[i]).ToArray()).ToList();
            MultiNumericRows = MultiNumericRows.Select(r => indices.Select(i => r[i]).ToArray()).ToList();
        }

        /// <summary>
        /// Casts without a check, so an analysis that is not IMatrixAnalysis throws
        /// InvalidCastException instead of setting an error string.
        /// </summary>
        public override IAnalysisResult AnalysisAction(IAnalysis analysis, Parameters parameters, ProcessInfo processInfo) =>
            ((IMatrixAnalysis)analysis).AnalyzeData(this, parameters, processInfo);

        public override Parameters GetAnalysisParameters(IAnalysis analysis, ref string err) =>
            analysis is IMatrixAnalysis a ? a.GetParameters(this, ref err) : Unsupported(analysis, ref err);

        public override Parameters GetProcessingParameters(IProcessing processing, ref string err) =>
            processing is IMatrixProcessing p ? p.GetParameters(this, ref err) : Unsupported(processing, ref err);

        public override Parameters GetExportParameters(IExport export, ref string err) =>
            export is IMatrixExport e ? e.GetParameters(this, ref err) : Unsupported(export, ref err);

        /// <summary>
        /// Cast makes every input a matrix; a non-matrix input throws InvalidCastException.
        /// </summary>
        public override Parameters GetMultiProcessingParameters(InternalData[] inputs, IMultiProcessing processing, ref string err) =>
            processing is IMatrixMultiProcessing p ? p.GetParameters(inputs.Cast<IMatrixData>().ToArray(), ref err) :
                Unsupported(processing, ref err);

        /// <summary>
        /// Depends on QualityName only, not on what Quality holds.
        /// </summary>
        public bool HasQuality => !string.IsNullOrEmpty(QualityName);
        public string QualityName { get; set; } = "";
        public bool QualityBiggerIsBetter { get; set; }

        public override Parameters GetToMatrixParameters(IToMatrix processing, ref string err) =>
            processing is IMatrixToMatrix p ? p.GetParameters(this, ref err) : Unsupported(processing, ref err);

        /// <summary>
        /// Only the source matrix reaches the plug-in; this object, the output, is not passed.
        /// </summary>
        public override Parameters GetFromMatrixParameters(IMatrixData mdata, IFromMatrix processing, ref string err) =>
            processing is IMatrixFromMatrix p ? p.GetParameters(mdata, ref err) : Unsupported(processing, ref err);

        /// <summary>
        /// This object goes to the plug-in first and the other matrix second.
        /// </summary>
        public override Parameters GetMergeWithMatrixParameters(IMatrixData mdata, IMergeWithMatrix processing, ref string err) =>
            processing is IMatrixMergeWithMatrix p ? p.GetParameters(this, mdata, ref err) : Unsupported(processing, ref err);
    }
}
