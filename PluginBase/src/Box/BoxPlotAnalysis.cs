/*
 * Builds a matrix from the columns the user picks, works out box-plot statistics for it, and
 * returns both in a serializable result that draws the plot. GetParameters offers one list of
 * expression column names followed by numeric column names. AnalyzeData maps each picked index
 * back into that combined list and copies its values into a new matrix. The new matrix goes to
 * ProfilePlot.CalcBoxValues. The result's UI element is a BoxPlotControl built from the result
 * itself.
 */
using System;
using System.Windows.Forms;
using BaseLib.Graphic;
using BaseLibS.Api;
using BaseLibS.Graph;
using BaseLibS.Num;
using BaseLibS.Param;
using PerseusApi.Document;
using PerseusApi.Generic;
using PerseusApi.Matrix;
using PerseusApi.Utils;
using PluginBase.Profile;
using PluginBase.Properties;
using Utils;

namespace PluginBase.Box{
    public class BoxPlotAnalysis : IMatrixAnalysis, IActivityWithHeading {
        public bool HasButton {
            get { return true; }
        }

        public Bitmap2 DisplayImage {
            get { return GraphUtils.ToBitmap2(Resources.boxPlot); }
        }

        public string Description {
            get { return "Display box plots based on numerical/expression columns."; }
        }

        public string Heading {
            get { return "Visualization"; }
        }

        public string Name {
            get { return "Box plot"; }
        }

        /// <summary>
        /// The activity is active only when the build is not the public version.
        /// </summary>
        public bool IsActive {
            get { return !BuildType.publicVersion; }
        }

        public float DisplayRank {
            get { return 10; }
        }

        public string Url {
            get {
                return "http://docs.example/doku.php?id=perseus:bioinformatics:activities:MatrixAnalysis:Visualization:BoxPlotAnalysis";
            }
        }

        /// <summary>
        /// One thread is returned whatever the parameters are.
        /// </summary>
        public int GetMaxThreads(Parameters parameters) {
            return 1;
        }

        public IAnalysisResult AnalyzeData(IMatrixData mdata, Parameters param, ProcessInfo processInfo) {
            // Box values come from a matrix of the chosen columns, in the order chosen; indices
            // from ColumnCount upward take numeric columns.
            int[] colInds = param.GetParam<int[]>("Columns").Value;
            IMatrixData data = PerseusFactory.CreateMatrixData();
            // The new matrix keeps every row of the input and has one column per picked index, so
            // picking nothing gives a matrix with zero columns.
            data.Values.Init(mdata.RowCount, colInds.Length);
            for (int j = 0; j < colInds.Length; j++) {
                int c = colInds[j];
                // Worked example: with 3 expression and 2 numeric columns, index 4 is not below 3,
                // so it takes NumericColumnNames[4 - 3], the second numeric column.
                data.ColumnNames.Add(c < mdata.ColumnCount ? mdata.ColumnNames[c] : mdata.NumericColumnNames[c - mdata.ColumnCount]);
                for (int i = 0; i < mdata.RowCount; i++) {
                    data.Values.Set(i, j, c < mdata.ColumnCount ? mdata.Values.Get(i, c) : mdata.NumericColumns[c - mdata.ColumnCount][i]);
                }
            }
            var boxValues = ProfilePlot.CalcBoxValues(data);
            return new BoxPlotResult(data, boxValues);
        }

        public Parameters GetParameters(IMatrixData matrixData, ref string errorString) {
            // The order of this concatenation must match the index test in AnalyzeData. Putting
            // the numeric names first would make every pick read the wrong column.
            string[] colNames = ArrayUtils.Concat(matrixData.ColumnNames, matrixData.NumericColumnNames);
            return new Parameters(new Parameter[] {
                new MultiChoiceParam("Columns") {Value = ArrayUtils.ConsecutiveInts(matrixData.ColumnCount), Values = colNames}
            });
        }
    }

    [Serializable]
    public class BoxPlotResult : IAnalysisResult {
        /// <summary>
        /// The result keeps the matrix of the chosen columns, which the box-plot control reads when
        /// it is created.
        /// </summary>
        internal readonly IMatrixData matrixData;
        /// <summary>
        /// These are the box statistics from CalcBoxValues for the columns of matrixData.
        /// </summary>
        internal readonly float[][] boxValues;
        /// <summary>
        /// The line width starts at 1 and is not readonly, so it can change after the result is
        /// built.
        /// </summary>
        internal int boxPlotLineWidth = 1;

        public BoxPlotResult(IMatrixData matrixData, float[][] boxValues) {
            this.matrixData = matrixData;
            this.boxValues = boxValues;
        }

        public object CreateUiElement(Action<string> updateStatus, Action<IData> newData) {
            return new BoxPlotControl(this);
        }

        public string Heading {
            get { return "Box plot"; }
        }
    }
}
